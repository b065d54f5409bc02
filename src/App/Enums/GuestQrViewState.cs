/*
 * States a guest QR view can be in, Default first.
 */
namespace Plugin.App.Enums
{
    public enum GuestQrViewState
    {
        Default,
        Wait,
        Paid,
        Cancel
    }
}
