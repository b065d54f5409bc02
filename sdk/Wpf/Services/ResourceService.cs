using System;
using System.Windows;

namespace Plugin.Sdk.Wpf.Services
{
    /// <summary>
    /// The plugin's colour themes: a view merges the one that the saved setting names.
    /// </summary>
    public abstract class ResourceService
    {
        private Uri _darkTheme;
        private Uri _lightTheme;

        protected abstract string DarkThemeUri { get; }
        protected abstract string LightThemeUri { get; }
        protected abstract bool IsDarkTheme { get; }

        public void Load()
        {
            _darkTheme = new Uri(DarkThemeUri, UriKind.Relative);
            _lightTheme = new Uri(LightThemeUri, UriKind.Relative);
        }

        public void SetTheme(ResourceDictionary resources)
        {
            resources.MergedDictionaries.Add(new ResourceDictionary { Source = IsDarkTheme ? _darkTheme : _lightTheme });
        }
    }
}
