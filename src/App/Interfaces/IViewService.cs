/*
 * Contract for the plugin's dialogs: two configurators opened through the host's IViewManager, the
 * guest QR view, and a wait on a payment.
 */
using Plugin.App.Models;
using Plugin.App.Wpf.ViewModels.Configs;
using Resto.Front.Api.UI;

namespace Plugin.App.Interfaces
{
    public interface IViewService
    {
        void ShowMethodConfiguratorDialog(IViewManager viewManager);
        void ShowUiConfiguratorDialog(IViewManager viewManager);
        GuestQrViewModel ShowGuestQr(string qrCodeString);
        void ShowWaitPaymentDialog(IMethodPurchaseService purchaseService, MethodPaymentData paymentData);
    }
}
