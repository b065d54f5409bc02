/*
 * The order element returned by the API, read by XmlSerializer: the id and the state, whose text
 * is parsed into OrderState.
 */
using System.Xml.Serialization;
using Clients.Method.Enums;

namespace Clients.Method.Models
{
    [XmlRoot("order")]
    public class Order
    {
        [XmlElement("id")]
        public int Id { get; set; }

        [XmlElement("state")]
        public OrderState State { get; set; }
    }
}
