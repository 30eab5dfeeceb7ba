using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Exceptions;
using System.Net;
using System.Threading;

/// <summary>
/// Класс, отвечающий за получение кадров MJPEG по HTTP.
/// </summary>
internal class MjpegStream2 : FrameProviderBase7
{
    private readonly int _RequestKey;
    private VideoFrameSource _FrameSource;
    private readonly HttpDownloader _Downloader = new HttpDownloader();

    public MjpegStream2(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        // A random key makes each stream instance request its own picture sequence.
        _RequestKey = RandomSource.Next(0, int.MaxValue);
    }

    protected override bool TryStart(CancellationToken cancelToken)
    {
        _FrameSource = new VideoFrameSource(ReferencedBytesFactory);
        _FrameSource.FrameReady += _ProcessRawFrame;
        return true;
    }

    protected override void StopCore()
    {
    }

    protected override void RunLoop(CancellationToken cancelToken)
    {
        // The request path stays the same for the whole run, so every request uses the same key.
        string requestPath = string.Format("/jpgmulreq/1/image.jpg?key={0}&lq=", _RequestKey);
        CgiRequest2 request = new CgiRequest2(ConParams, requestPath);
        request.SetUseCredentials(true);
        while (!_IsClosingSignaled && !cancelToken.IsCancellationRequested)
        {
            WebRequest webRequest = WebRequestFactory.CreateWebRequest(request);
            ByteDataChunk data = null;
            try
            {
                data = _Downloader.Download(webRequest);
            }
            catch (HttpFileDownloaderException ex)
            {
                WebException webException = ex.InnerException as WebException;
                // A 503 response is skipped and the request is sent again; any other failure ends
                // the loop by rethrowing.
                if (webException == null || HttpStatusHelper.GetStatusCode(webException) != HttpStatusCode.ServiceUnavailable)
                {
                    // With a 503 the loop retries at once, without any pause between requests.
                    throw;
                }
            }
            if (data != null)
            {
                _FrameSource.ProcessData(data, true, _FrameBuffer);
            }
        }
    }

    /// <summary>
    /// This buffer is static, so every MjpegStream2 instance passes the same one to ProcessData.
    /// </summary>
    private static readonly FrameBuffer6 _FrameBuffer = new FrameBuffer6();
}
