/*
 * Base class for HTTP sub-streams that split the response stream into JPEG images and push each
 * one as a raw MJPEG frame until cancellation is requested. Subclasses only prepare the
 * connection.
 */
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Audio;
using Gardalor.Frames.Video;

using System.Threading;
using System.Net.Sockets;
using Basic.Utils.Network;

using Basic.Device.CameraService;

using MideDor.DevCon.Aviosys.Basic.Parser;

public abstract class MjpegSubStreamBase4 : HttpSubStream
{
    public MjpegSubStreamBase4(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams) { }

    protected override void ReadStream(CancellationToken stopProcess)
    {
        // Маркеры начала и конца последовательности пакетов, составляющих JPEG-картинку
        byte[] startMarker = new byte[] { 255, 216 };
        // The bytes 0xFF 0xD8 and 0xFF 0xD9 are the JPEG start-of-image and end-of-image markers.
        byte[] endMarker = new byte[] { 255, 217 };

        BorderFrameReader4 frameReader = new BorderFrameReader4(ResponseStream, startMarker, endMarker, IncomingBorder.Both);

        // Cancellation is checked once per frame, so a ReadFrame call that has not yet returned
        // delays stopping.
        while (!stopProcess.IsCancellationRequested)
        {
            byte[] imageBuf = frameReader.ReadFrame();

            // A null or empty frame is not skipped: it ends reading with an exception.
            if (imageBuf == null || imageBuf.Length == 0)
            {
                throw new SubStreamException("IQinVision_Mjpeg_SubStream. Парсер возвратил пустой массив.");
            }

            ReceiveImage(imageBuf);
        }
    }
    private void ReceiveImage(byte[] imageBuf)
    {

        // Frames that do not begin with the start-of-image bytes are dropped without any error.
        if (imageBuf[0] == 255 && imageBuf[1] == 216)
        {
            RawMJPEGFrame frm = new RawMJPEGFrame();
            FrameProviderBase3.PublishRawFrame(frm);
            frm.UndecodedRefData = ReferencedBytesFactory.CreateReferencedBytesFrom(imageBuf);
            PushRawFrame(frm);
        }
    }
}
