/*
 * Order states as the API's XML names them; XmlSerializer matches these member names to the
 * element text.
 */
namespace Clients.Method.Enums
{
    public enum OrderState
    {
        REGISTERED,
        CONFIRMED,
        REVERSED
    }
}
