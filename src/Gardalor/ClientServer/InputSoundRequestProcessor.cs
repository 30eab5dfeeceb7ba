using System;
using Gardalor.Config;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// Обработчик потока входящего звука
    /// </summary>
    [RequestProcessorRegInfo(NeedAuth=true, NeedConfig=true, NeedLicense = true, NeedSameVersion=false)]
    public class InputSoundRequestProcessor : RequestProcessor<ProxyContiniousInputSoundRequest>
    {
        /// <summary>
        /// Компонент авторизации пользователей. Нужен для проверки разрешений на отправку звука
        /// </summary>
        private readonly IAuthorizator _authorizator;

        /// <summary>
        /// Конструктор обработчика потока входящего звука
        /// </summary>
        /// <param name="authorizator">Компонент авторизации пользователей. Нужен для проверки разрешений на отправку звука</param>
        public InputSoundRequestProcessor(IAuthorizator authorizator)
        {
            _authorizator = authorizator;
        }

        /// <summary>
        /// Проверяет входящий в обработчик запрос на разрешённость
        /// </summary>
        /// <param name="request">Входящий в обработчик запрос</param>
        /// <returns>Исключение, если запрос является запрещённым, иначе null</returns>
        protected override Exception _ValidateRequestSafe(ProxyContiniousInputSoundRequest request)
        {
            try
            {
                var user = _authorizator.TryGetAuthenticatedUser(request.AuthInfo);

                if (user == null)
                    return (new ServerAccessDeniedException(request.GetType().Name));

                if (user.Group != null && user.Group.CanTransmitSound != true)
                    return (new ServerAccessDeniedException(request.GetType().Name));

                return null;
            }
            catch (Exception ex)
            {
                LoggerFactory.WriteLog(ex.ToString());
                return (ex);
            }
        }

        /// <summary>
        /// Обрабатывает входящий в обработчик запрос
        /// </summary>
        /// <param name="request">Входящий в обработчик запрос</param>
        protected override void ProcessRequestInternal(ProxyContiniousInputSoundRequest request)
        {
            var _errorState = new ResponseErrorState();
            var _frameStore = new FrameStore();

            try
            {

                var chans = GatewayResolverFactory.GetServerRealTimeCameraChannel(request.ChannelId);
                chans.SendSound(request.Frame);

                using (var writer = new ChunkedResponseWriter(OutputStream, _errorState, _frameStore))
                {
                    writer.Write(new ServerResponseOk());
                }
            }
            catch (Exception ex)
            {
                using (var writer = new ChunkedResponseWriter(OutputStream, _errorState, _frameStore))
                {
                    writer.Write(new ServerResponseError(ex));
                }
            }
        }
    }
}
