/*
 * Carries a Method order Id, its payment link and a call's outcome.
 */
namespace Plugin.App.Models
{
    public class MethodPaymentData
    {
        public int Id { get; set; }
        public string PayLink { get; set; }
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
    }
}
