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
        private readonly ArchiveServerRegistry _multiServerArchiveInfoKeeper;

        public PushArchiveServerInfoCommandProcessor(IConfigSynchronizer configStorageService, IConfigService serverProvidingService)
            : base(serverProvidingService.Logger, configStorageService.ConfigStorageWriter)
        {
            _multiServerArchiveInfoKeeper = configStorageService.MultiServerArchiveInfoKeeper;
        }

        protected override void ExecuteCommand(PushArchiveInfoCommand request)
        {
            _multiServerArchiveInfoKeeper.PushArchiveServerInfo(request.ServerId, request.ArchiveServerInfo);
        }
    }
}
