/*
 * Turns IPurchaseClient calls into MethodPaymentData results or a boolean, so callers never
 * inspect HTTP responses. Registering an order with its pay link, reversing an order, and checking
 * an order's state all apply the same checks. Status 0 means no response arrived, and a
 * non-success status or a body without an Id counts as a service error. Failures come back with
 * Success false and a user-facing message rather than as an exception.
 */
using System;
using Clients.Method.Interfaces;
using Plugin.App.Interfaces;
using Plugin.App.Models;

namespace Plugin.App.Services
{
    public class MethodPurchaseService : IMethodPurchaseService
    {
        private readonly IPurchaseClient _purchaseClient;

        public MethodPurchaseService(IPurchaseClient purchaseClient)
        {
            _purchaseClient = purchaseClient;
        }

        /// <summary>
        /// The amount is in minor units. The link is requested only after registration returns an
        /// Id, and ViewService later shows it to the guest as the QR content.
        /// </summary>
        public MethodPaymentData GetPayData(int amount, string description)
        {
            var order = _purchaseClient.Register(amount, description);
            if (order.StatusCode == 0)
            {
                return new MethodPaymentData
                {
                    Success = false,
                    ErrorMessage = "Неудалось получить доступ к сервису.\nПроверьте доступ к сети интернет."
                };
            }

            if (!order.IsSuccessStatusCode)
            {
                return new MethodPaymentData
                {
                    Success = false,
                    ErrorMessage = "Система Method ответила ошибкой попробуйте еще раз."
                };
            }

            if (order.Data?.Id == null)
            {
                return new MethodPaymentData
                {
                    Success = false,
                    ErrorMessage = "Система Method ответила ошибкой попробуйте еще раз."
                };
            }

            var link = _purchaseClient.GetPurchaseLink(order.Data.Id);

            return new MethodPaymentData
            {
                Id = order.Data.Id,
                PayLink = link,
                Success = true
            };
        }

        /// <summary>
        /// On success the returned Id is the caller's paymentId, not one taken from the response,
        /// and PayLink is left empty.
        /// </summary>
        public MethodPaymentData CancelPay(int paymentId, int amount)
        {
            var reverse = _purchaseClient.Reverse(paymentId, amount);

            if (reverse.StatusCode == 0)
            {
                return new MethodPaymentData
                {
                    Success = false,
                    ErrorMessage = "Неудалось получить доступ к сервису.\nПроверьте доступ к сети интернет."
                };
            }

            if (!reverse.IsSuccessStatusCode)
            {
                return new MethodPaymentData
                {
                    Success = false,
                    ErrorMessage = "Система Method ответила ошибкой попробуйте еще раз."
                };
            }

            if (reverse.Data?.Id == null)
            {
                return new MethodPaymentData
                {
                    Success = false,
                    ErrorMessage = "Система Method ответила ошибкой попробуйте еще раз."
                };
            }

            return new MethodPaymentData
            {
                Id = paymentId,
                PayLink = "",
                Success = true
            };
        }

        /// <summary>
        /// Only an order that the service reports as CONFIRMED counts as paid. Network errors,
        /// error statuses and any other state all return false, so a transient failure looks the
        /// same as an unpaid order.
        /// </summary>
        public bool IsPaid(int paymentId)
        {
            var order = _purchaseClient.GetOrder(paymentId);

            if (order.StatusCode == 0)
                return false;

            if (!order.IsSuccessStatusCode)
                return false;

            if (order.Data?.Id == null)
                return false;

            if (order.Data.State != Clients.Method.Enums.OrderState.CONFIRMED)
                return false;

            return true;
        }
    }
}
