/*
 * Answers the unauthenticated "websocketsupport" request by reporting whether the platform
 * services say WebSocket is supported, formatted according to the request's parameters and
 * headers. Any exception is logged, and the client gets status 500 on a closed response.
 */
using System;
using System.Text;
using Common;
using System.Net;

namespace Gardalor.ClientServer
{
    // Данный метод позволяет сервер/клиенту проверить поддержку на стороне сервера запросов по веб-сокетам.
    [RawRequestProcessorRegInfo(NeedAuth = false, NeedLicense = false, RequestName = "websocketsupport", RequestProcessorType = typeof(WebSocketSupportRequestProcessor))]
    class WebSocketSupportRequestProcessor : RequestProcessorBase
    {
        private readonly PlatformServices _platformServices;

        public WebSocketSupportRequestProcessor(PlatformServicesProvider platformServicesProvider)
        {
            // Platform services are fetched once, when the processor is constructed.
            _platformServices = platformServicesProvider.GetPlatformServices();
        }

        public override void Process()
        {
            try
            {
                var variant = ResponseFormatter.Create(GetParameters(), GetRequest().GetHeaders(), true);
                var supported = _platformServices.IsWebSocketSupported();
                var pair = new Gardalor.ClientServer.WebSocketSupportResponse { IsWebSocketSupported = supported };

                var response = variant.Format(pair);
                var bytes = Encoding.UTF8.GetBytes(response);

                GetResponse().SetContentType(variant.ContentType);
                // No content length is set here. Closing the output stream on the next line ends
                // the response.
                GetResponse().GetOutputStream().Write(bytes, 0, bytes.Length);
                GetResponse().GetOutputStream().Close();
            }
            catch (Exception exc)
            {
                LoggerInstance.LogException(exc, @"Ошибка при обработке запроса WebSocketSupport.");
                // The failure path sets 500 and closes the response.
                GetResponse().SetStatusCode((int)HttpStatusCode.InternalServerError);
                GetResponse().Close();
            }

        }

    }
}
