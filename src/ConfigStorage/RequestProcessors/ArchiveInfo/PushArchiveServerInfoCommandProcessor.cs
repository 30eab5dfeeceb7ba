/*
 * Records archive-server information pushed by a server, keyed by that server's id. ExecuteCommand
 * hands the id and the info straight to the registry's AddOrRefreshArchiveServerInfo.
 */
using Gardalor.ClientServer;
using Gardalor.ConfigProviding;
using Gardalor.ConfigProviding.Requests.Server.ArchiveInfo;
using Gardalor.Config;

namespace ConfigStorage.RequestProcessors.ArchiveInfo
{
    [RequestProcessorRegInfo(NeedSameVersion = true, NeedAuth = false, NeedLicense = true, NeedConfig = false, CanExecuteWhenIncorrectState = false)]
    internal class PushArchiveServerInfoCommandProcessor :
        RedirectCommandRequestProcessor<PushArchiveInfoCommand>
    {
        /// <summary>
        /// Read from the same MultiServerArchiveInfoKeeper property that
        /// GetMultiServerArchiveInfoRequestProcessor uses for its GetActiveServers answer.
        /// </summary>
        private readonly ArchiveServerRegistry _multiServerArchiveInfoKeeper;

        public PushArchiveServerInfoCommandProcessor(IConfigSynchronizer configStorageService, IStorageService serverProvidingService)
            : base(serverProvidingService, configStorageService.ConfigWriter)
        {
            _multiServerArchiveInfoKeeper = configStorageService.MultiServerArchiveInfoKeeper;
        }

        protected override void ExecuteCommand(PushArchiveInfoCommand request)
        {
            _multiServerArchiveInfoKeeper.AddOrRefreshArchiveServerInfo(request.ServerId, request.ArchiveServerInfo);
        }
    }
}
