/*
 * Loads the Method connection settings from XML through the shared configuration base and repairs
 * missing or invalid values.
 */
using Clients.Method.Models;
using LazyCache;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Serilog;

namespace Plugin.App.Services.Configs
{
    public sealed class MethodConfigurationService : BaseConfigurationService<MethodConfig>
    {
        public MethodConfigurationService(
            IPluginIntegrationService integrationService,
            IAppCache appCache, Serilog.ILogger logger)
            : base(integrationService, appCache, logger)
        {
        }

        protected override string BaseConfigFileName => "base.method_config.xml";
        protected override string ConfigFileName => "method_config.xml";

        /// <summary>
        /// Only Server, LifePeriod and Currency are back-filled, while Sector, Key and MtdRef keep
        /// whatever was loaded. For example, a loaded LifePeriod of 0 or -5 becomes 480, but a Key
        /// left empty stays empty.
        /// </summary>
        public override MethodConfig Load()
        {
            var config = base.Load();

            if (string.IsNullOrEmpty(config.Server))
            {
                config.Server = GetDefaultConfig().Server;
            }

            if (config.LifePeriod <= 0)
            {
                config.LifePeriod = GetDefaultConfig().LifePeriod;
            }
            if (config.Currency <= 0)
            {
                config.Currency = GetDefaultConfig().Currency;
            }

            return config;
        }

        /// <summary>
        /// Builds a fresh object on every call, so Load creates one for each field it repairs.
        /// </summary>
        protected override MethodConfig GetDefaultConfig()
        {
            return new MethodConfig
            {
                Server = "https://test.paygine.com",
                Currency = 643,
                Sector = 0,
                Key = string.Empty,
                LifePeriod = 480,
                MtdRef = string.Empty,
            };
        }
    }
}
