/*
 * Produces the diagnostic items for sector access, payment type setup, host access and the plugin
 * user, in that order. Each call registers one test order with the Method service, and both
 * network checks share that single response but read it differently. The payment type check looks
 * for the processor's key among the front end's payment types. The user check tries to
 * authenticate with the configured plugin PIN.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Clients.Method.Interfaces;
using Clients.Method.Models;
using Plugin.App.Handlers.PaymentProcessors;
using Plugin.App.Interfaces;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Wpf.Dialogs.Diagnostics.Enums;
using Plugin.Sdk.Wpf.Dialogs.Diagnostics.Models;
using Resto.Front.Api;
using RestSharp;

namespace Plugin.App.Services
{
    public class DiagnosticService : IDiagnosticService
    {
        private readonly IOperationService _operationService;
        private readonly IGeneralConstantsService _constantsService;
        private readonly IPurchaseClient _purchaseClient;

        public DiagnosticService(IOperationService operationService, IGeneralConstantsService constantsService, IPurchaseClient purchaseClient)
        {
            _operationService = operationService;
            _constantsService = constantsService;
            _purchaseClient = purchaseClient;
        }

        public IEnumerable<DiagnosticItem> GetDiagnosticItems()
        {
            // Each run registers a real test order of 100 minor units.
            var orderResult = _purchaseClient.Register(100, "Diagnostic order");

            return new List<DiagnosticItem>
            {
                CheckSectorAccess(orderResult),
                CheckPaymentType(),
                CheckHostAccess(orderResult),
                CheckPluginUser()
            };
        }

        /// <summary>
        /// Fails in three stages: no HTTP response at all (RestSharp reports status 0), a
        /// non-success status, or a body without an order Id. The sector is reported Ok only when
        /// all three pass.
        /// </summary>
        private DiagnosticItem CheckSectorAccess(RestResponse<Order> rest)
        {
            var name = "Доступность сектора";

            if (rest.StatusCode == 0)
            {
                return new DiagnosticItem
                {
                    Information = "Неудалось получить доступ к сервису.\nПроверьте доступ к сети интернет.",
                    Status = DiagnosticsStatus.Error,
                    Name = name
                };
            }

            if (!rest.IsSuccessStatusCode)
            {
                return new DiagnosticItem
                {
                    Information = "Система Method ответила ошибкой попробуйте еще раз.",
                    Status = DiagnosticsStatus.Error,
                    Name = name
                };
            }

            if (rest.Data?.Id == null)
            {
                return new DiagnosticItem
                {
                    Information = "Недоступен сектор. Проверьте натройки плагина.",
                    Status = DiagnosticsStatus.Error,
                    Name = name
                };
            }

            return new DiagnosticItem { Status = DiagnosticsStatus.Ok, Name = name };
        }

        private DiagnosticItem CheckPaymentType()
        {
            var name = "Настройка типов оплаты";

            // Ok when at least one configured payment type is bound to MethodPaymentProcessor's
            // key; the order of the types does not matter.
            if (_operationService.GetPaymentTypes().Any(item => _operationService.GetPaymentSystemKey(item) == MethodPaymentProcessor.MethodPaymentSystemKey))
            {
                return new DiagnosticItem { Status = DiagnosticsStatus.Ok, Name = name };
            }

            return new DiagnosticItem()
            {
                Information = "Тип оплаты не создан.",
                Status = DiagnosticsStatus.Error,
                Name = name
            };
        }

        /// <summary>
        /// Weaker than the sector check: any HTTP answer, even an error status, counts as the host
        /// being reachable, and only status 0 fails.
        /// </summary>
        private DiagnosticItem CheckHostAccess(RestResponse<Order> rest)
        {
            var name = "Доступность хоста";

            if (rest.StatusCode == 0)
            {
                return new DiagnosticItem
                {
                    Information = "Не удалось получить доступ к хосту.\nПроверьте доступ к сети интернет.",
                    Status = DiagnosticsStatus.Error,
                    Name = name
                };
            }

            return new DiagnosticItem { Status = DiagnosticsStatus.Ok, Name = name };
        }

        /// <summary>
        /// Any exception from authenticating with the constant PIN, whatever its cause, is reported
        /// as a missing plugin user.
        /// </summary>
        private DiagnosticItem CheckPluginUser()
        {
            var name = "Настройка пользователя плагина";

            try
            {
                var pin = _constantsService.IikoUserPin;
                // Only success or failure matters here, and the authentication result is
                // discarded.
                _operationService.AuthenticateByPin(pin);
                return new DiagnosticItem { Status = DiagnosticsStatus.Ok, Name = name };
            }
            catch (Exception)
            {
                return new DiagnosticItem()
                {
                    Information = "Не найден пользователь для плагина.",
                    Status = DiagnosticsStatus.Error,
                    Name = name
                };
            }
        }
    }
}
