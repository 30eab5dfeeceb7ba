/*
 * Sends audio to the camera over an ONVIF RTSP backchannel. BackchannelRtspClient alters the RTSP
 * requests: it adds the backchannel Require header to OPTIONS, DESCRIBE and PLAY, and builds SETUP
 * with TCP interleaved transport. SoundFrameProvider uses that client for its session.
 * EnqueueFrame puts frames on a queue, and ClientMethod takes them off and writes each one to the
 * session's output stream as an interleaved RTP packet. Initialize gives the SSRC and timestamp
 * random starting values, and the sequence number and timestamp advance with each packet.
 */
using System;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.Framing;
using Gardalor.IpDevices;
using Gardalor.Logging;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Sound;
using Gardalor.Sound.G711;
using Basic.Collections;
using Basic.Protocols.AV.Rtp;
using Basic.Protocols.Http;
using Basic.Protocols.RtspRtp.Onvif;
using Basic.Protocols.RtspRtp.Rtp;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Queues;

internal class BackchannelRtspClient : RtspSessionBase
{
    private const string RequireHeaderValue = "Require: www.onvif.org/ver20/backchannel";

    public BackchannelRtspClient(RtspSessionOwner sessionOwner, ITcpClientFactory tcpClientFactory)
        : base(sessionOwner, tcpClientFactory)
    {
    }

    protected override RtspStreamInfo CreateRtspStreamInfo(VideoStreamFormats videoFormat)
    {
        return new RtspServerStreamInfo();
    }

    protected override string BuildOptionsRequest()
    {
        string describeText = base.BuildOptionsRequest();
        describeText = AddHeaderToRequest(describeText, RequireHeaderValue);
        return describeText;
    }

    protected override string BuildSetupRequest()
    {
        // CSeq is post-incremented, and the channel is read twice with post-increment, which
        // claims two consecutive channels: with InterleavedChannel at 0 the header reads
        // interleaved=0-1 and the field ends at 2. SETUP gets no Require header.
        string setupText = $"SETUP {RtspRequest.StreamUri} RTSP/1.0\r\nCSeq: {RtspRequest.CSeq++}\r\nUser-Agent: {RtspRequest.UserAgent}\r\nTransport: RTP/AVP/TCP;unicast;interleaved={RtspRequest.InterleavedChannel++}-{RtspRequest.InterleavedChannel++}\r\n";

        if (AuthenticationType != AuthenticationType.None)
        {
            string credentials = base.GetAuthenticationCredentials("SETUP");
            setupText += credentials;
        }

        // The empty line ends the headers, so any credentials are appended before it.
        setupText += "\r\n";
        return setupText;
    }

    protected override string BuildDescribeRequest()
    {
        string subscribeText = base.BuildDescribeRequest();
        subscribeText = AddHeaderToRequest(subscribeText, RequireHeaderValue);
        return subscribeText;
    }

    protected override string BuildPlayRequest()
    {
        string keepAliveText = base.BuildPlayRequest();
        keepAliveText = AddHeaderToRequest(keepAliveText, RequireHeaderValue);
        return keepAliveText;
    }

    private static string AddHeaderToRequest(string requestText, string headerValue)
    {
        if (requestText == null || headerValue == null)
            return requestText;

        // The header goes just before the blank line that ends the headers, so "...CSeq:
        // 2\r\n\r\n" becomes "...CSeq: 2\r\nRequire: ...\r\n\r\n". If no blank line is found, or
        // it sits at index 0, the request is returned unchanged.
        int bodyBegin = requestText.IndexOf("\r\n\r\n", StringComparison.InvariantCulture);
        if (bodyBegin > 0)
        {
            requestText = requestText.Insert(bodyBegin, "\r\n" + headerValue);
        }

        return requestText;
    }
}

internal class SoundFrameProvider : CameraStreamBase
{
    private const int DefaultSamplingRate = 8000;
    private const int DefaultSamplingInterval = 10000;

    private readonly RtspUrlResolver _urlResolver;
    private DateTime _absoluteStartTime;
    private uint _rtpTimeMs;
    private uint _ssrc;
    private ushort _currentSeqNumber = 1;

