/*
 * Reads an HTTP camera stream as a series of header-delimited bodies and publishes each JPEG body
 * as a raw MJPEG frame. PlaybackLoop wraps the inherited stream in a reader. It takes one body per
 * pass until the token is cancelled and hands each body to ProcessImage.
 */
using System.Threading;
using NetworkStream = System.Net.Sockets.NetworkStream;
using RawFrame = Gardalor.Frames.RawFrame;
using RawMJPEGFrame = Gardalor.Frames.Video.RawMJPEGFrame;
using ConnectionParameters = Gardalor.RealTimeFrameProviding.ConnectionParameters;
using SubStreamParameters = Gardalor.RealTimeFrameProviding.SubStreamParameters;
using NetworkCredential = System.Net.NetworkCredential;
using SubStreamException = Basic.Device.CameraService.SubStreamException;

public abstract class MjpegStreamBase7 : LegacyHttpCameraStream
{
    public MjpegStreamBase7(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        HeaderedBodyReader reader = new HeaderedBodyReader(stream);

        while (!token.IsCancellationRequested)
        {
            byte[] part = reader.TakeFrame();
            if (part == null)
            {
                // A null body ends playback with an exception instead of a quiet stop.
                throw new SubStreamException("Парсер возвратил пустой массив.");
            }
            ProcessImage(part);
        }
    }

    private void ProcessImage(byte[] image)
    {
        // Null or empty bodies return at once. Bodies that do not start with the JPEG
        // start-of-image bytes FF D8 are also dropped, without error.
        if (image == null || image.Length == 0)
            return;

        //SOI (start of image)
        if (image.Length >= 2 && image[0] == 0xFF && image[1] == 0xD8)
        {
            RawMJPEGFrame MJPEGFrame = new RawMJPEGFrame();
            // The frame goes to PublishRawFrame before its data is attached. PushFrame then
            // delivers it with the body wrapped by the memory manager.
            FrameProviderBase3.PublishRawFrame(MJPEGFrame);
            MJPEGFrame.UndecodedRefData = memoryManager.CreateReferencedBytesFrom(image);
            PushFrame(MJPEGFrame);
        }
    }
}
