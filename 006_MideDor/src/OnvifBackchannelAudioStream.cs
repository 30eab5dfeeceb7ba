/*
 * Sends queued sound frames to a camera's audio back channel as RTP packets, written to the stream
 * returned by _IYVyBlsg8AzEOKY1tAWE1pKyLw6._GuZZKIGJ4wM7t0rTIDYk53msR7G(). Frames enter through
 * _3k1shO6eotlis9BACS94dhMN8PE into an OutputSoundQueue. SendQueuedFrames drains the queue until
 * _mkBWeWtDBsxLIpqAgcczJanPh6j is set or a dequeue waits 10 seconds with no frame.
 * InitializeSession runs first and randomises the starting RTP timestamp and SSRC after the base
 * session succeeds. Each packet then takes the next sequence number and a timestamp advanced by
 * elapsed wall-clock time at 8000 ticks per second.
 */
using System;
using Gardalor.Frames.Sound;
using Basic.Protocols.RtspRtp;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Queues;

// ReSharper disable CheckNamespace
// ReSharper disable InconsistentNaming
internal class OnvifBackchannelAudioStream : CameraStreamBase
// ReSharper restore InconsistentNaming
// ReSharper restore CheckNamespace
{
    private const int RtpClockRate = 8000;
    /// <summary>
    /// A dequeue that returns null after this wait ends the send loop instead of retrying.
    /// </summary>
    private const int DequeueTimeoutMs = 10000;
    private readonly _CWED5uX97xGV1NLoUG4s0NbhLVM _audioParameters;
    private DateTime _lastTimestampTime;
    private uint _rtpTimestamp;
    private uint _ssrc;
    /// <summary>
    /// Starts at 1 and is post-incremented for each packet, wrapping to 0 after 65535 in an
    /// unchecked context.
    /// </summary>
    private ushort _sequenceNumber = 1;
    private readonly OutputSoundQueue _soundQueue = new OutputSoundQueue(2);

    public OnvifBackchannelAudioStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams,
                                           Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        _audioParameters = new _CWED5uX97xGV1NLoUG4s0NbhLVM(conParams, subParams);
    }

    protected override bool InitializeSession()
    {
        bool result = base.InitializeSession();
        if (!result)
        {
            return false;
        }

        // Drawn only after the base session succeeds; if the base call fails, the previous
        // timestamp and SSRC are kept.
        _rtpTimestamp = (uint)RandomNumberSource._B4HaeAUbD4Lsa4rEG67RjdxG7uK(0, Int32.MaxValue);
        _ssrc = (uint)RandomNumberSource._B4HaeAUbD4Lsa4rEG67RjdxG7uK(0, Int32.MaxValue);

        return true;
    }

    protected override void SendQueuedFrames()
    {
        while (!_mkBWeWtDBsxLIpqAgcczJanPh6j)
        {
            RawSoundFrame rawFrame = _soundQueue.Dequeue(DequeueTimeoutMs);

            if (rawFrame == null)
                break;

            SendFrame(rawFrame);
        }
    }

    protected override ArchiveRtspParameters _VNXA3n7Bhn5l5NA30iAmsaar8SQB(FrameSink frameSink)
    {
        return new OnvifBackchannelRtspClient(frameSink, _gIx8dCFqFhbTwwhwsgmALeqDB1e);
    }

    protected override NetworkStreamType GetNetworkStreamType()
    {
        return NetworkStreamType.AudioBackChannel;
    }

    protected override string GetEncodingName()
    {
        string path = _audioParameters._9ctOAy8sdbexy16U9wEGIETagAg();
        return path;
    }

    protected override Int32 GetPayloadType()
    {
        int port = _audioParameters._OuEej7OseAJYyLnsNOixY4MXMJE();
        return port;
    }

    protected override void _3k1shO6eotlis9BACS94dhMN8PE(RawSoundFrame frame)
    {
        _soundQueue.Enqueue(frame);
    }

    private void SendFrame(RawSoundFrame frame)
    {
        var ticks = GetNextTimestamp();

        // Cast to byte when placed into the packet, so only the low eight bits of the channel
        // number are used.
        int channelNumber = _IYVyBlsg8AzEOKY1tAWE1pKyLw6.
                           _DmahUnGM9O4dZSJwCqfNFBpUw1A
                           ()._odacxjL3tq4nLBaj6vJLcmI4cPM;
        var info = new
                   RtpPacket
                   {
                       _3mHhDhDbfKHvLLqTFOnRbzkRqrJ = (byte)channelNumber,
                       _sefPGbWcv9utLNUO0fDvnRmov6m = false,
                       _cQN53MGr3gH5X2frUbRbWptTIjI = _ssrc,
                       _6vZ7GqL1w3583qTEfSGiGZUAqWF = ticks,
                       _h1tX0fPZam4IP1dxdkcENYucQTh = _sequenceNumber++,
                   };

        int payloadType;
        // A payload type that does not parse as an integer falls back to 0.
        if (!Int32.TryParse(_IYVyBlsg8AzEOKY1tAWE1pKyLw6.
                            _DmahUnGM9O4dZSJwCqfNFBpUw1A
                            ()._CkOMiH2c0NDn6eC1W2QBoXH1dxp,
                            out payloadType))
            payloadType = 0;

        var rtpPacket =
            info._tKmx5Bo25ilPJs6cpDFUzZVBCKq(ReferencedBytesFactory, (byte)payloadType,
                                    frame.UndecodedRefData);

        _IYVyBlsg8AzEOKY1tAWE1pKyLw6.
            _GuZZKIGJ4wM7t0rTIDYk53msR7G().
            Write(rtpPacket.Buffer, rtpPacket.Offset, rtpPacket.Length);
    }

    /// <summary>
    /// The first call returns the random starting value unchanged because its delta is zero. Later
    /// calls add elapsed seconds times 8000, truncated to a whole number; for example, 20 ms
    /// between frames adds 160.
    /// </summary>
    private UInt32 GetNextTimestamp()
    {
        DateTime currentTime = DateTime.UtcNow;
        if (_lastTimestampTime == default(DateTime))
        {
            _lastTimestampTime = currentTime;
        }

        double timeDelta = (currentTime - _lastTimestampTime).TotalSeconds;
        _lastTimestampTime = currentTime;

        _rtpTimestamp += (uint)(timeDelta * RtpClockRate);

        return _rtpTimestamp;
    }
}
