/*
 * Wraps camera HTTP and RTSP endpoints for recorded-video playback, call-state tracking,
 * digital-input alarm polling and firmware version lookup. For playback, video packets go from the
 * RTSP session into a frame channel, get a rebuilt wall-clock timestamp, may be dropped at high
 * speed, and then pass through a speed throttle before subscribers see them. Sound frames skip the
 * throttle. Call tracking parses event text into start and end events, using an accept flag kept
 * in one static map per connection Id. Alarm polling first learns the input count, then builds the
 * check URL that every later poll reuses.
 */
using System;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm;
using Basic.Device.Alarm.DigitalInputs;
using Basic.Exceptions;
using Basic.Protocols.RtspRtp.Rtsp;
using static StreamHelpers;

namespace CameraStreaming
{
    /// <summary>
    /// Base for archive streams: the video channel feeds the abstract OnVideoFrame, a subclass
    /// hands kept frames to frameThrottle, and the throttle's callback raises VideoFrameReceived;
    /// sound goes straight from its channel to SoundFrameReceived.
    /// </summary>
    public abstract class FrameStreamBase
    {
        protected readonly ConnectionParameters connection;
        protected readonly FrameSpeedController frameThrottle;
        protected readonly FrameChannel videoReceiver;
        protected readonly SoundChannel soundReceiver;
        protected readonly bool skipNonKeyFrames;

        public Action<RawVideoFrame> VideoFrameReceived;

        public Action<RawSoundFrame> SoundFrameReceived;

        protected FrameStreamBase(ConnectionParameters connectionParameters, ArchiveSubStreamParameters streamParameters, DeviceEvents.FrameBufferPool bufferPool)
        {
            connection = connectionParameters;
            frameThrottle = new FrameSpeedController(streamParameters.Speed, OnThrottledFrame);
            // Only speeds above 2, for example 4, turn on skipping; at speed 2 or below every
            // frame is kept.
            skipNonKeyFrames = streamParameters.Speed > 2;

            videoReceiver = new FrameChannel(bufferPool);
            videoReceiver.FrameReceived += OnVideoFrame;

            soundReceiver = new SoundChannel(bufferPool);
            soundReceiver.FrameReceived += OnSoundFrame;
        }

        protected abstract void OnVideoFrame(RawVideoFrame frame);

        public abstract void Start(ArchivePlaybackRequest request, System.Threading.CancellationToken token);

        public abstract void Stop();

        private void OnThrottledFrame(RawFrame frame)
        {
            Action<RawVideoFrame> handler = VideoFrameReceived;
            // The cast holds because only RawVideoFrame instances are given to the throttle by
            // OnVideoFrame.
            handler?.Invoke((RawVideoFrame) frame);
        }

        private void OnSoundFrame(RawSoundFrame frame)
        {
            Action<RawSoundFrame> handler = SoundFrameReceived;
            handler?.Invoke(frame);
        }
    }

    internal class RtspArchiveStream : FrameStreamBase
    {
        /// <summary>
        /// currentTimestamp is the clock stamped on frames; frameDelta is the pending advance from
        /// the last packet timestamp change; lastTimestamp is the last packet timestamp seen.
        /// </summary>
        private DateTime currentTimestamp;
        private double frameDelta;
        private double lastTimestamp;
        private RtspSessionBase session;
        private readonly RtspClient rtspClient;

        public RtspArchiveStream(ConnectionParameters connectionParameters, ArchiveSubStreamParameters streamParameters, DeviceEvents.FrameBufferPool bufferPool) : 
            base(connectionParameters, streamParameters, bufferPool)
        {
            rtspClient = new RtspClient(connectionParameters);
        }

        /// <summary>
        /// Sets up session, which both data handlers dereference, so packets can only be handled
        /// after this runs.
        /// </summary>
        public override void Start(ArchivePlaybackRequest request, System.Threading.CancellationToken token)
        {
            rtspClient.SetPath($"/axis-media/media.amp?recordingid={request.RecordingId}&pull=1");
            rtspClient.SetPort(NetworkAddressHelper.GetPort(connection.Address, 80));
            rtspClient.SetHost(NetworkAddressHelper.GetHost(connection.Address));
            // TCP is chosen when sound is on, UDP otherwise.
            rtspClient.SetStreamType(connection.IsSoundOn ? NetworkStreamType.TCP : NetworkStreamType.UDP);
            DateTime requestedStart = request.RequestedStart ?? DateTime.UtcNow;
            rtspClient.SetVideoFormat(request.IsH264 ? VideoStreamFormats.H264 : VideoStreamFormats.MJPEG);
            session = new RtspPlaybackSession(rtspClient, request.StartTime, requestedStart);
            // On failure the session stays assigned, so Stop can still be called on it.
            if (!session.Connect())
            {
                throw new ConnectionException(
                    $"Could not connect to RTSP to {rtspClient.GetUrl()}");
            }

            DateTime playbackStart = ((RtspPlaybackSession) session).GetPlaybackStart();
            // When the session returns the default DateTime, frame times start from
            // request.StartTime instead.
            currentTimestamp = !(playbackStart == default) ? playbackStart : request.StartTime;
            // Clears any half-built frame left from an earlier run before new packets arrive.
            videoReceiver.Reset();
            session.Play(HandleVideoData, HandleSoundData, null, null, token);
        }

