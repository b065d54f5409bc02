/*
 * Client for the payment API's order calls: register an order, build the payment page link, read
 * an order, and reverse it. Executed requests are signed by the client's authenticator; the link
 * is never executed, so GetPurchaseLink calls the authenticator itself before building the URI.
 */
using System;
using Clients.Method.Base;
using Clients.Method.Interfaces;
using Clients.Method.Models;
using RestSharp;

namespace Clients.Method.Clients
{
    public class PurchaseClient : BaseClient, IPurchaseClient
    {
        public PurchaseClient(MethodConfig configuration, Func<MethodConfig, MethodAuthenticator> authenticatorFactory)
            : base(configuration, authenticatorFactory(configuration))
        {
        }

        public RestResponse<Order> Register(int amount, string description)
        {
            // The signature concatenates parameter values in the order they were added, so this
            // order is part of the signed text.
            var request = new RestRequest("webapi/Register")
                .AddParameter("amount", amount)
                .AddParameter("currency", Configuration.Currency)
                .AddParameter("description", description ?? string.Empty);
            return Client.ExecutePost<Order>(request);
        }

        public string GetPurchaseLink(int orderId)
        {
            var request = new RestRequest("webapi/Purchase").AddParameter("id", orderId);
            // Blocks on the authenticator so that sector and signature are on the request before
            // the URI is built and end up in its query.
            Authenticator.Authenticate(Client, request).GetAwaiter().GetResult();
            return Client.BuildUri(request).AbsoluteUri;
        }

        /// <summary>
        /// Reads an order by id; the response carries its id and state.
        /// </summary>
        public RestResponse<Order> GetOrder(int orderId)
        {
            var request = new RestRequest("webapi/Order").AddParameter("id", orderId);
            return Client.ExecutePost<Order>(request);
        }

        public RestResponse<Order> Reverse(int orderId, int amount)
        {
            var request = new RestRequest("webapi/Reverse")
                .AddParameter("id", orderId)
                .AddParameter("amount", amount)
                .AddParameter("currency", Configuration.Currency);
            return Client.ExecutePost<Order>(request);
        }
    }
}
