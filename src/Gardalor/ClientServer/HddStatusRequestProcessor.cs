/*
 * Answers the raw "hddstatus" request with a summary of archive disk health. Process reads server
 * info through the single-server config reader and converts it with ToHddServerInfo into the
 * fields sent: state, size, write speed, archive depth in days, error flags and overload. It then
 * formats the result according to the request's parameters and headers and writes it as UTF-8 with
 * the content length set. The constructor rejects any null dependency.
 */
using System;
using System.Text;

namespace Gardalor.ClientServer
{
    [RawRequestProcessorRegInfo(RequestName = "hddstatus", NeedAuth = true, RequestProcessorType = typeof(HddStatusRequestProcessor))]
    class HddStatusRequestProcessor : RequestProcessorBase
    {
        private readonly Gardalor.ConfigProviding.ISingleServerConfigReader _serverConfigReader;
        private readonly ServerStatusService _serverStatusService;
        private readonly Gardalor.Config.IServerReserving _serverReserving;
        private readonly PlatformServicesProvider _platformServicesProvider;

        public HddStatusRequestProcessor(
           Gardalor.ConfigProviding.ISingleServerConfigReader serverConfigReader,
           ServerStatusService serverStatusService,
           Gardalor.Config.IServerReserving serverReserving,
           PlatformServicesProvider platformServicesProvider)
        {
            if (serverConfigReader == null)
                throw new ArgumentNullException("serverConfigReader");
            if (serverStatusService == null)
                throw new ArgumentNullException("serverStatusService");
            if (serverReserving == null)
                throw new ArgumentNullException("serverReserving");
            if (platformServicesProvider == null)
                throw new ArgumentNullException("platformServicesProvider");

            _serverConfigReader = serverConfigReader;
            _serverStatusService = serverStatusService;
            _serverReserving = serverReserving;
            _platformServicesProvider = platformServicesProvider;
        }

        public override void Process()
        {
            AccessLogger.LogRequest("HddStatus");
            // The cast throws InvalidCastException if the reader returns server info that is not a
            // ServerInfoEx.
            var hssi = ToHddServerInfo((ServerInfoEx)_serverConfigReader.GetServerInfo(_serverStatusService));


            var variant = ResponseFormatter.Create(GetParameters(), GetRequest().GetHeaders(), false);
            var response = variant.Format(hssi);
            var bytes = Encoding.UTF8.GetBytes(response);
            GetResponse().SetContentType(variant.ContentType);
            // The length is the UTF-8 byte count, not the character count. For example, "é" is one
            // character but counts as 2 bytes.
            GetResponse().SetContentLength64(bytes.Length);
            GetResponse().GetOutputStream().Write(bytes, 0, bytes.Length);
        }

        private static Gardalor.ClientServer.HddServerInfo ToHddServerInfo(Gardalor.ClientServer.ServerInfoEx c)
        {
            // The evaluator's nullable result decides BadSmartStatus.
            var state = ArchiveStatusEvaluator.GetErrorState(c);
            // Error state as is: an error gives true, no error gives false, and an unknown
            // state stays null.
            bool? bSmart = state.HasValue ? state : new Nullable<bool>();

            const int MinFramesErrorDepth = 0;
            // Unlike the other error flags, this one comes from the global ArchiveSettings, not
            // from the server info c. Any shrinked frame count above zero sets it.
            bool fshr = ArchiveSettings.ShrinkedFramesCount > MinFramesErrorDepth;

            ArchiveErrors ae = new ArchiveErrors
            {
                ErrorDb = c.IsErrorInDbSaving,
                ErrorFrameSaving = c.IsErrorInFramesSaving,
                ErrorAllDrives = c.IsErrorInAllDrivesCorrupted,
                ErrorFramesShrinked = fshr,
                BadSmartStatus = bSmart,
            };
            var archOverload = c.SubSystemStates.ArchiveOverload;

            var days = (DateTime.UtcNow - c.ServerLatestRecordTime).TotalDays;
            // DateTime.MinValue means no record exists, so the depth is reported as 0 instead of a
            // huge span. A latest record 36 hours ago gives 1.5.
            var archDepth = (c.ServerLatestRecordTime == DateTime.MinValue) ? 0 : days;

            // Converts bytes per second to mebibytes per second. For example, 5,242,880 B/s gives
            // 5.0.
            double writeSpeedMBps = (double)c.ArchiveWriteBytesPerSecond / 1024 / 1024;

            return new HddServerInfo
            {
                ServerState = c.ServerState.ToString(),
                ArchiveSizeMb = c.TotalArchiveSizeInMb,
                ArchiveWriteSpeedMBps = writeSpeedMBps,
                ArchiveDepthDays = archDepth,
                ArchiveErrors = ae,
                IsArchiveOverload = archOverload
            };
        }

    }
}
