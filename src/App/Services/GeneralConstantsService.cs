/*
 * Supplies fixed plugin settings: the licence module id, release version and type, the plugin
 * user's PIN, the project name, and logging and error-reporting endpoints.
 */
using Plugin.Sdk.Interfaces;

namespace Plugin.App.Services
{
    public sealed class GeneralConstantsService : IGeneralConstantsService
    {
        public const int PluginLicense = 21016318;
        public const string Version = "0.1.23";

        public int PluginLicenseModuleId => PluginLicense;

        public string IikoUserPin => "PLUGIN_USER_PIN";
        public string ReleaseVersion => Version;
        public string SentryDsn => "https://SENTRY_KEY@sentry.vendor.example/80";
        public string ElkUrl => "https://elk.vendor.example";
        public string ProjectName => "iiko-method";
        public string ReleaseType => "dev";
    }
}
