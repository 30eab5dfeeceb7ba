/*
 * Base for HTTP MJPEG sources that reads frames from ResponseStream in a loop and delivers those
 * starting with 0xFF 0xD8.
 */
using Gardalor.Frames.Video;
using Basic.Config;
using Basic.Device.CameraService;
using Basic.Frames;
using Basic.Frames.Container;
using Basic.Frames.Video;
using Basic.GizmoClient;
using Basic.RealTimeFrameProviding;
using Basic.Utils.Network;
using System.Net.Sockets;
using System.Threading;

public abstract class MjpegFrameStreamBase : HttpFrameStreamBase
{
    public MjpegFrameStreamBase(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override void ReadFrames(CancellationToken token)
    {
        HeaderFrameReader parser = new HeaderFrameReader(ResponseStream);

        while (!token.IsCancellationRequested)
        {
            byte[] data = parser.ReadFrame();

            if (data == null || data.Length == 0)
            {
                // A null or empty read throws SubStreamException and ends reading.
                throw new SubStreamException("Aviosys_Mjpeg_SubStream. Парсер возвратил пустой массив.");
            }

            // Other data is skipped; a matching frame is published before its bytes are attached
            // and is then delivered.
            if (data[0] == 0xFF && data[1] == 0xD8)
            {
                RawMJPEGFrame frame = new RawMJPEGFrame();
                PublishRawFrame(frame);

                frame.UndecodedRefData = ReferencedBytesFactory.CreateReferencedBytesFrom(data);

                DeliverFrame(frame);
            }
        }
    }
}
