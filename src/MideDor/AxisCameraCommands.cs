/*
 * Sends HTTP commands to a camera, built from connection parameters and a relative URL. They go
 * either synchronously, returning the response text, or asynchronously, where completion is only
 * looked at to log a failure. Every request passes through CreateRequest, which picks GET or POST
 * and attaches one shared cookie container, so cookies returned by any response are sent with
 * later requests.
 */
using System;
using System.Net;

using Gardalor.RealTimeFrameProviding;
using HttpRequestSender = CgiWebClient;
using AsyncRequestSender = AsyncHttpStreamReader;

namespace MideDor
{
    partial class AxisCameraCommands : IStringStorage
    {
        public AxisCameraCommands(ConnectionParameters conParams)
        {
            _conParams = conParams;
        }

        /// <summary>
        /// Builds a POST request; a null or empty data string sends no body, because SendRequest
        /// only wraps non-empty data.
        /// </summary>
        public String PostAndRead(String url, String data)
        {
            var request = CreateRequest(url, false);

            return SendRequest(request, data);
        }

        /// <summary>
        /// Uses GET with no body, since SendRequest's default empty data leaves the body null.
        /// </summary>
        public String ReadValue(String url)
        {
            var request = CreateRequest(url, true);

            return SendRequest(request);
        }

        /// <summary>
        /// Returns at once and the outcome is only seen in OnCommandCompleted; the request itself
        /// is passed as the async state so that a failure can be logged with its URL.
        /// </summary>
        public void PostAsync(String url, String data)
        {
            var request = CreateRequest(url, false);
            var body = new RequestBody(data);

            _asyncSender.BeginRequest(request, CgiWebClientNames.ToRequestData(body), OnCommandCompleted, request);
        }

        /// <summary>
        /// Issues an asynchronous GET request with no body, through the same completion path as
        /// PostAsync.
        /// </summary>
        public void Remove(String url)
        {
            var request = CreateRequest(url);
            _asyncSender.BeginRequest(request, null, OnCommandCompleted, request);
        }

        /// <summary>
        /// Ends the async request and logs any exception instead of rethrowing it, so a failed
        /// command never reaches the caller.
        /// </summary>
        private void OnCommandCompleted(IAsyncResult result)
        {
            try
            {
                _asyncSender.EndRequest(result);
            }
            catch (Exception ex)
            {
                var message = "PTZ Axis cameras, Error in async command callback";
                var request = result.AsyncState as WebRequest;
                if (request != null)
                    message += " Url=" + request.RequestUri;
                Logger.LogError2(ex, message);
            }
        }

        /// <summary>
        /// useGet defaults to true, so a call with only the URL makes a GET request.
        /// </summary>
        private HttpWebRequest CreateRequest(String url, bool useGet = true)
        {
            var cgiRequest = new CgiRequest2(_conParams, url);
            cgiRequest.SetOption(false);

            var cgi = cgiRequest;
            var request =
                     useGet
                   ? (HttpWebRequest)WebRequestFactory.CreateWebRequest(cgi)
                   : (HttpWebRequest)WebRequestFactory.CreatePostRequest(cgi);

            request.CookieContainer = _cookies;
            return request;
        }

        private String SendRequest(WebRequest request, String data = "")
        {
            Logger.Log("PTZAxisCamera Send PTZ command " + request.RequestUri + "\ndata: " + data);

            RequestBody body = null;
            if (!String.IsNullOrEmpty(data))
                body = new RequestBody(data);

            var response = _requestSender.SendRequest(request, body, null, null);
            return response;
        }

        private readonly HttpRequestSender _requestSender = new HttpRequestSender(false);

        private readonly CookieContainer _cookies = new CookieContainer();
        private readonly AsyncRequestSender _asyncSender = new AsyncRequestSender();
        private readonly ConnectionParameters _conParams;
    }
}
