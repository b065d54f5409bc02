/*
 * Chooses the dark or light colour dictionary from the current UI configuration.
 */
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Services;
using Plugin.App.Models;

namespace Plugin.App.Services
{
    public class SimpleResourceService : ResourceService
    {
        private readonly BaseConfigurationService<UiConfig> _config;

        protected override string DarkThemeUri => "/Plugin;component/App/Wpf/Styles/Theme.Colors.Dark.xaml";
        protected override string LightThemeUri => "/Plugin;component/App/Wpf/Styles/Theme.Colors.Light.xaml";

        public SimpleResourceService(BaseConfigurationService<UiConfig> config)
        {
            _config = config;
            Load();
        }

        /// <summary>
        /// Read on every access, so it follows the configuration's current DarkMode rather than a
        /// value captured at construction.
        /// </summary>
        protected override bool IsDarkTheme => _config.Get().DarkMode;
    }
}
