using Gardalor.ClientServer;
using Gardalor.ClientServer.Contracts;

namespace Gardalor.ClientServer.ClientSession
{
    /// <summary>
    /// Обработчик запросов слежения за сессией
    /// </summary>
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = false, NeedLicense = true, NeedSameVersion = false)]
    internal class ClientSessionKeepAliveRequestProcessor : RequestProcessor<ClientSessionKeepAliveRequest>
    {
        private readonly ConnectedClientsInfoStorage _singleServerConnectedClientsInfoStorage;

        /// <summary>
        /// ctor
        /// </summary>
        public ClientSessionKeepAliveRequestProcessor(ConnectedClientsInfoStorage singleServerConnectedClientsInfoStorage)
        {
            // Stored storage is shared; a keep-alive only refreshes the activity entry for this
            // client and user and sends no reply.
            _singleServerConnectedClientsInfoStorage = singleServerConnectedClientsInfoStorage;
        }
        
        /// <summary>
        /// Обработать запрос
        /// </summary>
        protected override void ProcessRequestInternal(ClientSessionKeepAliveRequest request)
        {
            //только обновляем время активности - если не наш клиент - игнорируем
            _singleServerConnectedClientsInfoStorage.AddOrUpdateClientConnection(ClientData, User);
        }
    }
}
