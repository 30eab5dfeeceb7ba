/*
 * Declares a service that sends a request to a URL with a token, an optional account credential
 * and an optional request object, returning the raw HTTP response.
 */
using System.Net;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.MessengerBotIntegrationDTO;

internal interface IHttpRequestSender : IService
{
    Task<HttpWebResponse> SendRequestAsync(
        string url,
        string token,
        AccountCredential accountCredential = null,
        object requestObject = null);
}
