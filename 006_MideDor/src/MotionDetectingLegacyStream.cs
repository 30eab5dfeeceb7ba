using System;
using System.Threading;

using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Sound;
// Its base, the out RtspFrameProvider6 (RTSP video, sound and a metadata channel on RtspStreamClient4), does the built
// RTSP base's work, as MotionDetectingStreamBase.cs's: StartClient/CloseClient = OpenStream/ClearSources,
// host = ipAddress, Credentials2 = credentials, the misc-data callback = OnMetadataData, OnSoundFrame = PushSoundFrame;
// the client's duplex sound sender (the built DuplexAudioSender on the RTSP connection's TCP stream) is rtspClient.
using RtspFrameProvider6 = Basic.Device.Ip.Cameras.Common.Rtp.RtspFrameProvider;

/// <summary>
/// The same motion detection wiring as the sound stream base, built on the older frame provider's
/// client hooks.
/// </summary>
public abstract class MotionDetectingLegacyStream : RtspFrameProvider6
{
    protected Int32 ChannelIndex;

    protected MotionAreaManager Detector;

    private DuplexAudioSender rtspClient;

    public MotionDetectingLegacyStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    /// <summary>
    /// The detector starts before the client, and it keeps running even if the client fails to
    /// start.
    /// </summary>
    protected override bool OpenStream(CancellationToken b)
    {
        if (conParams.IsCamMDEnabled)
        {
            Detector = new MotionAreaManager(base.OnMotionDetected, base.OnNoMotionDetected, credentials, String.Format("{0}:{1}", ipAddress, ChannelIndex));
            Detector.StartMonitoring();
        }

        bool started = base.OpenStream(b);
        if (started && transport.VideoStream is System.Net.Sockets.NetworkStream)
        {
            rtspClient = new DuplexAudioSender((System.Net.Sockets.NetworkStream)transport.VideoStream, new Object());
            rtspClient.Start();
        }
        return started;
    }

    /// <summary>
    /// The detector stops before the client closes; the null check allows closing without a prior
    /// start.
    /// </summary>
    protected override void ClearSources()
    {
        if (conParams.IsCamMDEnabled && Detector != null)
        {
            Detector.StopMonitoring();
        }

        if (rtspClient != null)
        {
            rtspClient.Stop();
            rtspClient = null;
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
    /// Sound frames go to the active RTSP client, so a client must be open.
    /// </summary>
    protected override void PushSoundFrame(RawSoundFrame b)
    {
        rtspClient.SendAudioFrame(b);
    }
}
