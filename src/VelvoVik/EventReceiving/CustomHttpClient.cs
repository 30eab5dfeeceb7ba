/*
 * A SignalR HTTP client that puts a supplied server certificate validation callback onto the
 * message handler the base class creates.
 */
using System.Net.Http;
using System.Net.Security;
using Microsoft.AspNet.SignalR.Client.Http;

namespace VelvoVik.EventReceiving
{
    class CustomHttpClient : DefaultHttpClient
    {
        private readonly RemoteCertificateValidationCallback _serverCertificateValidationCallback;

        public CustomHttpClient(RemoteCertificateValidationCallback serverCertificateValidationCallback)
        {
            _serverCertificateValidationCallback = serverCertificateValidationCallback;
        }

        protected override HttpMessageHandler CreateHandler()
        {
            var handler = base.CreateHandler();

            // Other handler types have no such callback property, so they are returned unchanged
            // and the callback is never applied.
            if (!(handler is WebRequestHandler))
            {
                return handler;
            }

            var webRequestHanlder = handler as WebRequestHandler;

            // When the callback is null, the handler keeps its existing validation setting.
            if (_serverCertificateValidationCallback != null)
            {
                webRequestHanlder.ServerCertificateValidationCallback = _serverCertificateValidationCallback;
            }

            return webRequestHanlder;
        }
    }
}
