/*
 * Streams from a camera through CameraSourceBase. Unlike MjpegSourceBase, it cuts each received
 * video buffer at MPEG4 frame start markers and passes each piece to FrameWriter2 instead of
 * building frame objects. Audio becomes 8000 Hz, 16-bit, mono PCM frames, as it does there.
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

public abstract class SplittingSourceBase : CameraSourceBase
{
    protected CameraStream stream;


    public SplittingSourceBase(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}		

    protected override bool _PreStart(CancellationToken cancellationToken)
	{
		// The base start runs first. Its return value is not used, so success depends only on
		// Connect.
		base._PreStart(cancellationToken);

        stream = conParams.IsSoundOn 
            ? new CameraStream(CameraCredentials, _camIP, controlPort, conParams.IsNarrow, B2StreamType.Both, "1", conParams.IsIpv6Enabled)
            : new CameraStream(CameraCredentials, _camIP, controlPort, conParams.IsNarrow, B2StreamType.Video, "1", conParams.IsIpv6Enabled);
		
        return stream.Connect();
	}

	protected override void Disconnect()
	{
	    try
	    {
            if (stream != null)
            {
                stream.Disconnect();
                stream = null;
            }
	    }
	    catch (Exception)
	    {
	        // The field is cleared before rethrowing, so no half-closed stream is kept.
	        stream = null;
	        throw;
	    }
	}

    protected override void _Grab(CancellationToken cancellationToken)
    {
        stream.GetAVMedia(ReceiveVideo, ReceiveSound, cancellationToken);
            
    }

    private void ReceiveVideo(byte[] background)
    {
        if (background == null || background.Length == 0) return;

        // Splits the buffer at the positions of the MPEG4 frame start bytes, so one buffer can
        // yield several pieces.
        var frames = ByteArrayList.GetFrameStartPositions(background, FrameFormatHelper.GetFrameStartBytes(VideoStreamFormats.MPEG4));
        foreach (var frame in frames)
        {
            if (frame == null || frame.Length <= 0) continue;
            // RecordPointerVideo is passed by ref, so the writer's updates carry over to the next
            // piece and the next buffer within the same StreamingSession.
            FrameWriter2.Process(frame, 0, frame.Length, StreamingSession, ref RecordPointerVideo);
        }
    }

    private void ReceiveSound(byte[] background)
    {
        if (background == null || background.Length == 0) return;

        if (!conParams.IsSoundOn)
        {
            return;
        }

        var frame = new RawPCMFrame(ByteRefFactory.CreateReferencedBytesFrom(background), 8000, 16, 1, Gardalor.Frames.Sound.GBitOrder.LittleEndian);
        // The same property helper that MjpegSourceBase calls unqualified is reached here through
        // its declaring type.
        AlRealTimeFrameProvider_PureJSonTransfer.FillRawFrameProps(frame);

        AddSoundFrame(frame);
    }
}
