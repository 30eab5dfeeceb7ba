/*
 * Sends outgoing sound to a device as RTP packets over an RTSP backchannel. EnqueueSoundFrame
 * queues frames, and PumpQueuedSounds drains them into PackAndSendRawSoundFrame. That method wraps
 * each frame in an RTP packet with a running sequence number, a clock-derived timestamp and an
 * SSRC chosen at start, then writes it to the stream context's output. The connection uses
 * OnvifBackchannelRtspClient, the audio RTSP address from the sound settings, and TCP-interleaved
 * transport.
 */
using System;
using Gardalor;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Queues;
using Basic.Protocols.RtspRtp.Rtsp;

internal class RtspBackchannelSoundStream : StreamProviderBase
{
    /// <summary>
    /// Clock rate for the timestamps built in GetAudioCorrelationStamp, independent of the value
    /// GetSampleRate returns.
    /// </summary>
    private const int AudioSampleRate = 8000;
    private const int ReadFrameTimeoutMs = 10000;
    private readonly NetworkDeviceSoundSettings _soundSettings;
    private DateTime _previousSampleTime;
    private uint _correlationAudioStamp;
    private uint _ssrc;
    /// <summary>
    /// A ushort, so it wraps to 0 after 65535 under default unchecked arithmetic.
    /// </summary>
    private ushort _sequenceNumber = 1;

    private readonly OutputSoundQueue _soundQueue = new OutputSoundQueue(2);
    
    public RtspBackchannelSoundStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        _soundSettings = new NetworkDeviceSoundSettings(conParams, subParams);
    }

    protected override bool TryStart()
    {
        bool isInitRight = base.TryStart();
        if (!isInitRight)
            return false;
        // The random starting timestamp and SSRC are drawn only after the base start succeeds;
        // both lie in 0..int.MaxValue before the cast.
        _correlationAudioStamp = (uint) RandomDelay.GetRandomValue(0, int.MaxValue);
        _ssrc = (uint) RandomDelay.GetRandomValue(0, int.MaxValue);
        return true;
    }

    protected override void PumpQueuedSounds()
    {
        while (!AllShutdown)
        {
            RawSoundFrame frame = _soundQueue.Dequeue(ReadFrameTimeoutMs);
            // A null from the dequeue ends the pump instead of waiting again.
            if (frame == null)
                break;
            PackAndSendRawSoundFrame(frame);
        }
    }

    protected override RtspStreamAccessor CreateRtspClient(ArchiveRequest request)
    {
        return new OnvifBackchannelRtspClient(request, ConsumerNetworkServices);
    }

    protected override NetworkStreamType GetNetworkStreamType()
    {
        return NetworkStreamType.TcpInterleavedAndHttp;
    }

    protected override string GetControlUrl()
    {
        string address = _soundSettings.GetAudioRtspAddress();
        return address;
    }

    protected override int GetSampleRate()
    {
        int id = _soundSettings.GetSampleRate();
        return id;
    }

    protected override void EnqueueSoundFrame(RawSoundFrame frame)
    {
        _soundQueue.Enqueue(frame);
    }

    private void PackAndSendRawSoundFrame(RawSoundFrame frame)
    {
        var correlationStamp = GetAudioCorrelationStamp();

        int payloadType = StreamContext.GetSoundSettings().PayloadType;

        var rtpPack = new RtpSoundPacket
        {
            PayloadType = (byte) payloadType,
            Marker = false,
            SequenceNumber = _sequenceNumber++,
            Timestamp = correlationStamp,
            SSRC = _ssrc
        };

        int audioChannelNumber;
        // A non-numeric AudioChannel setting falls back to channel 0.
        if (!int.TryParse(StreamContext.GetSoundSettings().AudioChannel, out audioChannelNumber))
            audioChannelNumber = 0;
        IReferencedBytes payload = rtpPack.MakePayload(ReferencedBytes, (byte)audioChannelNumber, frame.UndecodedRefData);

        StreamContext.GetOutputStream().Write(payload.Buffer, payload.Offset, payload.Length);
    }

    private uint GetAudioCorrelationStamp()
    {
        DateTime now = DateTime.UtcNow;
        // The first call has no previous time, so its delta is 0 and the random starting stamp is
        // returned unchanged.
        if(_previousSampleTime == default(DateTime))
            _previousSampleTime = now;
        var delta = now - _previousSampleTime;
        _previousSampleTime = now;
        // Advances by elapsed wall-clock time in samples, so 20 ms adds 0.02 * 8000 = 160; the
        // uint sum wraps on overflow.
        _correlationAudioStamp += (uint)(delta.TotalSeconds * AudioSampleRate);
        return _correlationAudioStamp;
    }
}
