/*
 * Receives results of remote client commands and hands each one to a RemoteCommandDispatcher built
 * from the host and storage services; version matching is not required for this request.
 */
using System;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RemoteClientControl;

namespace ConfigStorage.RequestProcessors.RemoteClients
{
    /// <summary>
    /// Принимает от клиентских приложений результаты выполнения удалённых команд
    /// </summary>
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = true, NeedSameVersion = false)]
    class ClientResponseRequestProcessor : RequestProcessor<RemoteClientCommandResultRequest>
    {
        private readonly IConfigServiceHost _serverProvidingService;
        private readonly IServiceInitializer _configStorageService;

        public ClientResponseRequestProcessor(IConfigServiceHost serverProvidingService, IServiceInitializer configStorageService)
        {
            // Only the host service is null-checked; the storage service is stored as given.
            if (serverProvidingService == null)
            {
                throw new ArgumentNullException(nameof(serverProvidingService));
            }

            _serverProvidingService = serverProvidingService;
            _configStorageService = configStorageService;
        }

        protected override void ProcessRequestInternal(RemoteClientCommandResultRequest request)
        {
            // A new dispatcher is created for every result, using the same two services that
            // CommandRequestProcessor passes when it dispatches commands.
            var helper = new RemoteCommandDispatcher(_serverProvidingService, _configStorageService);
            helper.OnRemoteCommandCompleted(request.RemoteClientCommandResult);
        }
    }
}