        public override void Stop()
        {
            // The null check and reset make repeated Stop calls harmless.
            if (session != null)
            {
                session.Stop();
                session = null;
            }
        }

        protected void HandleVideoData(Basic.Data.ByteDataChunk data, bool isMarker, double timestamp)
        {
            // A null chunk is taken as a signal to drop the partly assembled frame.
            if (data == null)
            {
                videoReceiver.Reset();
                return;
            }

            // Packets that share a timestamp give one delta: timestamps 1000, 1000, 1040 give
            // frameDelta 40 once.
            if (timestamp != lastTimestamp)
            {
                frameDelta = timestamp - lastTimestamp;
                lastTimestamp = timestamp;
            }
            videoReceiver.PushData(data, isMarker, session.GetSessionInfo().GetVideoCodec());
        }

        protected void HandleSoundData(Basic.Data.ByteDataChunk data, bool isMarker, double timestamp)
        {
            if (data == null)
            {
                return;
            }

            soundReceiver.PushData(data, session.GetSessionInfo().SoundCodec);
        }

        protected override void OnVideoFrame(RawVideoFrame frame)
        {
            // The delta is used once and then zeroed, so a frame finished with no new delta keeps
            // the previous time; with current 12:00:00.000 and delta 40 the frame gets
            // 12:00:00.040.
            if (frameDelta > 0.0)
            {
                currentTimestamp = currentTimestamp.AddMilliseconds(frameDelta);
                frameDelta = 0.0;
            }

            // Stamping comes before the skip check, so dropped delta frames still move the clock
            // forward.
            frame.TimeStamp = currentTimestamp;
            if (skipNonKeyFrames && frame is RawH264Frame && !(frame is RawH264IFrame))
            {
                return;
            }

            frameThrottle.AddFrame(frame);
        }
    }

    public class CallStateMonitor : IDisposable
    {
        private readonly ConnectionParameters connection;
        private readonly CgiWebClient httpSession;

        public event EventHandler CallStarted;

        /// <summary>
        /// Static and keyed by connection Id, so monitors sharing an Id share one flag, and
        /// disposing any of them removes it for all.
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, bool> AcceptedStates =
            new ConcurrentDictionary<Guid, bool>();

        private bool IsAccepted()
        {
            // A missing key leaves result false, so the call counts as not accepted.
            if (!AcceptedStates.TryGetValue(connection.Id, out bool result))
            {
                Logger.Warn(
                    "Not found key in the GUIDToAcceptedBymacroscopmap dictionary");
            }

            return result;
        }

        /// <summary>
        /// Captures the CallState value from a changed-property notification; Singleline lets the
        /// gap between UtcTime and Name span lines.
        /// </summary>
        private readonly Regex callStateRegex = new Regex(
            "UtcTime=\"\\S*\"\\s*PropertyOperation=\"Changed\"(.*?)" +
            "Name=\"CallState\"\\s*Value=\"(?<callState>(\\w*))\"",
            RegexOptions.CultureInvariant | RegexOptions.IgnoreCase |
            RegexOptions.Singleline);

        public event EventHandler CallEnded;

        public CallStateMonitor(ConnectionParameters connectionParameters)
        {
            connection = connectionParameters;
            httpSession = new CgiWebClient();
            // The flag starts false for this connection, replacing any value left from before.
            SetAccepted(false);
        }

        public void TriggerOutput()
        {
            System.Net.WebRequest request = WebRequestFactory.CreateGetRequest(
                new RequestSettings(connection, @"/axis-cgi/io/port.cgi?action=6:/5000%5C"));
            httpSession.DownloadString(request);
            SetAccepted(false);
        }

        public void ProcessEvent(string eventText)
        {
            // When the regex does not match, the captured value fits no branch and no event is
            // raised.
            string callState = callStateRegex.Match(eventText).Groups["callState"].Value;
            if (IntParser.EqualsIgnoreCase(callState, "Calling"))
            {
                OnCalling();
            }
            else if (IntParser.EqualsIgnoreCase(callState, "Idle") ||
                     (IntParser.EqualsIgnoreCase(callState, "Active") && !IsAccepted()))
            {
                OnCallFinished();
            }
        }

        private void OnCalling()
        {
            RaiseCallStarted();
        }

        private void OnCallFinished()
        {
            RaiseCallEnded();
        }

        private void RaiseCallStarted()
        {
            EventHandler handler = CallStarted;
            handler?.Invoke(this, new EventArgs());
        }

        private void RaiseCallEnded()
        {
            EventHandler handler = CallEnded;
            handler?.Invoke(this, new EventArgs());
        }

