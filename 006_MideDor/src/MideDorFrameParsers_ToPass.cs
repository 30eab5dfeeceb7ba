/*
 * Provides the stream readers that the plugins map to sub-streams. MjpegStreamBase3 reads a
 * multipart HTTP response frame by frame and passes each JPEG frame on. MjpegCgiStream points that
 * reader at the camera's MJPEG CGI path. MediaSavStream chooses an audio or video path for
 * AudioVideoStreamProvider. Each OpenStream sets the host, port and path fields before calling the
 * base open.
 */
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.CameraService;
using Basic.Utils.Network;
using System.Net;
using System.Threading;

public abstract class MjpegStreamBase3 : HttpStreamProvider2
{
    public MjpegStreamBase3(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    { }

    /// <summary>
    /// Reads one frame per pass until cancellation. A null or empty frame throws
    /// SubStreamException, which ends playback instead of looping on an exhausted stream.
    /// </summary>
    protected override void PlaybackLoop(CancellationToken ct)
    {

        var fp = new MultipartFrameReader3(ResponseStream);
        while (!ct.IsCancellationRequested)
        {
            byte[] frameBytes = fp.ReadFrame();

            if ((frameBytes == null) || (frameBytes.Length == 0))
            {
                throw new SubStreamException("Linksys_Mjpeg_SubStream. Парсер возвратил пустой массив.");
            }
            ReceiveFrameBytes(frameBytes);

        }

    }

    private void ReceiveFrameBytes(byte[] frameBytes)
    {
        if ((frameBytes == null) || (frameBytes.Length == 0))
        {
            return;
        }
        // A frame is kept only if it begins with the JPEG start-of-image marker 0xFF 0xD8.
        // Anything else is dropped without an error.
        bool isJpeg = frameBytes[0] == 0xFF && frameBytes[1] == 0xD8;
        if (isJpeg)
        {
            var frame = new RawMJPEGFrame();
            // PublishRawFrame only stamps the frame's time; PushFrame then hands the frame on with
            // its data attached.
            FrameProviderBase3.PublishRawFrame(frame);
            frame.UndecodedRefData = ReferencedBytesFactory.CreateReferencedBytesFrom(frameBytes);
            PushFrame(frame);
        }
    }
}

public class MjpegCgiStream : MjpegStreamBase3
{
    public MjpegCgiStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    { }

    protected override bool OpenStream(CancellationToken ct)
    {
        // The whole address and "80" are passed as fallbacks for host and port. int.Parse throws
        // if the port part is not numeric.
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        Path2 = "/img/mjpeg.cgi?Speed=30";
        ContentBase = $"http://{host}:{port}{Path2}";
        return base.OpenStream(ct);

    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var credential = new NetworkCredential(conParams.Login, conParams.Password);
        string host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
    }

    protected string GetCustomHeaders()
    {
        return null;
    }



    protected string GetCustomBody()
    {
        return null;
    }

 
}



public class MediaSavStream : AudioVideoStreamProvider
{
    public MediaSavStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    { }

    protected override bool OpenStream(CancellationToken ct)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        const string VIDEO_URL = "/img/video.sav";
        const string AUDIO_URL = "/img/media.sav";

        // The media.sav path is requested when IsSoundOn is set, otherwise video.sav. Unlike
        // MjpegCgiStream, no ContentBase is set here.
        string url = conParams.IsSoundOn ? AUDIO_URL : VIDEO_URL;

        Path2 = url;
        return base.OpenStream(ct);

    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var credential = new NetworkCredential(conParams.Login, conParams.Password);
        string host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
    }

    protected string GetCustomHeaders()
    {
        return null;
    }



    protected string GetCustomBody()
    {
        return null;
    }
  
}
