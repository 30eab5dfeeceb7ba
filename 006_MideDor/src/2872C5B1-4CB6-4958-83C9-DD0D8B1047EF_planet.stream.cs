/*
 * Pulls single JPEG images from a camera by repeated HTTP requests and pushes each one out as a
 * frame. OpenStream reads the frame rate through the rate reader. It must run before PlaybackLoop,
 * which divides by that rate. Each loop pass builds a fresh request to /goform/video2 with Basic
 * authentication and downloads it. The bytes go to a frame source whose FrameReceived event
 * forwards frames to PushFrame, and then the pacer waits to hold the rate.
 */
using System;
using System.Threading;

using System.Net;


using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Video;

using Gardalor.Logging;

using Basic.Net;
using Basic.Exceptions;
using Basic.Data;
using FrameProviderBase7 = LegacyFrameProvider;
using FrameBuffer6 = PlainVideoCodec;
using FrameRateReader = ProlineService;

internal class HttpJpegFrameProvider:FrameProviderBase7
{
    readonly FrameBuffer6 frameBuffer = new FrameBuffer6();

    private const int MillisecondsPerSecond = 1000;
    int frameRate;

    readonly FrameRateReader frameRateReader;

    readonly HttpDownloader 
        downloader
    = new HttpDownloader()
    ;

    public HttpJpegFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        frameRateReader = new FrameRateReader(conParams,new CgiWebClient(false));
    }

    protected override bool OpenStream(System.Threading.CancellationToken b)
    {
        frameRate=frameRateReader.ReadFrameRate();

        return true;
    }

    protected override void ClearSources()
    {
    }

    protected override void PlaybackLoop(System.Threading.CancellationToken b)
    {
        VideoFrameSource headerStream = new VideoFrameSource(ReferencedBytesFactory);
        
        headerStream.FrameReceived += new Action<Gardalor.Frames.Video.RawVideoFrame>(base.PushFrame);

        CgiRequest2 dataReq = new CgiRequest2(base.ConParams, "/goform/video2");
        dataReq.SetAuthenticationType(WebRequestAuthenticationType.Basic);

        // Integer milliseconds between requests: a rate of 25 gives 40, and a rate of 3 gives 333.
        // A rate of zero makes this division throw.
        int waitMs = MillisecondsPerSecond / frameRate;

        FramePacer2 sleeper = new FramePacer2(waitMs);
        while (!isRunning && !b.IsCancellationRequested)
        {
            WebRequest req = WebRequestFactory.CreateWebRequest(dataReq);

            ByteDataChunk chunk = null;

            try
            {
                chunk = downloader.Download(req);
            }
            catch (HttpFileDownloaderException ex)
            {
                // An HTTP 503 from the camera is absorbed, so the loop just waits and tries again.
                // Any other download failure is rethrown and ends the loop, including one with no
                // WebException inside.
                WebException wex = ex.InnerException as System.Net.WebException;
                bool serviceUnavailable = false;
                if(wex!=null)
                {
                    HttpStatusCode? httpRes = WebExceptionExtensions.GetHttpStatusCode(wex);
                    serviceUnavailable = httpRes == HttpStatusCode.ServiceUnavailable;
                }

                if (!serviceUnavailable)
                    throw;
            }
            if(chunk!=null)
            {
                headerStream.Submit(chunk, true, frameBuffer);
            }
            sleeper.WaitIfNeeded();
        }
    }
}
