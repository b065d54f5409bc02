using Autofac;

namespace Plugin.Sdk.Wpf
{
    /// <summary>
    /// The plugin's container, for the classes that the host creates (payment processors) and the dialogs.
    /// </summary>
    public static class PluginContext
    {
        public static IContainer Container { get; private set; }

        public static void SetContainer(IContainer container)
        {
            Container = container;
        }
    }
}