        private void SetAccepted(bool accepted)
        {
            // Overwrites any earlier value, so the last Accept, Reject or reset wins.
            AcceptedStates.AddOrUpdate(connection.Id, accepted, (key, oldValue) => accepted);
        }

        private void RemoveAccepted()
        {
            AcceptedStates.TryRemove(connection.Id, out bool _);
        }

        public void Accept()
        {
            SetAccepted(true);
        }

        public void Reject()
        {
            SetAccepted(false);
        }

        public void Dispose()
        {
            RemoveAccepted();
        }
    }

    /// <summary>
    /// OpenStream asks the device for its input count and builds checkUrl; each later RecieveData
    /// poll sends that URL.
    /// </summary>
    public class DigitalInputAlarm : AlarmSubStreamBase<string, IAlarmArea>
    {
        private readonly Regex inputCountRegex;
        private int inputCount;
        private string checkUrl;

        public DigitalInputAlarm(ConnectionParameters connectionParameters, SubStreamParameters streamParameters) : base(connectionParameters, streamParameters)
        {
            inputCountRegex = new Regex("(?<=NbrOfInputs=)(\\d+)");
            // Stays 1 until OpenStream reads the real count.
            inputCount = 1;
            IOHelper = new IoStateNotifier(LovlI4TGHUC);
        }

        public virtual string GetOperatorPath()
        {
            return "/axis-cgi/operator";
        }

        public virtual string GetIoPortPath()
        {
            return "/axis-cgi/io/port.cgi";
        }

        protected virtual int GetFirstInputIndex()
        {
            return 1;
        }

        protected override bool OpenStream(System.Threading.CancellationToken token)
        {
            System.Net.WebRequest request = WebRequestFactory.CreateGetRequest(
                new RequestSettings(G7RlIDkevo7(),
                    $"{GetOperatorPath()}/param.cgi?action=list&group=Input.NbrOfInputs"));
            string response = CgiCommandExecutor.Execute(request);
            if (string.IsNullOrEmpty(response))
            {
                throw new DigitalInputsException("Error when receiving an alarm inputs");
            }

            Match match = inputCountRegex.Match(response);
            if (!match.Success)
            {
                // A response with no digits after NbrOfInputs= stops the stream from opening.
                throw new ParsingException(
                    $"Error parsing strings: {response} To determine the number of anxiety inputs");
            }

            inputCount = int.Parse(match.Value);
            // With a start index other than 1, the loop runs from that index to count minus one: a
            // count of 4 with start 0 checks 0,1,2,3.
            if (GetFirstInputIndex() != 1)
            {
                inputCount--;
            }

            var builder = new System.Text.StringBuilder($"{GetIoPortPath()}?check=");
            bool needsSeparator = false;
            // For a count of 4 and start 1 this builds /axis-cgi/io/port.cgi?check=1,2,3,4 with
            // commas only between numbers.
            for (int input = GetFirstInputIndex(); input <= inputCount; input++)
            {
                if (needsSeparator)
                {
                    builder.Append(',');
                }

                builder.Append(input);
                needsSeparator = true;
            }

            checkUrl = builder.ToString();
            // checkUrl must be set before the base opens the stream, since polling reads it.
            return base.OpenStream(token);
        }

        protected override AlarmType GetAlarmDataType(string data)
        {
            return AlarmType.DigitalInputs;
        }

        /// <summary>
        /// Depends on OpenStream having set checkUrl; it returns the raw response text without
        /// parsing it.
        /// </summary>
        protected override string RecieveData(
            System.Threading.CancellationToken token)
        {
            System.Net.WebRequest request = WebRequestFactory.CreateGetRequest(
                new RequestSettings(G7RlIDkevo7(), checkUrl));
            return CgiCommandExecutor.Execute(request);
        }
    }

    public class FirmwareVersionQuery : FirmwareQueryBase
    {
        public FirmwareVersionQuery(ConnectionParameters connectionParameters) : base(connectionParameters)
        {
        }

        public override IAsyncResult BeginGetFirmwareVersion(AsyncCallback callback, object state)
        {
            System.Net.HttpWebRequest request = HttpHelper.CreateRequest(
                $"http://{connectionParameters.Address}/axis-cgi/admin/param.cgi?action=list&group=Properties.Firmware.Version",
                15000, connectionParameters.IsIpv6Enabled);
            // Credentials are sent on the first request only when the base class supplied them.
            if (credentials != null)
            {
                request.PreAuthenticate = true;
                request.Credentials = credentials;
            }

            return AsyncHttpHelper.BeginExecute(
                request, null, callback, state);
        }

        public override DeviceCapabilities
            EndGetCapabilities(IAsyncResult result)
        {
            // Takes all text after the first '=' up to the line end, so a response of
            // Properties.Firmware.Version=5.50 yields 5.50.
            return new DeviceCapabilities(Regex
                .Match(AsyncHttpHelper.EndExecute(result),
                    "=(?<value>.+)").Groups["value"]
                .Value);
        }
    }
}
