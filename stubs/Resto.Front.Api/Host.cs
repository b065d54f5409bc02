// Stand-in for iiko Front itself (the host program): an in-memory host behind Resto.Front.Api's PluginContext,
// with payment types bound to payment system keys, users with PINs, the plugins menu and the registered payment systems.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Host;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    /// <summary>What the host hands to its plugins; the host (or a test) fills it before creating a plugin.</summary>
    public static class PluginContext
    {
        public static ILog Log { get; set; } = new ConsoleLog();
        public static IOperationService Operations { get; set; } = new OperationService();
        public static IPluginIntegrationService Integration { get; set; }
    }
}

namespace Resto.Front.Api.Host
{
    public sealed class ConsoleLog : ILog
    {
        public List<string> Lines { get; } = new List<string>();

        public void Info(string message) => Write("INFO", message);
        public void Warn(string message) => Write("WARN", message);
        public void Error(string message, Exception exception) => Write("ERROR", $"{message} {exception}");

        private void Write(string level, string message)
        {
            Lines.Add(message);
            Console.WriteLine($"[{level}] {message}");
        }
    }

    public sealed class OperationService : IOperationService
    {
        public List<PaymentType> PaymentTypes { get; } = new List<PaymentType>();
        public List<User> Users { get; } = new List<User>();
        public List<IPaymentProcessor> PaymentSystems { get; } = new List<IPaymentProcessor>();
        public List<KeyValuePair<string, Action<IViewManager>>> PluginsMenu { get; } = new List<KeyValuePair<string, Action<IViewManager>>>();

        public IEnumerable<IPaymentType> GetPaymentTypes() => PaymentTypes;

        public string GetPaymentSystemKey(IPaymentType paymentType) => ((PaymentType)paymentType).PaymentSystemKey;

        public IUser AuthenticateByPin(string pin)
        {
            return Users.FirstOrDefault(user => user.Pin == pin) ?? throw new UnauthorizedAccessException("Неверный пин-код.");
        }

        public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor) => Add(PaymentSystems, paymentProcessor);

        public IDisposable AddButtonToPluginsMenu(string caption, Action<IViewManager> callback) =>
            Add(PluginsMenu, new KeyValuePair<string, Action<IViewManager>>(caption, callback));

        private static IDisposable Add<T>(List<T> list, T item)
        {
            list.Add(item);
            return Disposable.Create(() => list.Remove(item));
        }
    }

    public sealed class PluginIntegrationService : IPluginIntegrationService
    {
        private readonly string _configsDirectory;

        public PluginIntegrationService(string configsDirectory)
        {
            _configsDirectory = configsDirectory;
        }

        public string GetConfigsDirectoryPath() => _configsDirectory;
    }

    public sealed class PaymentDataContext : IPaymentDataContext
    {
        public string CustomData { get; set; }
    }

    public sealed class PaymentType : IPaymentType
    {
        public string Name { get; set; }
        public string PaymentSystemKey { get; set; }
    }

    public sealed class User : IUser
    {
        public string Name { get; set; }
        public string Pin { get; set; }
        public bool IsAdministrator { get; set; }
    }

    public sealed class Order : IOrder
    {
        public int Number { get; set; }
    }
}
