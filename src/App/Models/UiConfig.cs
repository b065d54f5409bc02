/*
 * Holds user interface settings, which here is only the dark-theme flag.
 */
namespace Plugin.App.Models
{
    public class UiConfig
    {
        public bool DarkMode { get; set; }
    }
}
