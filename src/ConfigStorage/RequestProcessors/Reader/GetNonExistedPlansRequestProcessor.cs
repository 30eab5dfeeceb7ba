/*
 * Two request processors share one pattern. Each takes its authorization checker from the config
 * synchronizer and hands the storage service and storage reader to its base class. In GetData it
 * checks the caller's credentials before reading. A failed check runs the anti-flood step and
 * throws ConfigStorageAuthException. A passing one returns either the FilterServerIds result for
 * the requested ids or one plan's bytes, straight from the reader.
 */
using System;
using System.Collections.Generic;
using Gardalor.ClientServer;
using Gardalor.ConfigProviding;

namespace ConfigStorage.RequestProcessors.Reader
{
    /// <summary>
    /// Reports which of the requested plan ids do not exist in the storage.
    /// </summary>
    [RequestProcessorRegInfo(NeedSameVersion = true, NeedLicense = true, NeedAuth = false, NeedConfig = false, CanExecuteWhenIncorrectState = false)]
    internal class GetNonExistedPlansRequestProcessor : RedirectStreamedRequestProcessor<GetNonExistedPlansRequest, List<Guid>>
    {
        /// <summary>
        /// Taken from the synchronizer once at construction and used on every GetData call.
        /// </summary>
        private readonly AuthorizationService _authInfoChecker;

        public GetNonExistedPlansRequestProcessor(IConfigSynchronizer configStorageService, IStorageService serverProvidingService)
            : base(serverProvidingService, configStorageService.ConfigStorageReader)
        {
            _authInfoChecker = configStorageService.AuthInfoChecker;
        }

        protected override List<Guid> GetData(GetNonExistedPlansRequest request)
        {
            // The second IsAuthorized argument is a context string: this processor's ToString, two
            // spaces, then the request's ServerUrl.
            if (!_authInfoChecker.IsAuthorized(request.AuthInfo, string.Format("{0}  {1}", ToString(), request.ServerUrl)))
            {
                CheckAntiFloodWhenIncorrectLoginOrPassword();
                // The message embeds this processor's ToString, so the error names the processor
                // that rejected the caller.
                throw new ConfigStorageAuthException(string.Format("{0}: Неправильная авторизация на хранилище.", this));
            }

            // The result depends only on request.PlansIds; an empty input list is passed through
            // as it stands.
            return ConfigStorageReader.FilterServerIds(request.PlansIds);
        }
    }

    /// <summary>
    /// Returns a plan's raw bytes after the same authorization check as the plans-list request.
    /// </summary>
    [RequestProcessorRegInfo(NeedSameVersion = true, NeedLicense = true, NeedAuth = false, NeedConfig = false, CanExecuteWhenIncorrectState = false)]
    internal class GetPlanRequestProcessor : RedirectStreamedRequestProcessor<GetPlanRequest, byte[]>
    {
        private readonly AuthorizationService _authInfoChecker;

        public GetPlanRequestProcessor(IConfigSynchronizer configStorageService, IStorageService serverProvidingService)
            : base(serverProvidingService, configStorageService.ConfigStorageReader)
        {
            _authInfoChecker = configStorageService.AuthInfoChecker;
        }

        /// <summary>
        /// Credentials are checked here rather than by the attribute, whose NeedAuth is false.
        /// </summary>
        protected override byte[] GetData(GetPlanRequest request)
        {
            if (!_authInfoChecker.IsAuthorized(request.AuthInfo, string.Format("{0}  {1}", ToString(), request.ServerUrl)))
            {
                CheckAntiFloodWhenIncorrectLoginOrPassword();
                throw new ConfigStorageAuthException(string.Format("{0}: Неправильная авторизация на хранилище.", this));
            }

            // Nothing here checks PlanId; what an unknown id yields is up to GetServerConfigBytes.
            return ConfigStorageReader.GetServerConfigBytes(request.PlanId);
        }
    }
}
