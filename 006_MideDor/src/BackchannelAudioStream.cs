/*
 * Sends sound frames back to the device over RTSP as RTP packets. EnqueueSoundFrame puts frames
 * into a queue, and SendQueuedFrames takes them out. Each frame is then packed with a running
 * timestamp key and a sequence index and written to the session's RTP stream. Start must run first
 * so that the timestamp keys begin at a random value.
 */
using Gardalor.MediaAlgorithms;
using System;
using Gardalor.IpDevices.BaseServices.Media;
using Gardalor.RealTimeFrameProviding;

internal class BackchannelAudioStream : BaseAvStreamProvider
{
    public const int FrameTimestampStep = 316;


    private const int _OutputSoundQueueTimeout = 10000;
    private uint _keyOfStart;
    private uint _rndKeyOffset;
    private readonly Basic.Queues.OutputSoundQueue _backAudioQueue = new Basic.Queues.OutputSoundQueue(2);
    ushort _UshortNum = 1;

    public BackchannelAudioStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override bool Start()
    {
        // Random starting point for the timestamp keys, picked again on each Start.
        _rndKeyOffset = (uint)RandomSource.Uniform(0, int.MaxValue);
        return base.Start();
    }

    protected override void SendQueuedFrames()
    {

        // Ends when the frame-preparation demand flag is set or when a dequeue waits out its
        // timeout and yields null.
        while (!_PrepareFramesThreadDemand)
        {
            var frame = _backAudioQueue.Dequeue(_OutputSoundQueueTimeout);
            if (frame == null)
            {
                break;
            }

            _WriteAudioDataToRtpSender(frame);
        }
    }

    protected override FragmentSource _GetRtspConnectionHelperTransRt(StreamRequest owner)
    {
        return new OnvifBackchannelConnection(owner, _TcpClientSystemFacts);
    }

    protected override Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType GetNetworkStreamType()
    {
        return Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.FileStream;
    }

    protected override string GetStreamPath()
    {
        return @"/audioback/ch_00/type_g711u";
    }

    protected override int GetRtspPort()
    {
        int port = HttpPortDescriptors.Rtsp.DefaultValue;
        return port;
    }

    protected override void EnqueueSoundFrame(Gardalor.Frames.Sound.RawSoundFrame frame)
    {
        _backAudioQueue.Enqueue(frame);
    }

    private void _WriteAudioDataToRtpSender(Gardalor.Frames.RawFrame frame)
    {
        // The offset grows by FrameTimestampStep on every frame and wraps on overflow, so the
        // first frame carries the random offset plus 316.
        _keyOfStart = unchecked(_rndKeyOffset += FrameTimestampStep);

        var p = RtspSession.GetStreamConfig().VideoPayloadType;
        var packedFrame = new RtpPacket3()
        {
            PayloadType2 = (byte)p,
            HeaderKey = _keyOfStart,
            SequenceIndex = (ushort)(_UshortNum++),
        };

        int pt;
        // A non-numeric audio payload type in the stream config falls back to 0.
        if (!int.TryParse(RtspSession.GetStreamConfig().AudioPayloadType, out pt))
            pt = 0;
        var udpBuffer = packedFrame.PackFrame(ReferencedBytes, (byte)pt, frame.UndecodedRefData);
        RtspSession.GetRtpStream().Write(udpBuffer.Buffer, udpBuffer.Offset, udpBuffer.Length);
    }
}
