/*
 * Answers a streamed request for the active archive servers, keyed by Guid, taken from the
 * ArchiveServerRegistry held by the config synchronizer. Both the registry and the authorization
 * checker are read from the synchronizer at construction. GetData checks the caller's credentials
 * first. On failure it runs the anti-flood check and throws ConfigStorageAuthException, so an
 * unauthorized caller gets no server data.
 */
using System;
using System.Collections.Generic;

using Gardalor.ClientServer;
using Gardalor.ConfigProviding;
using Gardalor.ConfigProviding.Requests.Server.ArchiveInfo;
using Gardalor.Archiving;

namespace ConfigStorage.RequestProcessors.ArchiveInfo
{
    [RequestProcessorRegInfo(NeedSameVersion = true, NeedAuth = false, NeedLicense = true, NeedConfig = false, CanExecuteWhenIncorrectState = false)]
    internal class GetMultiServerArchiveInfoRequestProcessor :
        RedirectStreamedRequestProcessor<GetArchiveInfoRequest, Dictionary<Guid, ArchiveServerInfo>>
    {
        private readonly AuthorizationService _authInfoChecker;
        private readonly ArchiveServerRegistry _multiServerArchiveInfoKeeper;

        public GetMultiServerArchiveInfoRequestProcessor(IConfigSynchronizer configStorageService, IStorageService serverProvidingService)
            : base(serverProvidingService, configStorageService.ConfigStorageReader)
        {
            _authInfoChecker = configStorageService.AuthInfoChecker;
            _multiServerArchiveInfoKeeper = configStorageService.MultiServerArchiveInfoKeeper;
        }

        protected override Dictionary<Guid, ArchiveServerInfo> GetData(GetArchiveInfoRequest request)
        {
            // The context string passed to IsAuthorized is this processor's ToString and the
            // request's ServerUrl, joined by two spaces.
            if (!_authInfoChecker.IsAuthorized(request.AuthInfo, string.Format("{0}  {1}", ToString(), request.ServerUrl)))
            {
                CheckAntiFloodWhenIncorrectLoginOrPassword();
                throw new ConfigStorageAuthException(string.Format("{0}: Неправильная авторизация на хранилище.", this));
            }

            return _multiServerArchiveInfoKeeper.GetActiveServers();
        }
    }
}
