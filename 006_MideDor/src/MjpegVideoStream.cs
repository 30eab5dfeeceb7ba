using System.Net;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;

/// <summary>
/// Mjpeg поток с авторизацией по идентификатору сессии.
/// </summary>
internal class MjpegVideoStream : FrameProviderBase7
{
    /// <summary>
    /// Minimum spacing in milliseconds between frame requests, applied through FramePacer2 after
    /// each request, so at most about 15 frames per second (1000 / 66).
    /// </summary>
    private const int pacerInterval = 66;

    private readonly CgiRequest2 mainHandlerUri;
    private string cookie;
    private VideoFrameSource mpegSource;
    private readonly HttpDownloader stream = new HttpDownloader();
    private readonly FrameBuffer6 interpreter = new FrameBuffer6();

    public MjpegVideoStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        var uri = new CgiRequest2(conParams, "/jpeg");
        uri.SetIncludeLogin(true);
        mainHandlerUri = uri;
    }

    protected override bool BeginStreaming(CancellationToken cancellationToken)
    {
        var optionsClient = new OmnyUriOptionsClient(conParams);
        // The session ID is fetched once per streaming start; without it every frame request would
        // be unauthenticated, so streaming is refused.
        var isCookieReceived = optionsClient.TryLogin(out this.cookie);
        if (!isCookieReceived)
        {
            Logger.LogError("Failed to get authorized session ID");
            return false;
        }

        this.mpegSource = new VideoFrameSource(ReferencedBytesFactory);
        // Frames parsed from each response reach the base provider through this handler; it is
        // attached once per start.
        this.mpegSource.FrameReceiving += base.OnFrameReceived;
        return true;
    }

    protected override void ReadFrames(CancellationToken cancellationToken)
    {
        var download = new FramePacer2(pacerInterval);
        // Each pass sends one HTTP request for a single frame, so the session cookie has to go on
        // every request.
        while (!this.IsStopped && !cancellationToken.IsCancellationRequested)
        {
            var request = WebRequestFactory.CreateWebRequest(this.mainHandlerUri);
            // The PHPSESSID value is the session ID obtained in BeginStreaming.
            request.Headers.Add(HttpRequestHeader.Cookie, string.Format(@"mjpeg_opts=0; vidfmt=mjpeg; PHPSESSID={0}", cookie));
            this.OnReceiving(request);
            download.DelayProcess();
        }
    }

    protected override void CloseStream()
    {
    }

    private void OnReceiving(WebRequest httpRequest)
    {
        try
        {
            var response = this.stream.Receive(httpRequest);
            if (response != null)
            {
                this.mpegSource.ProcessPacket(response, true, this.interpreter);
            }
        }
        catch (Basic.Exceptions.HttpFileDownloaderException e)
        {
            var webEx = e.InnerException as WebException;
            // A 503 reply skips only this frame, and the loop retries after the pacer delay; any
            // other download failure is rethrown and ends reading.
            if (webEx != null && HttpStatusHelper.GetHttpStatusCode(webEx) == HttpStatusCode.ServiceUnavailable)
            {
                return;
            }

            throw;
        }
    }
}
