/*
 * Provides the user interface settings through the shared configuration base, naming its two XML
 * files and a default that turns dark mode on.
 */
using LazyCache;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Serilog;
using Plugin.App.Models;

namespace Plugin.App.Services.Configs
{
    public sealed class UiConfigurationService : BaseConfigurationService<UiConfig>
    {
        public UiConfigurationService(
            IPluginIntegrationService integrationService,
            IAppCache appCache, ILogger logger)
            : base(integrationService, appCache, logger)
        {
        }

        protected override string BaseConfigFileName => "base.ui_config.xml";
        protected override string ConfigFileName => "ui_config.xml";

        protected override UiConfig GetDefaultConfig()
        {
            return new UiConfig
            {
                DarkMode = true
            };
        }
    }
}
