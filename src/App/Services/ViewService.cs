/*
 * Opens the plugin's dialogs through IDialogService: the two configurators, the guest QR window
 * and the waiting-for-payment dialog used by the Method payment flow. ShowWaitPaymentDialog ties
 * these together. It puts the pay link on the guest screen as a QR code and waits on IsPaid, and
 * its callbacks change both the caller's MethodPaymentData and the QR window's state.
 */
using Autofac;
using Plugin.App.Interfaces;
using Plugin.Sdk.Wpf.Extensions;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using Resto.Front.Api.UI;
using Serilog;
using System.Threading;
using Plugin.Sdk.Wpf.Enums;
using Plugin.Sdk.Wpf.Helpers;
using System.Reactive.Linq;
using System.Windows.Forms;
using Plugin.App.Models;
using Plugin.App.Wpf.ViewModels.Configs;

namespace Plugin.App.Services
{
    public class ViewService : IViewService
    {
        private readonly ILogger _logger;
        private readonly IDialogService _dialogService;

        public ViewService(ILogger logger, IDialogService dialogService)
        {
            _logger = logger;
            _dialogService = dialogService;
        }

        public void ShowMethodConfiguratorDialog(IViewManager viewManager)
        {
            // Only an administrator may open the Method settings; any other user gets a
            // notification instead.
            if (viewManager.CheckAdminPermission())
            {
                _dialogService.ShowDialog<MethodConfiguratorViewModel>
                (new NamedParameter(nameof(viewManager), viewManager));
            }
            else
            {
                _dialogService.ShowNotification("Ошибка",
                    "Для сохранения данных необходимо использовать пин код пользователя с правами администратора.",
                    "Назад");
            }
        }

        public void ShowUiConfiguratorDialog(IViewManager viewManager)
        {
            _dialogService.ShowDialog<UiConfiguratorViewModel>
                (new NamedParameter(nameof(viewManager), viewManager));
        }

        public GuestQrViewModel ShowGuestQr(string qrCodeString)
        {
            // The guest screen is a non-primary display. With a single monitor none exists and
            // null is returned, so callers must handle null.
            var guestScreen = ScreenHelper.GetScreen((item)=> item.Primary is false);

            if (guestScreen is null)
            {
                _logger.Information("Гостевой экран отсутствует, вывод QR кода для гостя не производится.");
                return null;
            }

            return _dialogService.Show<GuestQrViewModel>(ProcessAttachingType.OnTop, guestScreen,
                new NamedParameter(nameof(qrCodeString), qrCodeString));
        }

        public void ShowWaitPaymentDialog(IMethodPurchaseService purchaseService, MethodPaymentData paymentData)
        {
            // viewModel is null when there is no guest screen, hence the null-conditional calls in
            // the callbacks.
            var viewModel = ShowGuestQr(paymentData.PayLink);

            _dialogService.ShowWait(
                "Ожидание оплаты гостя через Method",
                "Если возникли проблемы с оплатой, нажмите на кнопку " +
                "\"Отмена и возврат средств\" и предложите гостю другой способ оплаты.",
                "Отмена и возврат средств",
                () => purchaseService.IsPaid(paymentData.Id),
                () =>
                {
                    // Changing this shared object is how Pay learns of the cancel after ShowWait
                    // returns.
                    paymentData.Success = false;
                    paymentData.ErrorMessage = "Оплата была отменена.";
                    viewModel?.SetCancelStateCommand.Execute().RunAsync(CancellationToken.None);
                },
                () => viewModel?.SetPaidStateCommand.Execute().RunAsync(CancellationToken.None));
        }
    }
}
