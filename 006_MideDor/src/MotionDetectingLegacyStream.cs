using System;
using System.Threading;

using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Sound;

/// <summary>
/// The same motion detection wiring as the sound stream base, built on the older frame provider's
/// client hooks.
/// </summary>
public abstract class MotionDetectingLegacyStream : RtspFrameProvider6
{
    protected Int32 ChannelIndex;

    protected MotionAreaManager Detector;

    public MotionDetectingLegacyStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    /// <summary>
    /// The detector starts before the client, and it keeps running even if the client fails to
    /// start.
    /// </summary>
    protected override bool StartClient(CancellationToken b)
    {
        if (conParams.IsCamMDEnabled)
        {
            Detector = new MotionAreaManager(base.OnMotionAreas, base.OnMotionEnded, Credentials2, String.Format("{0}:{1}", host, ChannelIndex));
            Detector.StartMonitoring();
        }

        return base.StartClient(b);
    }

    /// <summary>
    /// The detector stops before the client closes; the null check allows closing without a prior
    /// start.
    /// </summary>
    protected override void CloseClient()
    {
        if (conParams.IsCamMDEnabled && Detector != null)
        {
            Detector.StopMonitoring();
        }

        base.CloseClient();
    }

    protected override void OnMiscDataReceived(byte[] b)
    {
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
    protected override void OnSoundFrame(RawSoundFrame b)
    {
        rtspClient.PushSoundFrame(b);
    }
}
