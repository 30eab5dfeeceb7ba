/*
 * Serves a client's media-stream start requests over a WebSocket connection: each request is
 * checked against the user's group permissions, turned into a string-valued archive query and
 * registered with the query service. A background loop started by Initialize pulls frames from
 * that service, wraps each one as an end-of-archive, sound or video response and sends it, pausing
 * while the stream controller signals throttling. The Throttled and Drained events flip two shared
 * flags that this loop reads. When the server's common config changes, the servers config is
 * reread, compared with the cached copy, and streams the user may no longer see are removed and
 * reported to the client. Initialize must run before any command is processed, because the
 * permission check reads the cached servers config it loads.
 */
using Gardalor.ArchiveChannel.Models;
using Gardalor.ClientServer.RawProcessors;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Network.Connection.Api;
using Gardalor.Network.WebSockets.Dto;
using Gardalor.Util.TaskUtility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Gardalor.Network.WebSockets.CommandProcessors
{
    [CommandType(CommandType.StartMediaStream)]
    class StartMediaStreamCommandProcessor : BaseCommandProcessor<StartMediaStreamCommand>
    {
        /// <summary>
        /// Log target for permission-check failures; the logger is obtained by category name rather
        /// than injected.
        /// </summary>
        private readonly IMcLogger _logger;
        private readonly IArchiveQueryService _mediaStreamProvider;
        private readonly ICommonConfigController _commonConfigController;
        /// <summary>
        /// Cancelled only by ReleaseAsync; it stops the frame-sending loop started in Initialize.
        /// </summary>
        private readonly CancellationTokenSource _processingFramesCts;
        private readonly IServersConfigReader _serversConfigReader;
        private readonly IMediaStreamController _connectionOverloadingController;
        /// <summary>
        /// Cached servers config used for permission checks and as the "old" side when diffing
        /// after a config change; it is replaced only after removed streams have been reported.
        /// </summary>
        private ServersConfig _currentServersConfig;

        /// <summary>
        /// Set by Throttled and cleared by Drained; while true, the sending loop sends no frames.
        /// </summary>
        private bool _isWaitingForClientToReceiveSentFrames;
        /// <summary>
        /// Ensures only one received-messages report is requested per throttle period; each
        /// Throttled event resets it.
        /// </summary>
        private bool _isRequestedReceivedMessagesReport;

        public StartMediaStreamCommandProcessor(ConnectionController connectionController, CommandResponseFactory commandResponseFactory,
            IArchiveQueryService mediaStreamProvider, ICommonConfigController commonConfigController, IServersConfigReader serversConfigReader,
            IMediaStreamController connectionOverloadingController) : base(connectionController, commandResponseFactory)
        {
            _logger = LoggerFactory.GetLogger("CommandProcessors");
            _processingFramesCts = new CancellationTokenSource();
            _mediaStreamProvider = mediaStreamProvider;
            _commonConfigController = commonConfigController;
            // Reacts to permission changes on the server by dropping streams the user is no longer
            // allowed to watch.
            _commonConfigController.ConfigOnServerChanged += RemoveForbiddenCamerasStreams;
            _serversConfigReader = serversConfigReader;

            _connectionOverloadingController = connectionOverloadingController;
            _connectionOverloadingController.Throttled +=
                OnStartedWaitingForClientToReceiveSentMessages;
            _connectionOverloadingController.Drained +=
                OnStoppedWaitingForClientToReceiveSentFrames;
        }

        private void OnStartedWaitingForClientToReceiveSentMessages()
        {
            // Resetting the report flag here makes the sending loop request a new report for this
            // throttle period, even if one was sent during an earlier one.
            _isWaitingForClientToReceiveSentFrames = true;
            _isRequestedReceivedMessagesReport = false;
        }

        private void OnStoppedWaitingForClientToReceiveSentFrames()
        {
            _isWaitingForClientToReceiveSentFrames = false;
        }

        public override void Initialize()
        {
            // Loads the config synchronously before the sending loop starts, so the first
            // permission check has something to read.
            _currentServersConfig = _serversConfigReader.GetConfig();
            TaskLauncher.LaunchTask(() => SendingFramesWorkFunc(_processingFramesCts.Token), "Error during sending frames in frames processor.");
        }

        public override Task ReleaseAsync()
        {
            _commonConfigController.ConfigOnServerChanged -= RemoveForbiddenCamerasStreams;
            // Stops the sending loop; a loop waiting in its 100 ms delay ends through the
            // cancellation exception rather than through the while check.
            _processingFramesCts.Cancel();
            _mediaStreamProvider.Dispose();

            return Task.CompletedTask;
        }

        protected override async Task ProcessCommandAsync(StartMediaStreamCommand startCommand)
        {
            // Any exception from the permission check is logged and rethrown, so processing of
            // this command stops without a response being sent here.
            var isForbidden = IsCameraForbiddenForUser(startCommand);

            if (isForbidden)
            {
                await SendForbiddenErrorAsync(startCommand.RequestId);
                return;
            }

            // With no channels open yet, the controller's stream accounting is reset before the
            // new query is added, so counts left from earlier streams do not carry over.
            if (_mediaStreamProvider.ChannelCount == 0)
            {
                _connectionOverloadingController.ResetStreams();
            }

            var queryParams = ConvertToQueryParams(startCommand.RequestId, startCommand.StartMediaStreamParams);

            // A false result is reported to the client as an already-existing stream, not as a
            // general failure.
            var addResult = _mediaStreamProvider.TryQueryData(queryParams, ConnectionController.GetAuthInfo(), _connectionOverloadingController);

            if (!addResult)
            {
                var duplicateRequestError = CommandResponseFactory.CreateErrorMessage("requesting stream already exists", startCommand);
                await ConnectionController.SendResponseAsync(duplicateRequestError);
            }
        }

        private async Task SendingFramesWorkFunc(CancellationToken token)
        {
            // Each pass either waits on throttling, sends one frame or retries right away when no
            // frame is available.
            while (!token.IsCancellationRequested)
            {
                if (_isWaitingForClientToReceiveSentFrames)
                {
                    if (_isRequestedReceivedMessagesReport)
                    {
                        // A report has already been requested, so the loop polls every 100 ms
                        // until Drained clears the waiting flag.
                        await Task.Delay(100, token);
                    }
                    else
                    {
                        // The request is fired without awaiting it, so the loop does not block on
                        // the send; the flag is set straight after to stop further requests.
                        TaskLauncher.LaunchTask(RequestReceivedMessagesReportAsync, "Exception during task execution");
                        _isRequestedReceivedMessagesReport = true;
                    }

                    continue;
                }

                var result = await _mediaStreamProvider.LoadStatisticsAsync(token);

                if (result is null)
                {
                    // A null result loops straight back to another load without any delay.
                    continue;
                }

                // Checked again after the await so that no frame is sent once ReleaseAsync has
                // cancelled while a load was in progress.
                if (token.IsCancellationRequested)
                {
                    break;
                }

                CommandResponse resultClientServerCommand;

                // A null IsSynchronized counts as false, so only an explicit true ends the
                // archive; this check comes first, so such a result is never sent as a frame.
                var isEndOfArchive = result.IsSynchronized ?? false;
                var isSoundFrame = result.IsAudio();

                if (isEndOfArchive)
                {
                    resultClientServerCommand = ConstructEndOfArchiveResponse(result);
                }
                else if (isSoundFrame)
                {
                    resultClientServerCommand = ConstructSoundFrameResponse(result);
                }
                else
                {
                    // Only video frames are reported to the controller; sound frames and
                    // end-of-archive messages do not count towards its load.
                    resultClientServerCommand = ConstructVideoFrameResponse(result);
                    var totalCommandBytesLength = resultClientServerCommand.PayloadLength;
                    const int BytesInOneKilobyte = 1024;
                    // Integer division drops the remainder: a 3000-byte payload reports 2 KB, and
                    // any payload under 1024 bytes reports 0.
                    var totalCommandKilobytesLength = totalCommandBytesLength / BytesInOneKilobyte;
                    _connectionOverloadingController.StartStream(totalCommandKilobytesLength);
                }

                await ConnectionController.SendResponseAsync(resultClientServerCommand);
            }
        }

        private CommandResponse ConstructEndOfArchiveResponse(Gardalor.ClientServer.RawProcessors.MediaFrame result)
        {
            // Carries no payload; only the source id and the ArchiveEnded code tell the client
            // that the stream is finished.
            return new CommandResponse(result.SourceId, CommandType.StartMediaStream, MessageCode.ArchiveEnded);
        }

        private CommandResponse ConstructSoundFrameResponse(Gardalor.ClientServer.RawProcessors.MediaFrame result)
        {
            var payloadBytes = ConstructPayloadBytes(result);

            return new CommandResponse(result.SourceId, CommandType.StartMediaStream, MessageCode.SoundChannelFrame, payloadBytes);
        }

        private static CommandResponse ConstructVideoFrameResponse(Gardalor.ClientServer.RawProcessors.MediaFrame result)
        {
            var payloadBytes = ConstructPayloadBytes(result);

            return new CommandResponse(result.SourceId, CommandType.StartMediaStream, MessageCode.VideoChannelFrame, payloadBytes);
        }

        /// <summary>
        /// Builds the frame payload as: encoding byte, 2-byte codec-data length, codec data, 8-byte
        /// Unix-millisecond timestamp, frame bytes. For example, 10 bytes of codec data and a
        /// 5000-byte frame give 1 + 2 + 10 + 8 + 5000 = 5021 bytes.
        /// </summary>
        private static byte[] ConstructPayloadBytes(Gardalor.ClientServer.RawProcessors.MediaFrame result)
        {
            var commandEncodingFormat = FrameEncodingExtensions.GetFrameEncoding(result);
            // A frame without codec init data writes a zero length and no info bytes.
            var additionalChannelInfoBytes = result.CodecInitData ?? Array.Empty<byte>();
            var videoFrameLength = result.Payload.Length;

            var totalLength =
                sizeof(byte) + // encoding format 
                sizeof(ushort) + // additional channel info length
                additionalChannelInfoBytes.Length + // additional channel info
                sizeof(long) + // timestamp
                videoFrameLength; // camera video frame
            var payloadBytes = new byte[totalLength];
            var offset = 0;

            // The encoding is widened to a ushort, but only the first of its two bytes is copied;
            // BitConverter uses host byte order, so on little-endian hosts this is the low byte.
            Buffer.BlockCopy(BitConverter.GetBytes((ushort)commandEncodingFormat), 0, payloadBytes, offset, sizeof(byte));
            offset += sizeof(byte);

            // The cast to ushort bounds the length field at 65535; the codec data itself is copied
            // at full length further down.
            var additionalChannelInfoLengthBytes = BitConverter.GetBytes((ushort)additionalChannelInfoBytes.Length);
            Buffer.BlockCopy(additionalChannelInfoLengthBytes, 0, payloadBytes, offset, additionalChannelInfoLengthBytes.Length);
            offset += additionalChannelInfoLengthBytes.Length;

            Buffer.BlockCopy(additionalChannelInfoBytes, 0, payloadBytes, offset, additionalChannelInfoBytes.Length);
            offset += additionalChannelInfoBytes.Length;

            // The timestamp is taken with a zero UTC offset and stored as milliseconds since the
            // Unix epoch in host byte order.
            Buffer.BlockCopy(BitConverter.GetBytes(new DateTimeOffset(result.Timestamp, TimeSpan.Zero).ToUnixTimeMilliseconds()), 0, payloadBytes, offset,
                sizeof(long));
            offset += sizeof(long);

            // Copies exactly Payload.Length bytes from the start of Data, so any extra capacity in
            // the data buffer is not sent.
            Buffer.BlockCopy(result.Payload.Data, 0, payloadBytes, offset, result.Payload.Length);
            return payloadBytes;
        }

        private bool IsCameraForbiddenForUser(StartMediaStreamCommand startCommand)
        {
            try
            {
                var startMediaStreamParams = startCommand.StartMediaStreamParams;
                // A request without archive parameters is treated as live, and the live rule is
                // checked instead of the archive rule.
                var isRealTimeChannel = startMediaStreamParams.ArchiveParams == null;
                var cameraId = startMediaStreamParams.CameraId;
                var authorizedUser = _commonConfigController.GetCommonConfig()
                    .GetAuthorizedUser(ConnectionController.GetAuthInfo());

                // Permissions come from the cached config; a camera id missing from it makes the
                // lookup fail, and that failure is logged and rethrown below.
                var channelBindings = _currentServersConfig.ChannelBindings[cameraId];

                return isRealTimeChannel
                    ? channelBindings.IsRealTimeForbidden(authorizedUser.Group)
                    : channelBindings.IsArchiveForbidden(authorizedUser.Group);
            }
            catch (Exception exception)
            {
                _logger.LogException(exception, "Error occurred while determinate access to camera");
                throw;
            }
        }

        private void RemoveForbiddenCamerasStreams()
        {
            // The event handler returns at once; the reread and the diff run on a launched task,
            // with exceptions reported under the given message.
            TaskLauncher.LaunchTask(RemoveForbiddenCamerasStreamsAsync, "Exception during task execution");
        }

        private async Task RemoveForbiddenCamerasStreamsAsync()
        {
            // The config read runs as a long-running task so it does not block the thread that
            // raised the config event.
            var newServersConfig = await TaskLauncher.RunLongRunningTaskAsync(GetCurrentServersConfig);
            var authorizedUser = _commonConfigController.GetCommonConfig()
                .GetAuthorizedUser(ConnectionController.GetAuthInfo());

            // With no authorized user, nothing is removed and the cached config is kept, so the
            // next change is diffed against this older copy.
            if (authorizedUser is not null)
            {
                var streamsToRemove = GetMediaStreamsIdsToRemove(_currentServersConfig, newServersConfig, authorizedUser);
                await RemoveMediaStreamsAsync(streamsToRemove);
                _currentServersConfig = newServersConfig;
            }
        }

        /// <summary>
        /// Collects every stream of cameras that disappeared from the config, plus, for remaining
        /// cameras, streams whose live or archive access the user's group has lost. A stream can be
        /// added twice if both rules match its camera.
        /// </summary>
        private IEnumerable<ChannelIdentity> GetMediaStreamsIdsToRemove(ServersConfig oldSingleUserConfig, ServersConfig newSingleUserConfig,
            User authorizedUser)
        {
            var streamsToRemove = new List<ChannelIdentity>();
            // Evaluated lazily, against the new config's bindings, when GetForbiddenChannelStreams
            // enumerates it.
            var removedCamerasIds = oldSingleUserConfig.ChannelBindings
                .Select(bindings => bindings.Key)
                .Where(c => !newSingleUserConfig.ChannelBindings.ContainsKey(c));

            var forbiddenChannels = GetForbiddenChannelStreams(removedCamerasIds);
            streamsToRemove.AddRange(forbiddenChannels);

            foreach (var cameraBindings in newSingleUserConfig.ChannelBindings)
            {
                var cameraId = cameraBindings.Key;
                var bindings = cameraBindings.Value;

                if (bindings.IsRealTimeForbidden(authorizedUser.Group))
                {
                    var forbiddenRtStreams = GetForbiddenCameraRtStreams(cameraId);
                    streamsToRemove.AddRange(forbiddenRtStreams);
                }

                if (bindings.IsArchiveForbidden(authorizedUser.Group))
                {
                    var forbiddenArchiveStreams = GetForbiddenCameraArchiveStreams(cameraId);
                    streamsToRemove.AddRange(forbiddenArchiveStreams);
                }
            }

            return streamsToRemove;
        }

        private IEnumerable<ChannelIdentity> GetForbiddenChannelStreams(IEnumerable<Guid> camerasIds)
        {
            var streamsToRemove = new List<ChannelIdentity>();
            foreach (var cameraId in camerasIds)
            {
                var cameraStreams = _mediaStreamProvider.GetServerArchiveRecords(cameraId);
                streamsToRemove.AddRange(cameraStreams);
            }

            return streamsToRemove;
        }

        /// <summary>
        /// For live-forbidden cameras, selects the records whose IsEnabled is false.
        /// </summary>
        private IEnumerable<ChannelIdentity> GetForbiddenCameraRtStreams(Guid cameraId)
        {
            return _mediaStreamProvider.GetServerArchiveRecords(cameraId).Where(streamInfo => !streamInfo.IsEnabled);
        }

        /// <summary>
        /// For archive-forbidden cameras, selects the records whose IsEnabled is true, the
        /// complement of the live filter above.
        /// </summary>
        private IEnumerable<ChannelIdentity> GetForbiddenCameraArchiveStreams(Guid cameraId)
        {
            return _mediaStreamProvider.GetServerArchiveRecords(cameraId).Where(streamInfo => streamInfo.IsEnabled);
        }

        /// <summary>
        /// Each session id gets one error message: forbidden if the query service reports it among
        /// the ids it returned, otherwise stream-not-found; a duplicated id is reported twice.
        /// </summary>
        private async Task RemoveMediaStreamsAsync(IEnumerable<ChannelIdentity> streamsToRemove)
        {
            // Materialized once because the list is passed to the service and then walked again
            // below.
            var streamRequestIds = streamsToRemove.Select(stream => stream.SessionId).ToList();
            var removedIds = _mediaStreamProvider.FilterCameraIds(streamRequestIds);
            foreach (var requestId in streamRequestIds)
            {
                var isRemoved = removedIds.Contains(requestId);

                if (isRemoved)
                {
                    await SendForbiddenErrorAsync(requestId);
                }
                else
                {
                    await SendStreamNotFoundErrorAsync(requestId);
                }
            }
        }

        private async Task SendForbiddenErrorAsync(Guid requestId)
        {
            var errorCommand = CommandResponseFactory.CreateAccessForbiddenMessage(requestId);
            await ConnectionController.SendResponseAsync(errorCommand);
        }

        private async Task SendStreamNotFoundErrorAsync(Guid requestId)
        {
            var errorCommand = CommandResponseFactory.CreateStreamNotFoundMessage(requestId, CommandType.StartMediaStream);
            await ConnectionController.SendResponseAsync(errorCommand);
        }

        private DataQueryChannelParams ConvertToQueryParams(Guid requestId, StartMediaStreamParams channelParams)
        {
            // Only the Raw stream format asks for raw H.264; bool.ToString gives "True", so it is
            // lowercased to "true"/"false".
            var realH264Codec = channelParams.VideoStreamParams.StreamFormat == StreamFormat.Raw;
            var soundStreamStatus = "off";

            // Sound is "on" only when sound parameters exist and enable sound; missing parameters
            // mean "off".
            if (channelParams.SoundStreamParams != null && channelParams.SoundStreamParams.IsSoundOn)
            {
                soundStreamStatus = "on";
            }

            // Every query field is a string; archive-only fields stay null for live requests
            // through the null-conditional operator.
            var result = new DataQueryChannelParams
            {
                QueryId = requestId,
                ChannelId = channelParams.CameraId,
                fps = channelParams.DisplayParams.Fps.ToString(),
                resolutionx = channelParams.DisplayParams.Width.ToString(),
                resolutiony = channelParams.DisplayParams.Height.ToString(),
                streamtype = channelParams.VideoStreamParams.StreamType,
                rawh264 = realH264Codec.ToString().ToLower(),
                IsArchive = channelParams.ArchiveParams != null,
                isforward = channelParams.ArchiveParams?.IsForward.ToString(),
                starttime = channelParams.ArchiveParams?.StartTimeUtc.ToString("dd.MM.yyyy H:mm:ss", CultureInfo.InvariantCulture),
                speed = channelParams.ArchiveParams?.Speed.ToString(CultureInfo.InvariantCulture),
                sound = soundStreamStatus,
                soundformat = channelParams.SoundStreamParams?.SoundFormat.ToString(),
                fullscreen = channelParams.DisplayParams.IsFullScreen ? "on" : "off",
                isinfochannel = "false",
                oneframeonly = "false"
            };

            return result;
        }

        private async Task RequestReceivedMessagesReportAsync()
        {
            // A fresh Guid is used as the request id because this message answers no client
            // command.
            await ConnectionController.SendResponseAsync(new CommandResponse(Guid.NewGuid(), CommandType.DebugResources, MessageCode.ReceivedMessagesReport));
        }

        private ServersConfig GetCurrentServersConfig()
        {
            return _serversConfigReader.GetConfig();
        }
    }
}
