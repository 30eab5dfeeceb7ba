using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Gardalor.CloudIntegration.CloudBroker
{
    /// <summary>
    /// Sends one cloud request (GET, POST, PUT, DELETE) with the headers set on it (the account's Authorization) and
    /// hands back the HTTP answer whatever its status.
    /// </summary>
    public class HttpRequestSender
    {
        private static readonly HttpClient Client = new HttpClient();

        private readonly WebHeaderCollection _headers = new WebHeaderCollection();

        public WebHeaderCollection GetHeaders()
        {
            return _headers;
        }

        public Task<HttpResponseMessage> GetAsync(string url, CancellationToken token)
        {
            return SendAsync(HttpMethod.Get, url, null, token);
        }

        public Task<HttpResponseMessage> PostAsync(string url, HttpContent content, CancellationToken token)
        {
            return SendAsync(HttpMethod.Post, url, content, token);
        }

        public Task<HttpResponseMessage> PutAsync(string url, HttpContent content, CancellationToken token)
        {
            return SendAsync(HttpMethod.Put, url, content, token);
        }

        public Task<HttpResponseMessage> DeleteAsync(string url, CancellationToken token)
        {
            return SendAsync(HttpMethod.Delete, url, null, token);
        }

        private Task<HttpResponseMessage> SendAsync(HttpMethod method, string url, HttpContent content, CancellationToken token)
        {
            var request = new HttpRequestMessage(method, url) { Content = content };
            foreach (string name in _headers.AllKeys)
                request.Headers.TryAddWithoutValidation(name, _headers[name]);
            return Client.SendAsync(request, token);
        }
    }
}
