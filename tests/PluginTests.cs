using System;
using System.Linq;
using Autofac;
using Plugin.App.Models;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Plugin.Sdk.Wpf.Dialogs.Diagnostics.Enums;
using Clients.Method.Models;
using Resto.Front.Api;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.Host;
using Xunit;

namespace Plugin.Tests
{
    /// <summary>
    /// The plugin as the host runs it: start and stop, payment, refund, diagnostics.
    /// </summary>
    public class PluginTests
    {
        [Fact]
        public void Start_hands_the_payment_system_and_menu_to_the_host_and_stop_takes_them_back()
        {
            using (var host = new PluginHost())
            {
                var paymentSystem = Assert.Single(host.Operations.PaymentSystems);
                Assert.Equal("method_payment", paymentSystem.PaymentSystemKey);
                Assert.Equal("Payment (Method)", paymentSystem.PaymentSystemName);
                // The menu keeps registration order, because OperationService appends each button.
                Assert.Equal(new[] { "Настройки Method", "Настройки интерфейса", "Диагностика" }, host.Operations.PluginsMenu.Select(item => item.Key));

                // Disposing Subscription runs every removal made by Disposable.Create, emptying
                // both lists; the host's own Dispose later disposes it again.
                host.Subscription.Dispose();

                Assert.Empty(host.Operations.PaymentSystems);
                Assert.Empty(host.Operations.PluginsMenu);
            }
        }

        [Fact]
        public void Pay_keeps_the_paid_order_and_refund_reverses_it()
        {
            using (var host = new PluginHost())
            {
                var context = new PaymentDataContext();

                Pay(host, 150.25m, context);
                // Pay stored the Method payment data in context.CustomData, and Return below works
                // from the same context.
                var paymentData = context.GetCustomData<MethodPaymentData>();
                Assert.True(paymentData.Success);

                // 150.26 is one kopeck over the paid 150.25 and is refused; the exact amount is
                // then refunded without an exception.
                var overPaid = Assert.Throws<PaymentActionFailedException>(() => Return(host, 150.26m, context));
                Assert.Equal("Система Method ответила ошибкой попробуйте еще раз.", overPaid.Message);
                Return(host, 150.25m, context);
            }
        }

        [Fact]
        public void Pay_fails_when_cancelled_or_refused()
        {
            using (var host = new PluginHost())
            {
                var context = new PaymentDataContext();
                // From here TestGuest cancels instead of opening the link.
                host.Guest.Pays = false;

                var cancelled = Assert.Throws<PaymentActionFailedException>(() => Pay(host, 10m, context));
                Assert.Equal("Оплата была отменена.", cancelled.Message);

                // Saving a config with the wrong key makes the next Pay get refused by Method
                // instead of cancelled.
                host.Container.Resolve<BaseConfigurationService<MethodConfig>>().Save(host.Config("wrong"));
                var refused = Assert.Throws<PaymentActionFailedException>(() => Pay(host, 10m, context));
                Assert.Equal("Система Method ответила ошибкой попробуйте еще раз.", refused.Message);
                // After both failures the context holds no payment data, and the refusal was
                // logged; ConsoleLog keeps messages without their level.
                Assert.Null(context.CustomData);
                Assert.Contains(host.Log.Lines, line => line.StartsWith(refused.Message));
            }
        }

        [Fact]
        public void Diagnostics_button_shows_every_check_ok()
        {
            using (var host = new PluginHost())
            {
                // The diagnostics menu callback is invoked as the host would on a click; the
                // result is one notification with a line per check.
                host.Operations.PluginsMenu.Single(item => item.Key == "Диагностика").Value(new TestKeyboard(null));

                Assert.Equal(
                    "Доступность сектора: OK\n\nНастройка типов оплаты: OK\n\nДоступность хоста: OK\n\nНастройка пользователя плагина: OK",
                    Assert.Single(host.Dialogs.Notifications));
            }
        }

        [Fact]
        public void Diagnostics_name_each_failed_check()
        {
            using (var host = new PluginHost())
            {
                // Three checks are broken at once: no payment type, no plugin user and a key
                // Method refuses.
                host.Operations.PaymentTypes.Clear();
                host.Operations.Users.RemoveAll(user => user.Name == "Плагин");
                host.Container.Resolve<BaseConfigurationService<MethodConfig>>().Save(host.Config("wrong"));
                var diagnostics = host.Container.Resolve<IDiagnosticService>();

                // With the server up only the host check, the third item, passes; once it stops
                // every check fails, the host check with a connection message.
                var refused = diagnostics.GetDiagnosticItems().ToList();
                host.StopServer();
                var offline = diagnostics.GetDiagnosticItems().ToList();

                Assert.Equal(new[] { DiagnosticsStatus.Error, DiagnosticsStatus.Error, DiagnosticsStatus.Ok, DiagnosticsStatus.Error }, refused.Select(item => item.Status).ToArray());
                Assert.Equal("Недоступен сектор. Проверьте натройки плагина.", refused[0].Information);
                Assert.Equal("Тип оплаты не создан.", refused[1].Information);
                Assert.Equal("Не найден пользователь для плагина.", refused[3].Information);
                Assert.All(offline, item => Assert.Equal(DiagnosticsStatus.Error, item.Status));
                Assert.StartsWith("Не удалось получить доступ к хосту.", offline[2].Information);
            }
        }

        private static void Pay(PluginHost host, decimal sum, PaymentDataContext context)
        {
            // Besides the sum, operations and context, only order number 12 and a keyboard are
            // given; the tests pass with null for the rest.
            host.Operations.PaymentSystems.Single().Pay(sum, new Resto.Front.Api.Host.Order { Number = 12 }, null, Guid.NewGuid(), null, null,
                host.Operations, null, new TestKeyboard(null), context);
        }

        private static void Return(PluginHost host, decimal sum, PaymentDataContext context)
        {
            // Only the sum, a keyboard and the context carrying the paid data are given; the other
            // arguments are null or empty.
            host.Operations.PaymentSystems.Single().ReturnPayment(sum, null, Guid.Empty, Guid.NewGuid(), null, null, null,
                new TestKeyboard(null), context);
        }
    }
}
