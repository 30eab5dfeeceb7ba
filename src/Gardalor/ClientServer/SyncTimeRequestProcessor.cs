/*
 * Validates the caller, then synchronises the system clock with the requesting client's computer
 * and records the outcome in the error log. ProcessRequestInternal runs only when
 * _ValidateRequestSafe returns null. Failures from the clock service are logged and rethrown to
 * the caller.
 */
using System;
using Gardalor.Config;
using Gardalor.PlatformDependent.EnvironmentExecution;
using Gardalor.PlatformDependent.SystemClock.Exceptions;
using Gardalor.Util;

namespace Gardalor.ClientServer
{
    /// <summary>
    /// Synchronises this server's clock with the computer the request came from.
    /// </summary>
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = false, NeedLicense = true, NeedSameVersion = false, CanExecuteWhenIncorrectState = true)]
    class SyncTimeRequestProcessor : RequestProcessor<SyncTimeRequest>
    {
        private readonly PlatformServicesProvider _platformServicesProvider;
        private readonly IGeneralConfigParamsReader _generalConfigParams;
        private readonly IAuthorizator _authorizator;
        /// <summary>
        /// Set at the start of each ProcessRequestInternal call and used only within that call; it
        /// keeps the last client's name afterwards.
        /// </summary>
        private String _computerName;

        public override String ToString()
        {
            return "SyncTimeRequestProcessor";
        }

        public SyncTimeRequestProcessor(PlatformServicesProvider platformServicesProvider, IGeneralConfigParamsReader generalConfigParams, IAuthorizator authorizator)
        {
            _platformServicesProvider = platformServicesProvider;
            _generalConfigParams = generalConfigParams;
            _authorizator = authorizator;
        }

        protected override Exception _ValidateRequestSafe(SyncTimeRequest request)
        {
            // With no configuration yet, anyone may synchronise the time. Once a configuration
            // exists, only a super user may.
            if (!_generalConfigParams.ConfigExists)
                return null;

            // Configure rights alone do not pass here; only super-user credentials do, and a
            // failed check counts toward anti-flood.
            if (_authorizator.AuthenticateSuperUser(request.AuthInfo)) return null;
            CheckAntiFloodWhenIncorrectLoginOrPassword();
            return new ServerAccessDeniedException(GetType().Name);
        }

        protected override void ProcessRequestInternal(SyncTimeRequest request)
		{
			// The sync source is the name of the client's computer.
			_computerName = ClientData.ComputerName;
            try
            {
                _platformServicesProvider.SystemClock.SynchronizeTime(_computerName);

                // Written only when SynchronizeTime returns without throwing.
                ErrorLogger.Write(this, @"Успешная синхронизация времени с сервером " + _computerName);
            }
            catch (SynchronizeSystemTimeException e1)
            {

                LoggerFactory.LogError(e1.ToString());
                ErrorLogger.Write(this, @"Неуспешная попытка синхронизации времени с сервером " + _computerName);
                // The rethrow lets the failure reach the caller. Other exception types skip both
                // log entries and propagate directly.
                throw;
            }
        }
    }
}
