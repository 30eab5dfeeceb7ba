/*
 * Polls a camera's road AI app over HTTP for plate events and forwards each one as a built-in
 * analyst event. OpenStream first checks the app's status reply and creates a fresh parser, which
 * PlaybackLoop then uses. Each request asks for data since the time the previous request was sent,
 * starting one second back. The loop ends on cancellation, while isRunning is true, or on an empty
 * reply; any exception is logged and rethrown.
 */
using System;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.PlateRecognition;

internal class PlateRecognitionStream : FrameProviderBase2
{
    private PlateEventParser _plateEventParser;
    /// <summary>
    /// One executor is created per stream and reused for every request.
    /// </summary>
    private readonly CgiCommandExecutor _commandExecutor = CgiCommandExecutorFactory.Create();

    public PlateRecognitionStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        if (!IsRoadAiAppRunning())
        {
            Logger.Warn("Can not start receiving plates events. Camera does not support or not running WisenetRoadAI app.");
            return false;
        }

        // A new parser per open resets its time mark to now, so reopening skips events from before
        // it.
        _plateEventParser = new PlateEventParser();

        return true;
    }

    /// <summary>
    /// Не используем, т.к. задача pull
    /// </summary>
    protected override void ClearSources()
    {
    }

    protected override void PlaybackLoop(CancellationToken cancellationToken)
    {
        // The first window starts one second back; the parser still drops anything older than its
        // own creation time.
        long lastRequestTimestamp = UnixTimeConverter.ToUnixSeconds(DateTime.UtcNow.AddSeconds(-1));
        while (!cancellationToken.IsCancellationRequested && !isRunning)
        {
            try
            {
                string request = $"<GetSDK_APP_DATA><AppName>WisenetRoadAI</AppName><Data>TS:{lastRequestTimestamp}</Data></GetSDK_APP_DATA>";
                // The next window's start is taken before this request is sent, so events arriving
                // while it runs fall into the next window, and any overlap is removed by the
                // parser's mark.
                lastRequestTimestamp = UnixTimeConverter.ToUnixSeconds(DateTime.UtcNow);
                string response = HttpRequestExecutor.ExecutePostRequest(_commandExecutor, base.ConParams, "/cgi-bin/stw.cgi", request);
                if (string.IsNullOrEmpty(response))
                {
                    Logger.Warn("Error when requesting events.");
                    // A null or empty reply ends polling instead of retrying.
                    break;
                }

                var plateEvents = _plateEventParser.ParseEvents(response);
                foreach (var plateEvent in plateEvents)
                {
                    base.SendCameraBuiltInAnalystEvent(plateEvent);
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "Error when processing a message from the device.");
                // Rethrowing after logging lets the caller of PlaybackLoop see the failure.
                throw;
            }
        }
    }

    private bool IsRoadAiAppRunning()
    {
        string response = HttpRequestExecutor.ExecuteGetRequest(_commandExecutor, base.ConParams, "/stw-cgi/opensdk.cgi?msubmenu=apps&action=view");

        if (string.IsNullOrEmpty(response))
        {
            return false;
        }

        // The app counts as running only if this exact substring appears in the reply.
        bool isRunning = response.Contains("WisenetRoadAI.Status=Running");
        return isRunning;
    }
}
