using System;
using System.Reactive.Concurrency;
using System.Windows;
using System.Windows.Threading;
using ReactiveUI;
using Resto.Front.Api.UI;

namespace Plugin.Sdk.Wpf.Extensions
{
    public static class ViewExtensions
    {
        /// <summary>
        /// The dispatcher of the host's WPF application: the plugin's windows open on it.
        /// </summary>
        public static Dispatcher Dispatcher { get; private set; }

        public static void Initialize(Application application)
        {
            Dispatcher = application.Dispatcher;
            RxApp.MainThreadScheduler = new DispatcherScheduler(Dispatcher);
        }

        /// <summary>
        /// Asks a PIN on the host's keyboard: true only for an administrator's PIN.
        /// </summary>
        public static bool CheckAdminPermission(this IViewManager viewManager)
        {
            var pin = viewManager.ShowKeyboard("Введите пин-код администратора", string.Empty, true);

            try
            {
                return pin != null && Resto.Front.Api.PluginContext.Operations.AuthenticateByPin(pin).IsAdministrator;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
