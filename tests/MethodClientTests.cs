/*
 * Each test here drives MethodPurchaseService against the local Method server that PluginHost
 * starts, so paying, refunding and failing all go over real HTTP. The Service helper wraps an
 * IPurchaseClient resolved with a chosen MethodConfig, which lets one test vary the key, the
 * server path or the server's availability without touching the saved config file. WebClient
 * stands for the guest's browser opening the pay link.
 */
using System.Net;
using Autofac;
using Clients.Method.Interfaces;
using Clients.Method.Models;
using Plugin.App.Interfaces;
using Plugin.App.Services;
using Xunit;

namespace Plugin.Tests
{
    /// <summary>
    /// MethodPurchaseService through the real Method client against the Method stand-in.
    /// </summary>
    public class MethodClientTests
    {
        /// <summary>
        /// The service returns this message both when Method refuses and on an HTTP error; the
        /// tests below expect it for a wrong key, a bad path and an over-amount refund alike.
        /// </summary>
        private const string Refused = "Система Method ответила ошибкой попробуйте еще раз.";

        [Fact]
        public void Order_is_paid_once_the_guest_opens_the_pay_link()
        {
            using (var host = new PluginHost())
            {
                var service = host.Container.Resolve<IMethodPurchaseService>();

                var payData = service.GetPayData(15000, "12");

                Assert.True(payData.Success);
                Assert.StartsWith(host.ServerUrl + "/webapi/Purchase?", payData.PayLink);
                // Before the link is opened the order is not yet paid; the GET on the pay link is
                // what turns it paid, as the next assert shows.
                Assert.False(service.IsPaid(payData.Id));

                new WebClient().DownloadString(payData.PayLink);

                Assert.True(service.IsPaid(payData.Id));
            }
        }

        [Fact]
        public void Refund_of_a_paid_order_succeeds_up_to_its_amount()
        {
            using (var host = new PluginHost())
            {
                var service = host.Container.Resolve<IMethodPurchaseService>();
                var payData = service.GetPayData(15000, "12");
                new WebClient().DownloadString(payData.PayLink);

                // A refund of 15001 against a 15000 payment is refused; the full 15000 then
                // succeeds and leaves the order no longer paid.
                Assert.Equal(Refused, service.CancelPay(payData.Id, 15001).ErrorMessage);
                Assert.True(service.CancelPay(payData.Id, 15000).Success);
                Assert.False(service.IsPaid(payData.Id));
            }
        }

        [Fact]
        public void Refusal_http_error_and_no_connection_each_fail_the_payment()
        {
            using (var host = new PluginHost())
            {
                // Key "wrong" is not the key the server holds for sector 7, so Method refuses the
                // request.
                var wrongKey = Service(host, host.Config("wrong")).GetPayData(100, "1");
                var missingPath = host.Config(PluginHost.Key);
                // The appended path sends requests to an unknown path on the running server, so
                // they fail with an HTTP error rather than a refusal; the asserts show both map to
                // the same message.
                missingPath.Server += "/missing";
                var httpError = Service(host, missingPath).GetPayData(100, "1");
                // The server must stop only after the first two calls; from here the connection
                // itself fails, which gives the separate no-network message.
                host.StopServer();
                var noConnection = Service(host, host.Config(PluginHost.Key)).GetPayData(100, "1");

                Assert.False(wrongKey.Success);
                Assert.Equal(Refused, wrongKey.ErrorMessage);
                Assert.False(httpError.Success);
                Assert.Equal(Refused, httpError.ErrorMessage);
                Assert.False(noConnection.Success);
                Assert.Equal("Неудалось получить доступ к сервису.\nПроверьте доступ к сети интернет.", noConnection.ErrorMessage);
            }
        }

        private static MethodPurchaseService Service(PluginHost host, MethodConfig config)
        {
            // The NamedParameter replaces the constructor argument named "configuration", so the
            // client uses this config instead of the one loaded from the plugin's config file.
            return new MethodPurchaseService(host.Container.Resolve<IPurchaseClient>(new NamedParameter("configuration", config)));
        }
    }
}
