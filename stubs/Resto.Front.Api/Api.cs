// Stand-in for iiko Front's plugin API (Resto.Front.Api): the interfaces the plugin calls, written from its calls only.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    /// <summary>A plugin the host loads and disposes.</summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    /// <summary>The host's log.</summary>
    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message, Exception exception);
    }

    public interface IOperationService
    {
        IEnumerable<IPaymentType> GetPaymentTypes();
        string GetPaymentSystemKey(IPaymentType paymentType);

        /// <summary>The user with this PIN; throws for an unknown PIN.</summary>
        IUser AuthenticateByPin(string pin);

        IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor);
        IDisposable AddButtonToPluginsMenu(string caption, Action<IViewManager> callback);
    }

    public interface IPluginIntegrationService
    {
        string GetConfigsDirectoryPath();
    }

    /// <summary>Data the host keeps with a payment: what Pay sets, ReturnPayment gets back.</summary>
    public interface IPaymentDataContext
    {
        string CustomData { get; set; }
    }

    public interface IPaymentProcessor
    {
        string PaymentSystemKey { get; }
        string PaymentSystemName { get; }

        void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
            IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context);

        void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context);

        void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer,
            IViewManager viewManager, IPaymentDataContext context);

        bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier,
            IReceiptPrinter printer, IViewManager viewManager);

        void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
            IReceiptPrinter printer, IPaymentDataContext context);

        void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IPaymentDataContext context);

        void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
    }

    public interface IReceiptPrinter
    {
    }
}

namespace Resto.Front.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
            ModuleId = moduleId;
        }

        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    /// <summary>
    /// The host's order also has an id, items and payments; here only its number.
    /// </summary>
    public interface IOrder
    {
        int Number { get; }
    }

    /// <summary>
    /// Empty here, while the host's payment item carries its sum and payment type.
    /// </summary>
    public interface IPaymentItem
    {
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public interface IPointOfSale
    {
    }
}

namespace Resto.Front.Api.Data.Payments
{
    /// <summary>
    /// The host's payment type also has an id; here only its name.
    /// </summary>
    public interface IPaymentType
    {
        string Name { get; }
    }
}

namespace Resto.Front.Api.Data.Security
{
    /// <summary>
    /// The host's user also has an id; here only the name and the administrator flag.
    /// </summary>
    public interface IUser
    {
        string Name { get; }
        bool IsAdministrator { get; }
    }
}

namespace Resto.Front.Api.UI
{
    /// <summary>The host's dialogs: its on-screen keyboard.</summary>
    public interface IViewManager
    {
        /// <summary>The text typed on the host's keyboard, or null when cancelled.</summary>
        string ShowKeyboard(string title, string initialText, bool isPin);
    }
}

namespace Resto.Front.Api.Exceptions
{
    [Serializable]
    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message) : base(message)
        {
        }
    }

    [Serializable]
    public class PaymentActionCancelledException : Exception
    {
    }
}

namespace Resto.Front.Api.Extensions
{
    using System.IO;
    using System.Xml.Serialization;

    /// <summary>Typed custom data of a payment, kept by the host as XML text.</summary>
    public static class PaymentDataContextExtensions
    {
        public static void SetCustomData<T>(this IPaymentDataContext context, T data)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, data);
                context.CustomData = writer.ToString();
            }
        }

        public static T GetCustomData<T>(this IPaymentDataContext context)
        {
            using (var reader = new StringReader(context.CustomData))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
