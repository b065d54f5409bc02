/*
 * Register, GetOrder and Reverse return RestSharp responses with an Order; GetPurchaseLink builds
 * a string from an order id.
 */
using Clients.Method.Models;
using RestSharp;

namespace Clients.Method.Interfaces
{
    public interface IPurchaseClient
    {
        RestResponse<Order> Register(int amount, string description);
        string GetPurchaseLink(int orderId);
        RestResponse<Order> GetOrder(int orderId);
        RestResponse<Order> Reverse(int orderId, int amount);
    }
}
