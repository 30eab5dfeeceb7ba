using System;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Adds camera-side motion detection on top of the sound stream when it is enabled for the
/// connection.
/// </summary>
public abstract class MotionDetectingStreamBase : CameraSoundStreamBase
{
    protected Int32 ChannelIndex;

    protected MotionAreaManager Detector;

    public MotionDetectingStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    /// <summary>
    /// Monitoring starts before the RTSP connection, and it stays started even if the base connect
    /// returns false.
    /// </summary>
    protected override bool Connect(System.Threading.CancellationToken b)
    {
        if (conParams.IsCamMDEnabled)
        {
            Detector = new MotionAreaManager(base.OnMotionAreas, base.OnMotionEnded, Credentials2, String.Format("{0}:{1}", host, ChannelIndex));
            Detector.StartMonitoring();
        }

        return base.Connect(b);
    }

    /// <summary>
    /// Monitoring stops before the stream is closed; the null check covers a disconnect without an
    /// earlier connect.
    /// </summary>
    protected override void Disconnect()
    {
        if (conParams.IsCamMDEnabled && Detector != null)
        {
            Detector.StopMonitoring();
        }

        base.Disconnect();
    }

    protected override void OnMetadataReceived(byte[] b)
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
    /// Outgoing sound goes through the current RTSP client, so it needs an open connection.
    /// </summary>
    protected override void OnSoundFrame(RawSoundFrame b)
    {
        RtspStream.PushSoundFrame(b);
    }
}
