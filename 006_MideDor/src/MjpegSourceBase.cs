/*
 * Shared streaming logic for camera sources. _PreStart starts a new session and opens a
 * CameraStream, and _Grab then feeds it callbacks that turn JPEG chunks into MJPEG frames and
 * audio chunks into PCM frames. It reads _camIP and controlPort as they stand, so a subclass must
 * set them before calling this _PreStart, as ConfiguredCamera does.
 */
using System;
using System.Threading;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using MideDor.DevCon.Melradex.Cameras.Melradex.Models.Melradex_IPMCam.Video;

public abstract class MjpegSourceBase:AlRealTimeFrameProvider_PureJSonTransfer
{
    protected CameraStream stream;

    public MjpegSourceBase(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}		


    protected override bool _PreStart(CancellationToken cancellationToken)
    {
        // Every start gets new session GUIDs and resets both record pointers to 0.
        StreamingSession = Guid.NewGuid();
        RecordPointerVideo = 0;
        AudioSessionId = Guid.NewGuid();
        RecordPointerSound = 0;

        // Audio is requested from the camera only when sound is on: the stream type is Both in
        // that case and Video otherwise.
        stream = conParams.IsSoundOn
                       ? new CameraStream(CameraCredentials, _camIP, controlPort,
                                                    conParams.IsNarrow, B2StreamType.Both, "4", conParams.IsIpv6Enabled)
                       : new CameraStream(CameraCredentials, _camIP, controlPort,
                                                    conParams.IsNarrow, B2StreamType.Video, "4", conParams.IsIpv6Enabled);

        return stream.Connect();
    }

    protected override void Disconnect()
    {
        try
        {
            if (stream == null) return;
            stream.Disconnect();
            stream = null;
        }
        catch (Exception)
        {
            // The field is cleared before rethrowing, so a failed disconnect leaves no old stream
            // behind for a later Disconnect or _PreStart.
            stream = null;
            throw;
        }
    }

    protected override void _Grab(CancellationToken cancellationToken)
    {
        // The stream is created only in _PreStart, so _PreStart must have run first.
        stream.GetAVMedia(ReceiveVideo, ReceiveSound, cancellationToken);

    }

    private void ReceiveVideo(byte[] background)
    {
        if (background == null || background.Length == 0) return;

        // 0xFF 0xD8 is the JPEG start-of-image marker, and chunks without it are dropped.
        if (background[0] == 0xFF && background[1] == 0xD8)
        {
            var frame = new RawMJPEGFrame();
            FillRawFrameProps(frame);

            frame.UndecodedRefData = ByteRefFactory.CreateReferencedBytesFrom(background);
            AddVideoFrame(frame);
        }
    }

    private void ReceiveSound(byte[] background)
    {
        if (background == null || background.Length == 0) return;

        if (!conParams.IsSoundOn)
        {
            return;
        }

        // Audio is wrapped as 8000 Hz, 16-bit, mono, little-endian PCM.
        var frame = new RawPCMFrame(ByteRefFactory.CreateReferencedBytesFrom(background), 8000, 16, 1, Gardalor.Frames.Sound.GBitOrder.LittleEndian);
        FillRawFrameProps(frame);

        AddSoundFrame(frame);
    }
}
