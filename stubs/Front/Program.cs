// Stand-in for iiko Front (the host program): a WPF application that fills the Resto.Front.Api stand-in,
// loads the plugin through EntryPoint and takes typed commands in place of the cashier's screen.
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Plugin;
using Plugin.App.Services;
using Resto.Front.Api;
using Resto.Front.Api.Host;
using Resto.Front.Api.UI;

namespace Front
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            var application = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            var operations = new OperationService();
            operations.PaymentTypes.Add(new PaymentType { Name = "Method", PaymentSystemKey = "method_payment" });
            operations.Users.Add(new User { Name = "Администратор", Pin = "1111", IsAdministrator = true });
            operations.Users.Add(new User { Name = "Плагин", Pin = new GeneralConstantsService().IikoUserPin });

            PluginContext.Operations = operations;
            PluginContext.Integration = new PluginIntegrationService(args.Length > 0 ? args[0] : "configs");

            application.Startup += (sender, e) =>
            {
                var plugin = new EntryPoint();
                Task.Run(() =>
                {
                    TakeCommands(operations);
                    application.Dispatcher.Invoke(plugin.Dispose);
                    application.Dispatcher.Invoke(application.Shutdown);
                });
            };
            application.Run();
        }

        private static void TakeCommands(OperationService operations)
        {
            var viewManager = new ConsoleKeyboard();
            IPaymentDataContext lastPayment = null;
            var lastSum = 0m;

            for (var i = 0; i < operations.PluginsMenu.Count; i++)
            {
                Console.WriteLine($"menu {i}: {operations.PluginsMenu[i].Key}");
            }

            Console.WriteLine("Платёжные системы: " + string.Join(", ", operations.PaymentSystems.Select(item => $"{item.PaymentSystemKey} ({item.PaymentSystemName})")));
            Console.WriteLine("Команды: pay СУММА НОМЕР_ЗАКАЗА | refund | menu N | quit");

            string line;
            while ((line = Console.ReadLine()) != null && line != "quit")
            {
                var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                try
                {
                    switch (words.FirstOrDefault())
                    {
                        case "pay":
                            var context = new PaymentDataContext();
                            var sum = decimal.Parse(words[1], CultureInfo.InvariantCulture);
                            // Pay gets null for the payment item, point of sale, cashier and
                            // printer, which the host itself fills in, so a processor that reads
                            // any of them fails here.
                            operations.PaymentSystems.First().Pay(sum, new Order { Number = int.Parse(words[2]) }, null, Guid.NewGuid(), null, null,
                                operations, null, viewManager, context);
                            (lastPayment, lastSum) = (context, sum);
                            Console.WriteLine("Оплачено.");
                            break;
                        case "refund":
                            operations.PaymentSystems.First().ReturnPayment(lastSum, null, Guid.Empty, Guid.NewGuid(), null, null, null, viewManager, lastPayment);
                            Console.WriteLine("Возврат выполнен.");
                            break;
                        case "menu":
                            operations.PluginsMenu[int.Parse(words[1])].Value(viewManager);
                            break;
                    }
                }
                catch (Exception exception)
                {
                    Console.WriteLine($"Ошибка: {exception.Message}");
                }
            }
        }

        /// <summary>The host's keyboard, typed on the console.</summary>
        private sealed class ConsoleKeyboard : IViewManager
        {
            /// <summary>
            /// isPin is ignored, so a PIN shows as typed rather than hidden as on the host's
            /// keyboard, and ReadLine gives null at the end of input.
            /// </summary>
            public string ShowKeyboard(string title, string initialText, bool isPin)
            {
                Console.Write($"{title} [{initialText}]: ");
                return Console.ReadLine();
            }
        }
    }
}
