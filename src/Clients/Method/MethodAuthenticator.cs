/*
 * Signs each request: MD5 over the sector, the request's GetOrPost values in order, and the key,
 * then sends the sector and the base64 of the lowercase hex digest.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Clients.Method.Models;
using RestSharp;
using RestSharp.Authenticators;

namespace Clients.Method
{
    public class MethodAuthenticator : IAuthenticator
    {
        private readonly MethodConfig _config;

        public MethodAuthenticator(MethodConfig config)
        {
            _config = config;
        }

        public ValueTask Authenticate(IRestClient client, RestRequest request)
        {
            var sector = _config.Sector.ToString(CultureInfo.InvariantCulture);
            // Values are formatted invariantly and concatenated without separators: with sector 1,
            // amount 100, currency 5, description "Tea" and key K, the text hashed is "11005TeaK".
            var values = request.Parameters
                .Where(p => p.Type == ParameterType.GetOrPost)
                .Select(p => Convert.ToString(p.Value, CultureInfo.InvariantCulture));

            string hex;
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(sector + string.Concat(values) + _config.Key));
                hex = string.Concat(hash.Select(b => b.ToString("x2")));
            }

            // Sector and signature are added after hashing, so neither is part of the signed
            // values.
            request.AddParameter("sector", sector);
            // The base64 is of the hex text, not the raw hash: 16 bytes give 32 hex characters,
            // which encode to 44 base64 characters.
            request.AddParameter("signature", Convert.ToBase64String(Encoding.UTF8.GetBytes(hex)));
            return default;
        }
    }
}
