using System;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
// Its base, the out CameraSoundStreamBase (RTSP video, sound and a metadata track on RtspStreamClientWithSound), does the
// built RTSP base's work: Connect/Disconnect = OpenStream/ClearSources, host = ipAddress, Credentials2 =
// credentials, the metadata callback = OnMetadataData, OnSoundFrame = PushSoundFrame; the client's duplex sound sender
// (the built DuplexAudioSender on the RTSP connection's TCP stream) is RtspStream.
using CameraSoundStreamBase = Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider;

/// <summary>
/// Adds camera-side motion detection on top of the sound stream when it is enabled for the
/// connection.
/// </summary>
public abstract class MotionDetectingStreamBase : CameraSoundStreamBase
{
    protected Int32 ChannelIndex;

    protected MotionAreaManager Detector;

    private DuplexAudioSender RtspStream;

    public MotionDetectingStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    /// <summary>
    /// Monitoring starts before the RTSP connection, and it stays started even if the base connect
    /// returns false.
    /// </summary>
    protected override bool OpenStream(System.Threading.CancellationToken b)
    {
        if (conParams.IsCamMDEnabled)
        {
            Detector = new MotionAreaManager(base.OnMotionDetected, base.OnNoMotionDetected, credentials, String.Format("{0}:{1}", ipAddress, ChannelIndex));
            Detector.StartMonitoring();
        }

        bool connected = base.OpenStream(b);
        if (connected && transport.VideoStream is System.Net.Sockets.NetworkStream)
        {
            RtspStream = new DuplexAudioSender((System.Net.Sockets.NetworkStream)transport.VideoStream, new Object());
            RtspStream.Start();
        }
        return connected;
    }

    /// <summary>
    /// Monitoring stops before the stream is closed; the null check covers a disconnect without an
    /// earlier connect.
    /// </summary>
    protected override void ClearSources()
    {
        if (conParams.IsCamMDEnabled && Detector != null)
        {
            Detector.StopMonitoring();
        }

        if (RtspStream != null)
        {
            RtspStream.Stop();
            RtspStream = null;
        }

        base.ClearSources();
    }

    protected override void OnMetadataData(Basic.Data.ByteDataChunk chunk, bool isKey, double time)
    {
        byte[] b = chunk == null ? null : new byte[chunk.Length];
        if (b != null) System.Buffer.BlockCopy(chunk.Buffer, chunk.BeginOffset, b, 0, chunk.Length);
        if (b == null || b.Length == 0)
        {
            return;
        }

        if (conParams.IsCamMDEnabled)
        {
            Detector.ProcessFrame(b);
        }
    }

    /// <summary>
    /// Outgoing sound goes through the current RTSP client, so it needs an open connection.
    /// </summary>
    protected override void PushSoundFrame(RawSoundFrame b)
    {
        RtspStream.SendAudioFrame(b);
    }
}
