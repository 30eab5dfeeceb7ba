/*
 * Sends authenticated HTTP requests to a cloud service and wraps each reply in a response object.
 * Every public ExecuteRequestAsync overload goes through RequestProcessAsync. That method builds a
 * sender with a Basic Authorization header, serialises any body to UTF-8 JSON, and dispatches on
 * the HTTP method in ReceiveHttpResponseMessageAsync. Exceptions raised while sending are logged
 * and turned into a RequestTimeout response, so callers get a status code instead of an exception.
 * The generic overloads read the reply text and deserialise it into T only when the status is OK.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Gardalor.Action_;
using Gardalor.CloudIntegration.CloudBroker;

namespace Gardalor.CloudIntegration.CloudGateway
{
    public class CloudRequestExecutor : IService, ICloudRequestExecutor
    {
        private readonly IMcLogger _logger;

        public CloudRequestExecutor()
        {
            _logger = LoggerFactory.GetLogger("CloudRequestExecutor");
        }

        public async Task<CloudResponseBase> ExecuteRequestAsync(
            CloudAccountCredentials credentials, 
            string requestUrl, 
            HttpRequestMethod method,
            CancellationToken token,
            object body = null)
        {
            // This overload keeps only the status code, and the reply body is never read.
            var httpResponseMessage = await RequestProcessAsync(credentials, requestUrl, method, token, body);
            
            return new CloudResponseBase(httpResponseMessage.StatusCode);
        }

        public async Task<CloudResponse<T>> ExecuteRequestAsync<T>(
            string requestUrl,
            HttpRequestMethod method,
            CancellationToken token,
            object body = null)
        {
            // A header is still built from these credentials, because CreateHttpRequestSender
            // always adds an Authorization header.
            var credentials = CloudAccountCredentials.EmptyCredentials;
            // The token passed in is forwarded, so the caller can cancel this request.
            return await ExecuteRequestAsync<T>(credentials, requestUrl, method, token, body);
        }

        public async Task<CloudResponse<T>> ExecuteRequestAsync<T>(
            CloudAccountCredentials credentials, 
            string requestUrl,
            HttpRequestMethod method,
            CancellationToken token,
            object body = null)
        {
            var httpResponseMessage = await RequestProcessAsync(credentials, requestUrl, method, token, body);
            // Stays empty when there is no Content, so the raw text handed to CloudResponse is
            // never null.
            var data = string.Empty;
            if (httpResponseMessage.Content != null)
                data = await httpResponseMessage.Content.ReadAsStringAsync();
            var cloudResponseBody = default(T);
            // Only a 200 reply is deserialised. For any other status, including the RequestTimeout
            // set on failure, the body stays default(T), and the raw text is still kept so callers
            // can inspect error replies.
            if (httpResponseMessage.StatusCode == HttpStatusCode.OK) 
                cloudResponseBody = JsonHelper.Deserialize<T>(data);
            return new CloudResponse<T>(httpResponseMessage.StatusCode, cloudResponseBody, data);
        }

        private static HttpRequestSender CreateHttpRequestSender(CloudAccountCredentials credentials)
        {
            var httpRequestSender = new HttpRequestSender();
            // The token is computed from UserEmail and Password, then prefixed with the Basic
            // scheme, and the header is attached before any request is made.
            var credentialKey = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(credentials.UserEmail, credentials.Password);
            httpRequestSender.GetHeaders().Add(HttpRequestHeader.Authorization, credentialKey);
            return httpRequestSender;
        }

        private async Task<HttpResponseMessage> ReceiveHttpResponseMessageAsync(HttpRequestSender httpRequestSender,
                                                                             HttpRequestMethod method,
                                                                             string requestUrl,
                                                                             StringContent stringContent,
                                                                             CancellationToken token)
        {
            var httpResponseMessage = new HttpResponseMessage();
            // GET and DELETE ignore stringContent, and only POST and PUT send it.
            switch (method)
            {
                case HttpRequestMethod.GET:
                    httpResponseMessage = await httpRequestSender.GetAsync(requestUrl, token);
                    break;
                case HttpRequestMethod.POST:
                    httpResponseMessage = await httpRequestSender.PostAsync(requestUrl, stringContent, token);
                    break;
                case HttpRequestMethod.PUT:
                    httpResponseMessage = await httpRequestSender.PutAsync(requestUrl, stringContent, token);
                    break;
                case HttpRequestMethod.DELETE:
                    httpResponseMessage = await httpRequestSender.DeleteAsync(requestUrl, token);
                    break;
            }
            return httpResponseMessage;
        }
        
        #region Private Methods

        private async Task<HttpResponseMessage> RequestProcessAsync(
            CloudAccountCredentials credentials, 
            string requestUrl,
            HttpRequestMethod method,
            CancellationToken token,
            object body = null)
        {
            var httpRequestSender = CreateHttpRequestSender(credentials);
            // An empty StringContent is created even when body is null, so POST and PUT always
            // have content to pass.
            var stringContent = new StringContent(string.Empty);
            if (body != null)
                stringContent = new StringContent(JsonHelper.Serialize(body), Encoding.UTF8,
                    "application/json");
            // This is created before the try block so the catch branch has an object whose status
            // it can set.
            var httpResponseMessage = new HttpResponseMessage();

            try
            {
                httpResponseMessage = await ReceiveHttpResponseMessageAsync(httpRequestSender,
                    method,
                    requestUrl,
                    stringContent,
                    token);
            }
            catch (Exception e)
            {
                _logger.LogException(e,
                    $"Error during {method} http-request process by route {requestUrl}.");
                // Every caught failure is reported as RequestTimeout, whatever its cause. This
                // includes a cancellation through token, so a cancelled request comes back as a
                // response rather than throwing.
                httpResponseMessage.StatusCode = HttpStatusCode.RequestTimeout;
            }
            return httpResponseMessage;
        }
        #endregion
    }
}
