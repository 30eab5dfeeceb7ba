/*
 * Plays back recordings from the camera's SD-card archive. ArchiveStreamProvider finds a recording
 * through list.cgi, turns it into an ArchiveRequest and hands it to RtspArchiveProvider, which
 * opens an RtspPlaySession with a clock range, stamps each frame from the server clock plus the
 * gaps between chunk times, and passes the frames on. Playback moves from recording to recording
 * until there is none left, the next lookup returns the same recording, or the current one has no
 * end time; then EndOfArchiveException is thrown. OpenStream must run before PlaybackLoop, and
 * ClearSources stops the current RTSP session. FramePlaybackProvider is a separate HTTP path with
 * made-up 30 fps timestamps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Gardalor;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Exceptions;
using Basic.Protocols.Http;
using Basic.Protocols.RtspRtp.Rtsp;
using Newtonsoft.Json;

[Obsolete("Пока не используется, т.к. камеры не шлют временные метки кадров")]
class FramePlaybackProvider : ArchiveStreamBase3 {
    /// <summary>
    /// A fixed 30 fps step, so each frame is about 33.33 ms after the one before.
    /// </summary>
    private const double FrameIntervalMs = 1000.0/30;

    /// <summary>
    /// The time the next frame gets; it starts at the request's start time and only ever moves
    /// forward.
    /// </summary>
    private DateTime nextTimestamp;
    private DateTime? endTime;

    public FramePlaybackProvider(ConnectionParameters conParams, ArchiveSubStreamParameters subParams, IBytesMemoryManager bytesMemoryManager)
        : base(conParams, subParams, bytesMemoryManager) {
        
    }

    /// <summary>
    /// Overwrites whatever timestamp the frame carried, then advances the counter, so frames are
    /// evenly spaced from the start time however fast they arrive.
    /// </summary>
    protected override void ProcessVideoFrame(RawVideoFrame frame) {
        frame.TimeStamp = nextTimestamp;
        nextTimestamp = nextTimestamp.AddMilliseconds(FrameIntervalMs);

        speedController._kvCIUj9Ry7cEEL18ixkLMnWkRYB(frame);
    }

    /// <summary>
    /// Streams the recording over HTTP through play.cgi, with start and stop times in round-trip
    /// ("O") format.
    /// </summary>
    public override void StartPlayback(ArchiveRequest request, CancellationToken token) {
        var rtspUrlString = NetworkAddressHelper._xuJFtnTyBtdevfAEZKP7u6UFcME(ConParams.Address);
        var rtspPort = NetworkAddressHelper._FIcEleyjvCvuGrTiF01jbV4bYCD(ConParams.Address, 80);

        var http = new AlarmSession(rtspUrlString, rtspPort,
            $"/axis-cgi/record/play.cgi?recordingid={request.CameraUrl}" +
            $"&mediatype=video&rate=max" +
            $"&starttime={request.StartTime:O}" +
            $"&stoptime={request.EndTime:O}",
            new NetworkCredential(ConParams.Login, ConParams.Password),
            ConnectionHelper.IsSecureConnectionEnabled(ConParams), null, ConParams.IsIpv6Enabled);

        http._0UDSk3jFb09zbhmw6WRGBmcj7cK();

        // The timestamp counter is reset here, so every new playback starts counting again from
        // its own start time.
        nextTimestamp = request.StartTime;
        endTime = request.EndTime;

        var mjpegProvider = new ChunkReader2();
        var codec = new ArecontTransport(http._9VX9s9EdUyNnv4wnTFmQBFD3NMi(), 
            http._mC8AjPW9Q9N7JftQovvXC26S6EP(), new ArecontRequestHeaders());

        mjpegProvider.InitializeParameters(codec);

        var sync = new PlainVideoCodec();

        // The loop ends only on cancellation, and every chunk is passed on with the key-frame flag
        // set to true.
        while (!token.IsCancellationRequested) {
            var chunk = mjpegProvider._BucX2SqW3nzGDLElGtlfTNgEyuq(token);

            videoFrameSource._BRlI5dtpZS0Ezdab7msWVDdxtQb(chunk, true, sync);
        }
    }

    public override void StopPlayback() {
    }
}

/// <summary>
/// Plays one archive recording over RTSP. Frame timestamps start at the server's clock time and
/// advance by the difference between successive chunk times.
/// </summary>
class RtspArchiveProvider : ArchiveStreamBase3 {
    private DateTime currentTimestamp;

    /// <summary>
    /// The gap between the last two video chunk times. It is added as milliseconds in
    /// ProcessVideoFrame, so chunk times are taken in that unit.
    /// </summary>
    private double frameInterval;
    /// <summary>
    /// Starts at 0, so the first chunk's interval equals its own time value.
    /// </summary>
    private double lastChunkTime;

    private RtspRequest rtspRequest;

    private readonly ArchiveStreamSettings streamSettings;

    public RtspArchiveProvider(ConnectionParameters conParams, ArchiveSubStreamParameters subParams, IBytesMemoryManager bytesMemoryManager)
        : base(conParams, subParams, bytesMemoryManager) {
        streamSettings = new ArchiveStreamSettings(conParams);
    }

    /// <summary>
    /// Blocks until the RTSP session's receive call returns; chunks arrive through OnVideoChunk and
    /// OnAudioChunk.
    /// </summary>
    public override void StartPlayback(ArchiveRequest request, CancellationToken token) {
        streamSettings._yipTLDFABs2ubDeLEl4wEBycwr0($"/axis-media/media.amp?recordingid={request.CameraUrl}&pull=1");
        streamSettings._B7UdvTPfmVDizLQOdfjdOuyMNfu(NetworkAddressHelper._FIcEleyjvCvuGrTiF01jbV4bYCD(ConParams.Address, 80));
        streamSettings._2NOErNCEwtbDu5O7nTxAz1ThshB(NetworkAddressHelper._xuJFtnTyBtdevfAEZKP7u6UFcME(ConParams.Address));
        // Audio is requested only when the connection has sound turned on.
        streamSettings._QLtSFrMwmha79RC3QiwZCAw87TF(ConParams.IsSoundOn ? NetworkStreamType.VideoAndAudio : NetworkStreamType.Video);

        // An open-ended recording is asked for up to the current UTC time.
        var endTime = request.EndTime ?? DateTime.UtcNow;
        streamSettings.VideoFormat = request.IsAudioIncluded ? Gardalor.Config.VideoStreamFormats.H264 : Gardalor.Config.VideoStreamFormats.MJPEG;
        rtspRequest = new RtspPlaySession(streamSettings, request.StartTime, endTime);

        // A failed connection is turned into ConnectionException, and no timestamps or callbacks
        // are set up.
        if (!rtspRequest._0UDSk3jFb09zbhmw6WRGBmcj7cK())
            throw new ConnectionException($"Не удалось подключиться по RTSP к {streamSettings._4pPX1yDkHfseXBE58Pnnn17DZcb()}");

        // ClockStartTime is set only when TryParseResponse finds a clock value. If it stays
        // default, the requested start time is used instead.
        var serverTime = ((RtspPlaySession)rtspRequest).ClockStartTime;
        currentTimestamp = serverTime != default(DateTime) ? serverTime : request.StartTime;

        videoFrameSource._1AxTpRd2OuJMqazaeosFc3HRiDn();
        rtspRequest._Ss0L8ydClmNyEOXAUtMf1h5WaMe(OnVideoChunk, OnAudioChunk, null, null, token);
    }

    public override void StopPlayback() {
        if (rtspRequest != null) {
            rtspRequest._P4x7XVBJb3oeFQArG5lkJtFiRB6();
            rtspRequest = null;
        }
    }

    /// <summary>
    /// A null chunk makes the same videoFrameSource call that StartPlayback makes before receiving,
    /// and nothing else.
    /// </summary>
    protected void OnVideoChunk(ByteDataChunk chunk, bool isKeyFrame, double time) {
        if (chunk == null) {
            videoFrameSource._1AxTpRd2OuJMqazaeosFc3HRiDn();
            return;
        }

        // With chunk times 1000 and 1040, the interval becomes 40, so the next processed frame is
        // stamped 40 ms later.
        frameInterval = time - lastChunkTime;
        lastChunkTime = time;

        videoFrameSource._BRlI5dtpZS0Ezdab7msWVDdxtQb(chunk, isKeyFrame, rtspRequest._rtkaBOfRAdrbkaNPHgXvzw2bqRLA()._M7oActc96b6lWAGzuYkKSS7jHcG());
    }

    protected void OnAudioChunk(ByteDataChunk chunk, bool isKeyFrame, double time) {
        if (chunk == null) {
            return;
        }

        soundFrameSource._cQEb5AQb0rQZ49GNo7ve6GaWeEAA(chunk, rtspRequest._rtkaBOfRAdrbkaNPHgXvzw2bqRLA().FrameBufferField);
    }

    protected override void ProcessVideoFrame(RawVideoFrame frame) {
        // An interval of zero or less, such as a repeated or earlier chunk time, leaves the
        // timestamp where it is.
        if (frameInterval > 0) {
            currentTimestamp = currentTimestamp.AddMilliseconds(frameInterval);
        }
        frame.TimeStamp = currentTimestamp;

        // In fast-forward, H264 frames other than I-frames are dropped. The timestamp has already
        // moved on, so time still advances across the dropped frames.
        if (isFastForward && frame is RawH264Frame && !(frame is RawH264IFrame)) {
            return;
        }

        speedController._kvCIUj9Ry7cEEL18ixkLMnWkRYB(frame);
    }
}

/// <summary>
/// Sends an RTSP PLAY for an absolute clock range and reads the server's clock time from the reply.
/// </summary>
public class RtspPlaySession : RequestSigner {
    private readonly DateTime startTime;
    private readonly DateTime endTime;

    /// <summary>
    /// Captures the text between "clock=" and the next '.'. For "clock=yyyyMMddTHHmmss.ffff", the
    /// match is "yyyyMMddTHHmmss".
    /// </summary>
    private static readonly Regex ClockRegex = new Regex(@"(?<=(clock=)).*?(?=(\.))");

    private DateTime clockStartTime;

    public DateTime ClockStartTime {
        get { return clockStartTime; }
        set { clockStartTime = value; }
    }

    public RtspPlaySession(ArchiveStreamSettings conParams, DateTime startTime, DateTime endTime) : base(conParams) {
        this.startTime = startTime;
        this.endTime = endTime;
    }

    /// <summary>
    /// Builds the PLAY request, adding an Authorization header for Basic, Digest or DigestQop.
    /// </summary>
    protected override string BuildPlayRequest() {
        // The times are printed as they are, followed by a literal Z, so startTime and endTime are
        // expected in UTC. Each request also uses up one CSeq number.
        var str =
            $"PLAY {$"rtsp://{host}{RtspSession4._T9NHVVFonxM6wYlSx3fyCHgDvyJ}"} RTSP/1.0\r\n" +
            $"CSeq: {RtspSession4._LBZo87DUiqWo7FHDnt6BzGygK8++}\r\n" +
            $"User-Agent: {RtspSession4._X08LYxbkd19FvwjhpOCbFgJqRVM}\r\n" +
            $"Range: clock={startTime:yyyyMMddTHHmmss.ffffZ}-{endTime:yyyyMMddTHHmmss.ffffZ}\r\n" +
            $"Session: {RtspSession4._KScgIPJqpfB9NJATBIl3MoMdCrC}\r\n";


        if (_eOnxVNDfGFFAha0QI2eyjLMvlTO != AuthenticationType.None) {
            var authString = "";
            if (_eOnxVNDfGFFAha0QI2eyjLMvlTO == AuthenticationType.Basic) {
                authString = $"Basic {AuthenticationHelper.ComputeBasicAuthToken(_bK6n3vhmruxAHGh0STwDRavk8pn, _lN96gsOPW44oaRLLLtZuTSflCpN)}";
            } else if (_eOnxVNDfGFFAha0QI2eyjLMvlTO == AuthenticationType.Digest) {
                authString =
                    $"Digest {BasicAuthEncoder._ng1tN4rkTDt8vaRj5nU4ztqL9yE(_bK6n3vhmruxAHGh0STwDRavk8pn, _lN96gsOPW44oaRLLLtZuTSflCpN, RtspSession4._ZXRSP3quja6kcrN6xK5i2oUG5ag._in6mhjqtzbi8A63dv5xoNQEXfMP, RtspSession4._ZXRSP3quja6kcrN6xK5i2oUG5ag._DL91iVsGrBKdEBNivkkRHi6IS41, "PLAY", RtspSession4._ZXRSP3quja6kcrN6xK5i2oUG5ag._RuhBDDUKWQSDmWa1Au2gd2wrGyS, "")}";
            } else if (_eOnxVNDfGFFAha0QI2eyjLMvlTO == AuthenticationType.DigestQop) {
                // The nonce count is raised before it is used, so each DigestQop request sends a
                // new, higher count.
                var dic = RtspSession4._ZXRSP3quja6kcrN6xK5i2oUG5ag; var nonceCount = ++dic._ucTtc2MZaF5Y6FRtMXulGB26EYD;

                authString =
                    $"Digest {BasicAuthEncoder._lEWDdlhqAzrENAEhU1jwHaT4stW(_bK6n3vhmruxAHGh0STwDRavk8pn, _lN96gsOPW44oaRLLLtZuTSflCpN, RtspSession4._ZXRSP3quja6kcrN6xK5i2oUG5ag._in6mhjqtzbi8A63dv5xoNQEXfMP, RtspSession4._ZXRSP3quja6kcrN6xK5i2oUG5ag._DL91iVsGrBKdEBNivkkRHi6IS41, nonceCount, RtspSession4._ZXRSP3quja6kcrN6xK5i2oUG5ag._HkSxZQTuPUUq6eaBJ7E8ENeKBoZ, RtspSession4._ZXRSP3quja6kcrN6xK5i2oUG5ag._gyCmiPYAZlu8511dp4h90cNFJHe, "PLAY", RtspSession4._ZXRSP3quja6kcrN6xK5i2oUG5ag._RuhBDDUKWQSDmWa1Au2gd2wrGyS, "")}";
            }

            str += $"Authorization: {authString}\r\n";
        }

        // The empty line ends the RTSP header block.
        str += "\r\n";

        return _E7gjDz2m78iQKBepun5V0b3BIT._bXWdGCkkbJeZwhE4IDfoTfWNPbF(str);
    }

    /// <summary>
    /// Fails if the base parser rejects the response. A reply without a clock value still succeeds
    /// and leaves ClockStartTime unchanged.
    /// </summary>
    protected override bool TryParseResponse(string response) {
        if (!base.TryParseResponse(response)) {
            return false;
        }

        var time = ClockRegex.Match(response).Value;
        if (!string.IsNullOrEmpty(time)) {
            // Read as UTC and kept with UTC kind. Text that does not fit the pattern throws
            // FormatException.
            var ts = DateTime.ParseExact(time, "yyyyMMddTHHmmss", System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.AssumeUniversal);
            ts = ts.ToUniversalTime();

            ClockStartTime = ts;
        }

        return true;
    }
}

/// <summary>
/// Chains archive recordings into one stream by asking the camera which recording comes after the
/// end of the current one.
/// </summary>
public class ArchiveStreamProvider : CameraStreamBase {
    private readonly ArchiveSubStreamParameters _archiveSubParams;

    private ArchiveRequest currentRequest;
    private RtspArchiveProvider archiveProvider;

    public ArchiveStreamProvider(ConnectionParameters conParams, ArchiveSubStreamParameters subParams)
        : base(conParams, subParams) {
        _archiveSubParams = subParams;
    }

    /// <summary>
    /// Looks up the recording at the requested start time and subscribes the base class's handlers
    /// to the provider's frame events. If no recording is found, EndOfArchiveException is thrown.
    /// </summary>
    protected override bool OpenStream(CancellationToken token) {
        var time = _archiveSubParams.StartTime;
        currentRequest = FindFragment(time);

        if (currentRequest == null) {
            throw new EndOfArchiveException("Нет фрагментов для воспроизведения");
        }

        archiveProvider = new RtspArchiveProvider(conParams, _archiveSubParams, memoryManager);

        archiveProvider.VideoFrameReceived += _drJpNOPQyE5ztEsb6vXd5z9w8MQ;
        archiveProvider.SoundFrameReceived += _hJeKqP3JEJbW52vbeC6O7T2ch50;

        return true;
    }

    protected override void ClearSources() {
        if (archiveProvider != null) {
            archiveProvider.StopPlayback();
        }
    }

    /// <summary>
    /// Every way out of this loop, including cancellation, ends in EndOfArchiveException, unless
    /// StartPlayback throws first.
    /// </summary>
    protected override void PlaybackLoop(CancellationToken token) {
        while (!token.IsCancellationRequested && currentRequest != null) {
            archiveProvider.StartPlayback(currentRequest, token);

            // A recording with no end time is treated as still being written, so there is nothing
            // after it to look up.
            if (currentRequest.EndTime == null) {
                break;
            }

            var nextRequest = FindFragment(currentRequest.EndTime.Value);
            // Getting the same recording back means no newer recording was found, so playback
            // stops instead of repeating it.
            if (nextRequest != null && Equals(nextRequest.CameraUrl, currentRequest.CameraUrl)) {
                break;
            }

            currentRequest = nextRequest;
        }

        throw new EndOfArchiveException("Нет фрагментов для воспроизведения");
    }

    /// <summary>
    /// Makes an HTTP GET to the camera and parses the body as XML. A malformed reply makes
    /// XDocument.Parse throw.
    /// </summary>
    private XDocument QueryXml(string path) {
        var http = new CgiWebClient(false);
        var endPoint = new RequestSettings(ConParams, path);
        var request = WebRequestFactory.CreateGetRequest(endPoint);

        var result = http._T8wNtysPVrpaHjYNN8cvKh6bMs(request);

        return XDocument.Parse(result);
    }

    /// <summary>
    /// Throws if the numberofrecordings attribute is missing or is not a number.
    /// </summary>
    private int GetRecordingCount(XElement recordings) {
        return Int32.Parse(recordings.Attribute("numberofrecordings").Value);
    }

    /// <summary>
    /// Returns one recording for a time, or null. It first looks for the first recording from that
    /// time on; if there is none, it takes the last recording that stops by that time.
    /// </summary>
    private ArchiveRequest FindFragment(DateTime time) {
        //видимо, диск может быть и 'NET_DISK'!
        //в описании в духе [recordingid=<string>&] не указано, что можно использовать 'all' :(
        var horizonString = $"/axis-cgi/record/list.cgi?recordingid=all&diskid=SD_DISK&maxnumberofresults=1";

        var infoString = $"{horizonString}" +
                         $"&sortorder=ascending" +
                         $"&starttime={time:O}";

        var infoRootEl = QueryXml(infoString).Root;
        if (infoRootEl == null) return null;

        var infoEl = infoRootEl.Element("recordings");
        if (infoEl == null) return null;

        //то есть ascending не нашел ничего больше?
        if (GetRecordingCount(infoEl) == 0) {
            // Nothing was found from this time onward, so search backwards from it instead.
            infoString = $"{horizonString}" +
                         $"&sortorder=descending" +
                         $"&stoptime={time:O}";

            infoRootEl = QueryXml(infoString).Root;
            if (infoRootEl == null) return null;

            infoEl = infoRootEl.Element("recordings");
            if (infoEl == null) return null;

            if (GetRecordingCount(infoEl) == 0) {
                return null;
            }
        }

        if (infoEl == null) return null;

        var currentEl = infoEl.Element("recording");
        if (currentEl == null) return null;

        var start = currentEl.Attribute("starttime").Value;
        var end = currentEl.Attribute("stoptime").Value;

        var startTime = DateTime.Parse(start, null, System.Globalization.DateTimeStyles.RoundtripKind);
        DateTime? endTime;

        // An empty stoptime marks the recording as open-ended.
        if (!String.IsNullOrEmpty(end)) {
            endTime = DateTime.Parse(end, null, System.Globalization.DateTimeStyles.RoundtripKind);
        } else {
            endTime = null;
        }

        var now = DateTime.UtcNow;
        var nowMinus2 = now.AddMinutes(-2.0);

        DateTime fragmentEnd;

        // A time before the recording starts is moved up to the recording's start.
        if (time < startTime) {
            fragmentEnd = startTime;
        } else if (endTime == null && time < nowMinus2 || endTime != null && time <= endTime.Value) {
            fragmentEnd = time;
        } else {
            if (endTime == null) {
                fragmentEnd = nowMinus2;
            } else if ((endTime.Value - startTime).TotalSeconds > 5.0) {
                fragmentEnd = endTime.Value;
                fragmentEnd = fragmentEnd.AddSeconds(-5.0);
            } else {
                fragmentEnd = endTime.Value;
            }
        }

        var videoEl = currentEl.Element("video");

        // The flag is true only when a video element exists and its MIME type contains H264,
        // whatever the letter case.
        return new ArchiveRequest(
            currentEl.Attribute("recordingid").Value, 
            videoEl != null && videoEl.Attribute("mimetype").Value.ToUpper().Contains("H264"), 
            fragmentEnd, 
            endTime);
    }
}

// ArchiveFragmentMerger: moved whole to ArchiveFragmentMerger.cs, built for the RNE archive list.