    private readonly OutputSoundQueue _inputQueue = new(2);

    public SoundFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        _urlResolver = new RtspUrlResolver(conParams, subParams);
    }

    protected override bool Initialize(CancellationToken ut)
    {
        bool initDone = base.Initialize(ut);
        if (initDone == false)
            return false;
        // The RTP timestamp and SSRC get random starting values, but only after base
        // initialization succeeds.
        _rtpTimeMs = (uint)DefaultValues.NextRandom(0, int.MaxValue);
        _ssrc = (uint)DefaultValues.NextRandom(0, int.MaxValue);
        return true;
    }

    /// <summary>
    /// Send sound in separate thread
    /// </summary>
    protected override void ClientMethod(CancellationToken ct)
    {
        while (!IsStopped && !ct.IsCancellationRequested)
        {
            // A null from Dequeue ends the loop, and with it the sending, even when the provider
            // is not stopped.
            var soundFrame = _inputQueue.Dequeue(DefaultSamplingInterval);
            if (soundFrame == null)
                break;
            SendSoundFrameInternal(soundFrame);
        }
    }

    protected override RtspTimeEstablisher CreateRtspClient(RtspSessionOwner sessionOwner)
    {
        return new BackchannelRtspClient(sessionOwner, TcpClientFactory);
    }

    protected override NetworkStreamType GetNetworkStreamType()
    {
        return NetworkStreamType.OutgoingRtpAudio;
    }

    protected override string GetEncodingName()
    {
        string streamUrl = _urlResolver.GetMediaPath();
        return streamUrl;
    }

    protected override int GetPayloadType()
    {
        int result = _urlResolver.GetRtspPort();
        return result;
    }

    /// <summary>
    /// This method enqueue the sound frame to send
    /// </summary>
    protected override void EnqueueFrame(RawSoundFrame soundFrame)
    {
        _inputQueue.Enqueue(soundFrame);
    }

    private void SendSoundFrameInternal(RawSoundFrame soundFrame)
    {
        uint timestamp = GetTimestamp();
        // The payload type and interleaved channel are read from the session's backchannel
        // settings; a channel that does not parse as an integer falls back to 0.
        int payloadType = RtspSession.GetBackChannelSettings().AudioPayloadType;
        RtpPacketInfo header = new RtpPacketInfo
        {
            PayloadType = (byte)payloadType,
            Marker = false,
            Ssrc = _ssrc,
            Timestamp = timestamp,
            SequenceNumber = _currentSeqNumber++
        };

        int channel;
        if (!int.TryParse(RtspSession.GetBackChannelSettings().AudioChannel, out channel))
        {
            channel = 0;
        }

        // The RTP header, the channel byte and the undecoded sound bytes are packed into one
        // buffer, which is sent in a single write.
        IReferencedBytes buffer = header.ToByteArray(ByteRefFactory, (byte)channel, soundFrame.UndecodedRefData);

        RtspSession.GetOutputStream().Write(buffer.Buffer, buffer.Offset, buffer.Length);
    }

    /// <summary>
    /// Get the timestamp. One timestamp unit is equal to 1/(codec clock rate) seconds
    /// For video, the sampling clock is 90000 clocks/sec
    /// For sound, the sampling clock is based on the sampling frequency, as 8000, 16000, etc.
    /// </summary>
    /// <returns>Timestamp in sampling clock units</returns>
    private uint GetTimestamp()
    {
        var time = DateTime.UtcNow;
        if (_absoluteStartTime == default)
        {
            _absoluteStartTime = time;
        }

        // Each call adds the elapsed time since the previous call times 8000: frames 20 ms apart
        // add 0.02 × 8000 = 160 units. On the first call the start time is set to now, so nothing
        // is added and the random initial value is returned.
        double timestamp = (time - _absoluteStartTime).TotalSeconds;
        _absoluteStartTime = time;

        _rtpTimeMs += (uint)(timestamp * DefaultSamplingRate);

        return _rtpTimeMs;
    }
}
