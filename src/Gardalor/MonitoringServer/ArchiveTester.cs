namespace Gardalor.MonitoringServer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Gardalor.Archiving;
    using Gardalor.ClientServer;
    using Gardalor.Config;
    using Gardalor.Monitoring;
    using Gardalor.NewArchive;

    /// <summary>
    /// Checks one channel's archive on its server: when the channel's archive writing was noticed a check period ago
    /// (ArchiveTestingTimeResolver), the server is asked (with the monitoring's login) for the channel's archive
    /// intervals around the time written; the archive is in order when one of them holds it. With no time due the
    /// archive keeps its last state.
    /// </summary>
    internal class ArchiveTester
    {
        private readonly ArchiveTestingTimeResolver _timeResolver;
        private readonly SecChannel _channel;
        private readonly AuthInfo _authInfo;
        private readonly string _serverUrl;

        public ArchiveTester(ArchiveTestingTimeResolver timeResolver, SecChannel channel, string login, string password, string serverUrl)
        {
            _timeResolver = timeResolver;
            _channel = channel;
            _authInfo = AuthInfo.CreateFromStrings(login, password);
            _serverUrl = serverUrl;
        }

        /// <summary>The archive's state: Ok or Error when a time was due, otherwise the previous state.</summary>
        public ChFuncStates Test(bool isDecoding, ChFuncStates previousState)
        {
            DateTime? timeForTesting;
            if (!_timeResolver.FindTimeForArchiveTestingTime(_channel.Id, out timeForTesting) || !timeForTesting.HasValue)
                return previousState;

            var time = timeForTesting.Value;
            var request = new ArchiveDateTimeIntervalsRequest(new ServerUrls(_serverUrl), new List<Guid> { _channel.Id },
                time.AddMinutes(-1), time.AddMinutes(1), ArchiveTypes.Archive, _authInfo);
            var intervals = ServerExecutor.TryExecute(request) as List<ArchiveDateTimeInterval>;
            if (intervals == null)
                return ChFuncStates.Error;
            return intervals.Any(interval => interval.ChannelId == _channel.Id
                && interval.StartArchiveDateTime <= time && time <= interval.EndArchiveDateTime)
                ? ChFuncStates.Ok
                : ChFuncStates.Error;
        }
    }
}
