/*
 * Reads an MJPEG HTTP response frame by frame and passes each JPEG image on as a raw video frame.
 * ReadFrames loops on the parser until it returns null, and then throws to end the read.
 * ProcessFrame forwards only data that starts with the JPEG start-of-image marker and drops
 * everything else without error.
 */
using Basic.Device.CameraService;
using Basic.Utils.Web;
using Basic.Deprecated;
using mjpeg;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;

public abstract class MjpegSubStreamProvider : HttpFrameProviderBase
{
    public MjpegSubStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override void ReadFrames()
    {
        // The parser wraps the response stream, so the base class must have opened ResponseStream
        // before this runs.
        MjpegParser httpParser = new MjpegParser(this.ResponseStream);
        while (true)
        {
            byte[] content = httpParser.ReadFrame();
            if (content == null)
            {
                throw new SubStreamException("Парсер возвратил пустой массив.");
            }
            this.ProcessFrame(content);
        }
    }

    private void ProcessFrame(byte[] b)
    {
        if (b == null || b.Length == 0)
        {
            return;
        }

        // 0xFF 0xD8 is the JPEG start-of-image marker, so data that does not begin with it is
        // discarded.
        if (b[0] == (byte)0xff && b[1] == (byte)0xd8)
        {
            RawMJPEGFrame rf = new RawMJPEGFrame();
            // The frame is initialized by the shared helper before its data is attached and it is
            // raised to listeners.
            FrameProviderBase2.InitializeFrame(rf);

            rf.UndecodedRefData = ReferencedBytes.CreateReferencedBytesFrom(b);

            base.OnVideoFrameReceived(rf);
        }
    }
}
