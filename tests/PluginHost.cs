using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Disposables;
using System.Windows.Forms;
using System.Xml.Serialization;
using Autofac;
using Autofac.Core;
using Clients.Method.Models;
using LazyCache;
using LazyCache.Providers;
using MethodServer;
using Microsoft.Extensions.Caching.Memory;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.App.Services;
using Plugin.App.Wpf.ViewModels.Configs;
using Plugin.Sdk.Extensions.Builder;
using Plugin.Sdk.Extensions.Container;
using Plugin.Sdk.Wpf.Enums;
using Plugin.Sdk.Wpf.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Host;
using Resto.Front.Api.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.Tests
{
    /// <summary>The Resto stand-in filled as iiko Front fills it, the Method stand-in on 127.0.0.1, and the plugin's
    /// container built by EntryPoint's chain (less the WPF application); test dialogs and guest stand where windows would.</summary>
    internal sealed class PluginHost : IDisposable
    {
        /// <summary>
        /// Sector and Key are the one pair the server accepts: Config(Key) gives a config Method
        /// accepts, and any other key gives one it refuses.
        /// </summary>
        public const int Sector = 7;
        public const string Key = "secret";
        public const string AdminPin = "1111";
        /// <summary>
        /// AdminPin belongs to the administrator added below and CashierPin to a user who is not an
        /// administrator; the admin check test depends on that split.
        /// </summary>
        public const string CashierPin = "2222";

        /// <summary>
        /// Each host gets a fresh temp directory, so config files from one test never reach
        /// another; Dispose deletes it recursively.
        /// </summary>
        private readonly string _configs = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly MethodApiServer _server;

        public PluginHost()
        {
            // ServerUrl is built from the same port the server binds, so every config from Config
            // points at this host's server.
            var port = FreePort();
            ServerUrl = $"http://127.0.0.1:{port}";
            _server = new MethodApiServer(port, new Dictionary<int, string> { [Sector] = Key });
            _server.Start();

            // The payment type is bound to "method_payment", the key the plugin's payment system
            // reports; the payment type diagnostic fails once this entry is removed.
            Operations.PaymentTypes.Add(new PaymentType { Name = "Method", PaymentSystemKey = "method_payment" });
            Operations.Users.Add(new User { Name = "Администратор", Pin = AdminPin, IsAdministrator = true });
            Operations.Users.Add(new User { Name = "Кассир", Pin = CashierPin });
            // The plugin's user takes its PIN from GeneralConstantsService, so it matches the PIN
            // the plugin itself uses; removing this user fails the plugin-user diagnostic.
            Operations.Users.Add(new User { Name = "Плагин", Pin = new GeneralConstantsService().IikoUserPin });
            // These assignments replace whatever an earlier host set, and they come before the
            // container is built so the plugin finds them when it runs.
            PluginContext.Operations = Operations;
            PluginContext.Integration = new PluginIntegrationService(_configs);
            PluginContext.Log = Log;

            // LazyCache keeps one cache for the process: each host starts the plugin with an empty one.
            CachingService.DefaultCacheProvider = new Lazy<ICacheProvider>(() => new MemoryCacheProvider(new MemoryCache(new MemoryCacheOptions())));
            // The directory must exist before WriteFile, because File.Create does not create
            // missing directories.
            Directory.CreateDirectory(_configs);
            // The accepted config is written under the name the plugin loads, so a fresh host can
            // pay with no further setup.
            WriteFile("method_config.xml", Config(Key));

            var assembly = typeof(EntryPoint).Assembly;
            // The same FrontPlugin instance supplies the logger tags and the configurations and is
            // the one RunPlugin starts.
            var plugin = new FrontPlugin();
            // Each AddAndRegister call is handed Subscription, so whatever the plugin registers
            // with the host is tied to it, and disposing Subscription takes it back.
            var builder = new ContainerBuilder()
                .AddIiko()
                .AddLogger(() => new Serilog.LoggerConfiguration(), plugin.GetTags)
                .AddAndRegisterWorkers(assembly, Subscription)
                .AddAndRegisterHandlers(assembly, Subscription)
                .AddPluginConfigurations(plugin)
                .AddGeneralConstantsService<GeneralConstantsService>()
                .AddAndRegisterPaymentProcessors(assembly, Subscription)
                .AddAndRegisterChequeTaskProcessor(assembly, Subscription)
                .RegisterScreens(assembly)
                .RegisterServices(assembly);
            // These are registered after the extension chain, so in Autofac, where the last
            // registration wins, they replace any dialog or view service the chain registered.
            builder.RegisterInstance(Dialogs).As<IDialogService>();
            builder.RegisterInstance(Guest).As<IViewService>();

            // RunPlugin comes last, after the container is published to the SDK locator and the
            // precreated components exist.
            Container = builder
                .Build()
                .SetContainerToLocator(Sdk.Wpf.PluginContext.SetContainer)
                .SetReactiveLifetimeScope()
                .CreateAllWithPrecreationAttribute()
                .RunPlugin(plugin, Subscription);
        }

        public string ServerUrl { get; }
        public OperationService Operations { get; } = new OperationService();
        public ConsoleLog Log { get; } = new ConsoleLog();
        public TestDialogs Dialogs { get; } = new TestDialogs();
        public TestGuest Guest { get; } = new TestGuest();
        public CompositeDisposable Subscription { get; } = new CompositeDisposable();
        public IContainer Container { get; }

        /// <summary>
        /// Currency 643 and LifePeriod 480 match the defaults that SettingsTests expect from Load.
        /// </summary>
        public MethodConfig Config(string key) => new MethodConfig { Server = ServerUrl, Sector = Sector, Key = key, Currency = 643, LifePeriod = 480 };

        public string ConfigPath(string fileName) => Path.Combine(_configs, fileName);

        /// <summary>
        /// File.Create overwrites an existing file; T must be the type the plugin deserializes for
        /// that file name.
        /// </summary>
        public void WriteFile<T>(string fileName, T config)
        {
            using (var stream = File.Create(ConfigPath(fileName)))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, config);
            }
        }

        /// <summary>
        /// Dispose disposes the server again after this call.
        /// </summary>
        public void StopServer() => _server.Dispose();

        public void Dispose()
        {
            // Subscription goes first, so the plugin's registrations leave the host before the
            // container holding the plugin is disposed.
            Subscription.Dispose();
            Container.Dispose();
            _server.Dispose();
            Directory.Delete(_configs, true);
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port; the listener is stopped at once so
            // the server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>In place of the SDK's WPF dialogs (only notifications are reached without WPF) and of the wait dialog:
    /// the guest opens the pay link, or the cashier cancels; and the host's keyboard typing the given text.</summary>
    internal sealed class TestDialogs : IDialogService
    {
        /// <summary>
        /// Only the message is kept; title and button are dropped.
        /// </summary>
        public List<string> Notifications { get; } = new List<string>();

        public void ShowNotification(string title, string message, string button) => Notifications.Add(message);
        /// <summary>
        /// The other dialog kinds throw, so a test that reaches one fails at once.
        /// </summary>
        public void ShowDialog<T>(params Parameter[] parameters) where T : class => throw new NotSupportedException();
        public T Show<T>(ProcessAttachingType type, Screen screen, params Parameter[] parameters) where T : class => throw new NotSupportedException();
        public void ShowWait(string title, string message, string button, Func<bool> isDone, Action onCancel, Action onDone) => throw new NotSupportedException();
    }

    internal sealed class TestGuest : IViewService
    {
        /// <summary>
        /// While Pays is true, the guest opens the pay link and payment is asserted before
        /// returning; while it is false, the wait ends as a cashier's cancel.
        /// </summary>
        public bool Pays { get; set; } = true;

        public void ShowWaitPaymentDialog(IMethodPurchaseService purchaseService, MethodPaymentData paymentData)
        {
            if (Pays)
            {
                new WebClient().DownloadString(paymentData.PayLink);
                // This assert runs inside the plugin's pay flow, so a failure throws out through
                // Pay.
                Assert.True(purchaseService.IsPaid(paymentData.Id));
                return;
            }

            // The method returns nothing, so cancelling is signalled only by changing paymentData,
            // whose message the plugin then reports.
            paymentData.Success = false;
            paymentData.ErrorMessage = "Оплата была отменена.";
        }

        public void ShowMethodConfiguratorDialog(IViewManager viewManager) => throw new NotSupportedException();
        public void ShowUiConfiguratorDialog(IViewManager viewManager) => throw new NotSupportedException();
        public GuestQrViewModel ShowGuestQr(string qrCodeString) => throw new NotSupportedException();
    }

    internal sealed class TestKeyboard : IViewManager
    {
        private readonly string _text;

        public TestKeyboard(string text) => _text = text;

        /// <summary>
        /// Returns the fixed text whatever the title or PIN flag; the tests pass null when nothing
        /// is typed.
        /// </summary>
        public string ShowKeyboard(string title, string initialText, bool isPin) => _text;
    }
}
