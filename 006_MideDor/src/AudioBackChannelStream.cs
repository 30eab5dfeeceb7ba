/*
 * Sends audio to the device over RTSP: frames handed in through PushSoundFrame wait in a queue,
 * and PlaybackLoop takes them out and writes each as an interleaved RTP packet on the transport's
 * audio stream. OpenStream picks a random initial timestamp before the base class opens the
 * connection. CreateTcpTransport, GetMediaPath, GetStreamType and GetTcpPort tell that base class
 * how to connect.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System;
using System.Threading;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.RealTimeFrameProviding;
// The RTP header it sends is the built RtpHeader (BuildPacket writes it interleaved).
using RtpPacket10 = RtpHeader;

internal class AudioBackChannelStream : RtspFrameProvider
{
    public const int TimestampStep = 0x13c;
    private const int DequeueTimeoutMs = 10000;
    private uint timestamp;
    private uint initialTimestamp;
    /// <summary>
    /// Built with 2; PushSoundFrame is the producer and PlaybackLoop the only consumer shown.
    /// </summary>
    private readonly Basic.Queues.OutputSoundQueue soundQueue = new Basic.Queues.OutputSoundQueue(2);
    /// <summary>
    /// Starts at 1 and goes up by one per packet; as a ushort it wraps from 65535 back to 0.
    /// </summary>
    private ushort sequenceNumber = 1;

    public AudioBackChannelStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        // Drawn before the base opens the stream, so every SendFrame after this open uses the new
        // value.
        initialTimestamp = (uint)ThreadSafeRandom.GetRandom(0, int.MaxValue);
        return base.OpenStream(cancellationToken);
    }

    protected override void PlaybackLoop(CancellationToken cancellationToken)
    {
        while (!isRunning && !cancellationToken.IsCancellationRequested)
        {
            // The loop ends as soon as Dequeue returns null instead of a frame.
            var frame = soundQueue.Dequeue(DequeueTimeoutMs);
            if (frame == null)
            {
                break;
            }

            SendFrame(frame);
        }
    }

    protected override RtspConnectionBase CreateTcpTransport(ArchiveStreamSettings settings)
    {
        var request = new AudioBackChannelRequest(settings, tcpClientFactory);
        return request;
    }

    protected override Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType GetStreamType()
    {
        return Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.AudioOutput;
    }

    protected override string GetMediaPath()
    {
        return "/audioback/ch_00/type_g711u";
    }

    protected override int GetTcpPort()
    {
        int defaultValue = NetworkPortCatalog.DefaultPortDescriptor.DefaultPortValue;
        return defaultValue;
    }

    protected override void PushSoundFrame(Gardalor.Frames.Sound.RawSoundFrame frame)
    {
        soundQueue.Enqueue(frame);
    }

    private void SendFrame(Gardalor.Frames.RawFrame frame)
    {
        // Computed from initialTimestamp plus TimestampStep, e.g. a start of 1000 gives 1316.
        timestamp = initialTimestamp + TimestampStep;
        var audioType = transport.CurrentStreamInfo.AudioPayloadType;
        var rtpPacket = new RtpPacket10
        {
            PayloadType = (byte)audioType,
            Timestamp = timestamp,
            SequenceNumber = sequenceNumber++
        };

        int channel;
        // ControlRtpChannel is text; if it doesn't parse as an integer the packet goes on channel
        // 0, and the cast to byte below turns e.g. 257 into 1.
        if (!int.TryParse(transport.CurrentStreamInfo.ControlRtpChannel, out channel))
        {
            channel = 0;
        }

        // BuildPacket gets the channel and the frame's payload bytes, and the packet it returns is
        // written whole to the audio stream.
        var packet = rtpPacket.BuildPacket(memoryManager, (byte)channel, frame.UndecodedRefData);
        transport.AudioStream.Write(packet.Buffer, packet.Offset, packet.Length);
    }
}
