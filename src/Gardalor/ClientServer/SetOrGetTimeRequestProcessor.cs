/*
 * Reports the server's current time to a client and, for Set requests, first sets the system clock
 * from UTC ticks. _Initialize does nothing. _PrepareDataForSending does any set, builds one status
 * from the local clock, queues it into a queue of capacity one and marks the work done. Validation
 * lets Get requests through without rights checks, while Set needs configure or superuser rights.
 */
using System;
using Gardalor.Config;
using Gardalor.PlatformDependent.EnvironmentExecution;
using Gardalor.PlatformDependent.SystemClock;
using Gardalor.PlatformDependent.SystemClock.Exceptions;
using Gardalor.Util;
using CommonTools.DataQueue;

namespace Gardalor.ClientServer
{
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = false, NeedLicense = false, NeedSameVersion = false, CanExecuteWhenIncorrectState = true)]
    class SetOrGetTimeRequestProcessor : StreamedRequestProcessor<SetOrGetTimeRequest, SetOrGetTimeRequest.McTimeStatus>
    {
        private readonly PlatformServicesProvider _platformServicesProvider;
        private readonly IAuthorizator _authorizator;
        private DataQueue<SetOrGetTimeRequest.McTimeStatus> _queue;
        /// <summary>
        /// Set to true by the first _PrepareDataForSending call, which queues the only status this
        /// processor sends.
        /// </summary>
        private bool _workDone;

        public override String ToString()
        {
            return "SetOrGetTimeRequestProcessor";
        }

        public SetOrGetTimeRequestProcessor(PlatformServicesProvider platformServicesProvider, IAuthorizator authorizator)
        {
            _queue = new DataQueue<SetOrGetTimeRequest.McTimeStatus>(1);

            _platformServicesProvider = platformServicesProvider;
            _authorizator = authorizator;

            queueReader = _queue;
        }

        protected override void _Initialize(SetOrGetTimeRequest request)
        {

        }

        protected override void _PrepareDataForSending(SetOrGetTimeRequest request)
        {
            if (request.Action == SetOrGetTimeRequest.SetOrGetTimeAction.Set)
            {
                // The ticks are read as UTC, so the clock is set independently of the server's
                // time zone.
                _platformServicesProvider.SystemClock.SetSystemTime(new DateTime(request.SetTimeInUtcTicks, DateTimeKind.Utc));
                _workDone = true;
            }
            
            // The time is read after any set, so the reply shows the clock as just set.
            var status = DateTime.Now;
            var data = new SetOrGetTimeRequest.McTimeStatus();
            // If reading a field throws, the error is logged and the partly filled status is still
            // queued.
            try
            {
                data.UtcTicks = status.ToUniversalTime().Ticks;
                data.IsDaylightSavingTime = status.IsDaylightSavingTime();
                // The offset is for this moment, so in a +03:00 zone it is three hours and it
                // changes across a daylight saving switch.
                data.UtcOffset = TimeZone.CurrentTimeZone.GetUtcOffset(status);
            }
            catch (Exception e)
            {
                LoggerFactory.LogErrorWithMessage(e, "sisdifsi");
            }
            _queue.Enqueue(data);
            
            _workDone = true;
        }

        protected override Boolean _WorkDone
        {
            get { return _workDone; }
        }

        protected override void _Release()
        {
            _queue = null;
        }

        protected override Exception _ValidateRequestSafe(SetOrGetTimeRequest request)
        {
            Log.Info("SetOrGetTime", new String[] { });

            // A Get request is accepted at once. The rights checks below apply only to Set
            // requests.
            if (request.Action == SetOrGetTimeRequest.SetOrGetTimeAction.Get)
                return null;

            if (_authorizator.CanConfigure(request.AuthInfo) || _authorizator.AuthenticateSuperUser(request.AuthInfo)) 
                return null;
            CheckAntiFloodWhenIncorrectLoginOrPassword();
            return new ServerAccessDeniedException(GetType().Name);
        }
    }
}
