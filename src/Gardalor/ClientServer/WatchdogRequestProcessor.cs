/*
 * Handles watchdog requests without needing authentication, config or a license. All the work is
 * done during validation, and the stored _info is returned as the result. GetComportInfo stores
 * the session id; for other actions the session for the port is looked up. GetInfo then blocks on
 * reading its info, and ToggleReset blocks on stopping it. Any exception in that work becomes the
 * validation error.
 */
using System;
using System.Threading;
using Gardalor.ClientServer.Watchdog;

namespace Gardalor.ClientServer
{
    [RequestProcessorRegInfo(
        NeedAuth = false,
        NeedConfig = false,
        NeedLicense = false,
        NeedSameVersion = true)]
    internal class WatchdogRequestProcessor : SingleObjectRequestProcessor<WatchdogRequest, object>
    {
        private readonly IUserSessionService _watchdogService;
        /// <summary>
        /// Filled during validation and read by ProcessAndGetResult; ToggleReset does not set it.
        /// </summary>
        private object _info;

        public WatchdogRequestProcessor(IUserSessionService watchdogService)
        {
            _watchdogService = watchdogService;
        }

        protected override Exception _ValidateRequestSafe(WatchdogRequest request)
        {
            try
            {
                if (request.RequestAction == WatchdogRequestAction.GetComportInfo)
                {
                    _info = _watchdogService.GetSessionId();
                    // Returns early, so no port session is looked up for this action.
                    return null;
                }

                var portName = request.PortName;

                var watchdogType = _watchdogService.GetSession(portName);

                if (request.RequestAction == WatchdogRequestAction.GetInfo)
                    _info = watchdogType.GetInfoAsync(default(CancellationToken)).Result;

                if (request.RequestAction == WatchdogRequestAction.ToggleReset)
                    watchdogType.StopAsync(default(CancellationToken)).Wait();
            }
            catch (Exception exception)
            {
                return exception;
            }

            return null;
        }

        protected override object ProcessAndGetResult(WatchdogRequest request)
        {
            return _info;
        }
    }
}
