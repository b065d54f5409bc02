// Stand-in for the Method (Paygine-style) payment web API, for tests and local runs.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml.Linq;

namespace MethodServer
{
    public class MethodApiServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly IDictionary<int, string> _sectorKeys;
        /// <summary>
        /// Orders exist only in memory, so every order is lost when the process stops.
        /// </summary>
        private readonly Dictionary<int, StoredOrder> _orders = new Dictionary<int, StoredOrder>();
        private int _lastId;

        public MethodApiServer(int port, IDictionary<int, string> sectorKeys)
        {
            _sectorKeys = sectorKeys;
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                try
                {
                    Handle(context);
                }
                catch (Exception)
                {
                    context.Response.StatusCode = 500;
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath;
            var post = request.HttpMethod == "POST";
            string[] signed;
            if (post && path == "/webapi/Register")
                signed = new[] { "amount", "currency", "description" };
            else if ((!post && path == "/webapi/Purchase") || (post && path == "/webapi/Order"))
                signed = new[] { "id" };
            else if (post && path == "/webapi/Reverse")
                signed = new[] { "id", "amount", "currency" };
            else
            {
                context.Response.StatusCode = 404;
                return;
            }

            NameValueCollection form;
            if (post)
            {
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    form = HttpUtility.ParseQueryString(reader.ReadToEnd());
            }
            else
            {
                var query = request.RawUrl.IndexOf('?');
                form = HttpUtility.ParseQueryString(query < 0 ? "" : request.RawUrl.Substring(query + 1));
            }

            string answer;
            lock (_orders)
                answer = Answer(path, form, signed);

            var bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.ContentType = "application/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private string Answer(string path, NameValueCollection form, string[] signed)
        {
            if (!int.TryParse(form["sector"], out var sector) || !_sectorKeys.TryGetValue(sector, out var key))
                return Error("Unknown sector");
            if (form["signature"] != Sign(form["sector"] + string.Concat(signed.Select(n => form[n])) + key))
                return Error("Wrong signature");

            if (path == "/webapi/Register")
            {
                if (!int.TryParse(form["amount"], out var amount) || amount <= 0)
                    return Error("Wrong amount");
                var created = new StoredOrder
                {
                    Id = ++_lastId,
                    Sector = sector,
                    State = "REGISTERED",
                    Amount = amount,
                    Currency = form["currency"],
                    Description = form["description"]
                };
                _orders[created.Id] = created;
                return Xml(created);
            }

            if (!int.TryParse(form["id"], out var id) || !_orders.TryGetValue(id, out var order) || order.Sector != sector)
                return Error("Unknown order");

            // A GET on Purchase confirms a registered order at once, with no step where a customer
            // pays, so the order reads as paid as soon as its link is opened.
            if (path == "/webapi/Purchase" && order.State == "REGISTERED")
                order.State = "CONFIRMED";

            if (path == "/webapi/Reverse")
            {
                if (order.State != "CONFIRMED")
                    return Error("Order is not paid");
                if (!int.TryParse(form["amount"], out var amount) || amount > order.Amount)
                    return Error("Amount is over the paid amount");
                order.State = "REVERSED";
            }

            return Xml(order);
        }

        private static string Sign(string text)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                var hex = string.Concat(hash.Select(b => b.ToString("x2")));
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(hex));
            }
        }

        private static string Error(string text) => new XElement("error", text).ToString();

        private static string Xml(StoredOrder order) => new XElement("order",
            new XElement("id", order.Id),
            new XElement("state", order.State),
            new XElement("amount", order.Amount),
            new XElement("currency", order.Currency),
            new XElement("description", order.Description)).ToString(SaveOptions.DisableFormatting);

        private class StoredOrder
        {
            public int Id { get; set; }
            public int Sector { get; set; }
            public string State { get; set; }
            public int Amount { get; set; }
            public string Currency { get; set; }
            public string Description { get; set; }
        }
    }
}
