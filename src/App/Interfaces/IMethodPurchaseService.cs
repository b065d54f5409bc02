/*
 * Contract for starting, cancelling and checking payments, identified by an int payment id.
 */
using Plugin.App.Models;

namespace Plugin.App.Interfaces
{
    public interface IMethodPurchaseService
    {
        MethodPaymentData GetPayData(int amount, string description);
        MethodPaymentData CancelPay(int paymentId, int amount);
        bool IsPaid(int paymentId);
    }
}
