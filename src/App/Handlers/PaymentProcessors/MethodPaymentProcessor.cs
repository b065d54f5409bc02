/*
 * Hooks the Method payment service into the front end's payment flow. Pay converts the sum to
 * minor units and registers an order through IMethodPurchaseService. It then shows a waiting
 * dialog with the guest QR until the order is confirmed or the cashier cancels, and stores the
 * resulting MethodPaymentData in the payment context. ReturnPayment reads that stored data back
 * and reverses the order by its Id, so a return depends on an earlier successful Pay in the same
 * context. Failures in both paths are logged and raised as PaymentActionFailedException, while a
 * cancellation exception passes through unchanged.
 */
using Autofac;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Wpf;
using Resto.Front.Api;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;
using Serilog;
using System;

namespace Plugin.App.Handlers.PaymentProcessors
{
    [Precreation]
    public sealed class MethodPaymentProcessor : MarshalByRefObject, IPaymentProcessor
    {
        /// <summary>
        /// PaymentSystemKey reports this key, and DiagnosticService matches the front end's payment
        /// types against the same constant, so both stay in step only through this field.
        /// </summary>
        public const string MethodPaymentSystemKey = "method_payment";
        public const string MethodPaymentSystemName = "Payment (Method)";

        private readonly ILogger _logger;
        private readonly IViewService _viewService;

        public MethodPaymentProcessor(
            ILogger logger,
            IViewService viewService)
        {
            _logger = logger;
            _viewService = viewService;
        }

        public string PaymentSystemKey => MethodPaymentSystemKey;
        public string PaymentSystemName => MethodPaymentSystemName;

        public void Pay(
            decimal sum,
            IOrder order,
            IPaymentItem paymentItem,
            Guid transactionId,
            IPointOfSale pointOfSale,
            IUser cashier,
            IOperationService operationService,
            IReceiptPrinter printer,
            IViewManager viewManager,
            IPaymentDataContext context)
        {
            try
            {
                var purchaseService = Plugin.Sdk.Wpf.PluginContext.Container.Resolve<IMethodPurchaseService>();

                // The sum is sent in minor units and truncated by the int cast, so 150.75 becomes
                // 15075; the order number becomes the description.
                var paymentData = purchaseService.GetPayData((int)(sum * 100), order.Number.ToString());

                if (paymentData.Success is false)
                {
                    throw new PaymentActionFailedException(paymentData.ErrorMessage);
                }

                // Blocks until the dialog ends; its cancel callback sets paymentData.Success to
                // false, which is why Success is checked a second time below.
                _viewService.ShowWaitPaymentDialog(purchaseService, paymentData);

                if (paymentData.Success is false)
                {
                    throw new PaymentActionFailedException(paymentData.ErrorMessage);
                }

                // Saved so that ReturnPayment can recover the Method order Id later.
                context.SetCustomData(paymentData);
            }
            catch (PaymentActionCancelledException)
            {
                // Rethrown unchanged so that the general catch below does not log it or convert it
                // into a failure.
                throw;
            }
            catch (Exception ex)
            {
                // This also catches the PaymentActionFailedException thrown above, so those are
                // logged and rewrapped with the same message.
                _logger.Error(ex, ex.Message);
                throw new PaymentActionFailedException(ex.Message);
            }
        }

        public void ReturnPayment(
            decimal sum,
            Guid? orderId,
            Guid paymentTypeId,
            Guid transactionId,
            IPointOfSale pointOfSale,
            IUser cashier,
            IReceiptPrinter printer,
            IViewManager viewManager,
            IPaymentDataContext context)
        {
            try
            {
                var purchaseService = Plugin.Sdk.Wpf.PluginContext.Container.Resolve<IMethodPurchaseService>();

                // This is the data written by Pay, and the reversal needs its Id.
                var paymentData = context.GetCustomData<MethodPaymentData>();

                // The amount is again in minor units, so a 40.00 return sends 4000.
                paymentData = purchaseService.CancelPay(paymentData.Id, (int)(sum * 100));

                if (paymentData.Success is false)
                {
                    throw new PaymentActionFailedException(paymentData.ErrorMessage);
                }
            }
            catch (PaymentActionCancelledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
                throw new PaymentActionFailedException(ex.Message);
            }
        }

        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            return false;
        }

        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer,
            IViewManager viewManager, IPaymentDataContext context)
        {
        }

        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
        }

        /// <summary>
        /// Returns false, and the empty members around it do nothing, so only Pay and ReturnPayment
        /// reach the Method service.
        /// </summary>
        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager,
            IPaymentDataContext context)
        {
            return false;
        }

        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
        {
        }

        public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer,
            IPaymentDataContext context)
        {
        }

        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer,
            IViewManager viewManager, IPaymentDataContext context)
        {
        }
    }
}
