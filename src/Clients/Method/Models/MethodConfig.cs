/*
 * Settings for the payment client: Server is the RestSharp base address, Currency is sent with
 * registrations and reversals, and Sector and Key go into every signature.
 */
namespace Clients.Method.Models
{
    public class MethodConfig
    {
        public string Server { get; set; }
        public int Currency { get; set; }
        public int Sector { get; set; }
        public string Key { get; set; }
        public int LifePeriod { get; set; }
        public string MtdRef { get; set; }
    }
}
