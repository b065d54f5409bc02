/*
 * Shared base for the Method API clients: it builds one RestSharp client for the configured server
 * that signs every request through the authenticator and reads bodies with the .NET XML
 * serializer.
 */
using Clients.Method.Models;
using RestSharp;
using RestSharp.Serializers.Xml;

namespace Clients.Method.Base
{
    public abstract class BaseClient
    {
        protected BaseClient(MethodConfig configuration, MethodAuthenticator authenticator)
        {
            Configuration = configuration;
            Authenticator = authenticator;
            // The authenticator is set on the client options, so every request executed through
            // Client is signed automatically.
            var options = new RestClientOptions(configuration.Server) { Authenticator = authenticator };
            Client = new RestClient(options, configureSerialization: s => s.UseDotNetXmlSerializer());
        }

        protected MethodConfig Configuration { get; }
        protected MethodAuthenticator Authenticator { get; }
        protected RestClient Client { get; }
    }
}
