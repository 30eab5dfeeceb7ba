/*
 * Pulls MJPEG frames over HTTP by repeatedly requesting a multipart JPEG path and handing each
 * response to a decoder, which pushes the frames to the base stream. OpenStream creates the
 * decoder and hooks its FrameReceived to PushFrame, so it must run before PlaybackLoop submits
 * data.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Exceptions;
using System.Net;
using System.Threading;

/// <summary>
/// Класс, отвечающий за получение кадров MJPEG по HTTP.
/// </summary>
internal class MjpegStream2 : CameraStreamBase
{
    private readonly int _RequestKey;
    private VideoStreamDecoder _FrameSource;
    private readonly HttpDownloader _Downloader = new HttpDownloader();

    public MjpegStream2(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        // A random key per instance goes into the request query, so two streams of the same camera
        // send different keys.
        _RequestKey = RandomSource.NextRandom(0, int.MaxValue);
    }

    protected override bool OpenStream(CancellationToken cancelToken)
    {
        _FrameSource = new VideoStreamDecoder(memoryManager);
        _FrameSource.FrameReceived += PushFrame;
        return true;
    }

    protected override void ClearSources()
    {
    }

    protected override void PlaybackLoop(CancellationToken cancelToken)
    {
        // Built once per loop run, so every request in the loop reuses the same key.
        string requestPath = string.Format("/jpgmulreq/1/image.jpg?key={0}&lq=", _RequestKey);
        RequestSettings request = new RequestSettings(ConParams, requestPath);
        request.SetUseCredentials(true);
        // Each pass sends a new request; the loop ends once isRunning is true or cancellation is
        // requested.
        while (!isRunning && !cancelToken.IsCancellationRequested)
        {
            WebRequest webRequest = WebRequestFactory.CreateGetRequest(request);
            ByteDataChunk data = null;
            try
            {
                data = _Downloader.Download(webRequest);
            }
            catch (HttpFileDownloaderException ex)
            {
                WebException webException = ex.InnerException as WebException;
                // Only a 503 response is absorbed: data stays null, nothing is submitted and the
                // next pass retries. Any other download failure propagates out of the loop.
                if (webException == null || WebExceptionExtensions.GetHttpStatusCode(webException) != HttpStatusCode.ServiceUnavailable)
                {
                    throw;
                }
            }
            if (data != null)
            {
                _FrameSource.Submit(data, true, _FrameBuffer);
            }
        }
    }

    /// <summary>
    /// The codec marker holds no data, so every MjpegStream2 instance passes the same one to Submit; each
    /// instance's own decoder makes its frames.
    /// </summary>
    private static readonly PlainVideoCodec _FrameBuffer = new PlainVideoCodec();
}
