/*
 * Logs in to the camera's web interface for a session ID, then repeatedly downloads from the
 * "/jpeg" endpoint with that ID in a cookie and hands each response to a decoder whose
 * FrameReceived event pushes frames onward. OpenStream must succeed before PlaybackLoop runs,
 * because it sets both the cookie and the decoder that OnReceiving uses. A pacer sits between
 * requests, and a 503 reply is skipped so the loop simply tries again.
 */
using System.Net;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
// The Omny web interface's login (PHPSESSID) is the built SessionAuthenticator.
using OmnyUriOptionsClient = SessionAuthenticator;

/// <summary>
/// Mjpeg поток с авторизацией по идентификатору сессии.
/// </summary>
internal class MjpegVideoStream : CameraStreamBase
{
    /// <summary>
    /// Interval given to the pacer that PlaybackLoop waits on after each request.
    /// </summary>
    private const int pacerInterval = 66;

    /// <summary>
    /// Built once in the constructor with credentials enabled, then reused for every request.
    /// </summary>
    private readonly RequestSettings mainHandlerUri;
    /// <summary>
    /// Session ID written by OpenStream's login and sent as PHPSESSID on each request; null until
    /// then.
    /// </summary>
    private string cookie;
    /// <summary>
    /// Created only after a successful login; FrameReceived is wired to PushFrame, so decoded
    /// frames leave through the base class.
    /// </summary>
    private VideoStreamDecoder mpegSource;
    private readonly HttpDownloader stream = new HttpDownloader();
    private readonly PlainVideoCodec interpreter = new PlainVideoCodec();

    public MjpegVideoStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        var uri = new RequestSettings(conParams, "/jpeg");
        uri.SetUseCredentials(true);
        mainHandlerUri = uri;
    }

    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        var optionsClient = new OmnyUriOptionsClient(conParams);
        // TryLogin writes the session ID straight into the field, so a later OpenStream replaces
        // it.
        var isCookieReceived = optionsClient.TryLogin(out this.cookie);
        if (!isCookieReceived)
        {
            ErrorLogger.LogError("Failed to get authorized session ID");
            return false;
        }

        // The decoder is created only on this path, so a failed login returns false without one.
        this.mpegSource = new VideoStreamDecoder(memoryManager);
        this.mpegSource.FrameReceived += PushFrame;
        return true;
    }

    protected override void PlaybackLoop(CancellationToken cancellationToken)
    {
        // Created once outside the loop, so its timing carries from one request to the next.
        var download = new FramePacer2(pacerInterval);
        while (!this.isRunning && !cancellationToken.IsCancellationRequested)
        {
            // A new request is needed on each pass because a WebRequest instance cannot be sent
            // twice.
            var request = WebRequestFactory.CreateGetRequest(this.mainHandlerUri);
            // The PHPSESSID value is the session ID obtained in OpenStream.
            request.Headers.Add(HttpRequestHeader.Cookie, string.Format(@"mjpeg_opts=0; vidfmt=mjpeg; PHPSESSID={0}", cookie));
            this.OnReceiving(request);
            download.WaitIfNeeded();
        }
    }

    protected override void ClearSources()
    {
    }

    private void OnReceiving(WebRequest httpRequest)
    {
        try
        {
            var response = this.stream.Download(httpRequest);
            if (response != null)
            {
                // A null response is skipped, so nothing reaches the decoder on that pass.
                this.mpegSource.Submit(response, true, this.interpreter);
            }
        }
        catch (Basic.Exceptions.HttpFileDownloaderException e)
        {
            // A 503 wrapped in the download exception is swallowed, and the loop retries on its
            // next pass. Any other failure, including one with no WebException inside, is rethrown
            // out of PlaybackLoop.
            var webEx = e.InnerException as WebException;
            if (webEx != null && WebExceptionExtensions.GetHttpStatusCode(webEx) == HttpStatusCode.ServiceUnavailable)
            {
                return;
            }

            throw;
        }
    }
}
