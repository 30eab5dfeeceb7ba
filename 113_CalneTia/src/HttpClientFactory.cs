/*
 * Builds a new HttpClient on its own handler for each call. The handler accepts a server
 * certificate only when validation reports no policy errors, and ORs TLS 1.0 through 1.3 into its
 * protocol flags. Every request sent through the client asks for JSON.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Authentication;

static class BiostarHttpClientFactory
{
    public static HttpClient CreateHttpClient()
    {
        var message = new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None
        };
        message.SslProtocols |= SslProtocols.Tls;
        message.SslProtocols |= SslProtocols.Tls11;
        message.SslProtocols |= SslProtocols.Tls12;
        #pragma warning disable 0618
        message.SslProtocols |= SslProtocols.Tls13;
        #pragma warning restore 0618
        var client = new HttpClient(message);

        var acceptHeader = new MediaTypeWithQualityHeaderValue("application/json");
        client.DefaultRequestHeaders.Accept.Add(acceptHeader);

        return client;
    }
}
