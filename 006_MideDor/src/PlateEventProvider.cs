/*
 * Turns camera plate recognition into analyst events. OpenStream checks the ITC capability, picks
 * a detector based on whether the Traffic capability answers, and subscribes to its events.
 * PlaybackLoop initializes that detector and polls it in rounds, pacing each round and logging
 * failures at a limited rate so that one bad reply doesn't end the loop. ClearSources unsubscribes
 * and stops the detector.
 */
using System;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.Http;

internal class PlateEventProvider : CameraStreamBase
{
    private PlateDetectorBase _detector;
    private readonly CgiCommandExecutor _executor = CgiCommandExecutorFactory.Create();
    private readonly FramePacer2 _pacer = new FramePacer2(500);
    private readonly RateLimitedLogger _errorLogger = new RateLimitedLogger(10000, false);

    public PlateEventProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken token)
    {
        bool isSupported = IsVehicleDetectionSupported();
        if (!isSupported)
        {
            ErrorLogger.LogError("Can not start receiving plates events. Camera does not support vehicle detection.");
            return false;
        }

        // PlaybackLoop and ClearSources both work on the detector assigned here.
        _detector = CreateDetector();
        _detector.PlateFound += SendCameraBuiltInAnalystEvent;
        return true;
    }

    protected override void ClearSources()
    {
        _detector.PlateFound -= SendCameraBuiltInAnalystEvent;
        _detector.Stop();
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        // A failed initialization, such as an unrecognized picture directory, ends playback before
        // any polling.
        if (!_detector.Initialize())
        {
            return;
        }

        while (!token.IsCancellationRequested && !isRunning)
        {
            try
            {
                _detector.ProcessPlates(token);
                _pacer.WaitIfNeeded();
            }
            catch (Exception ex)
            {
                _errorLogger.ThrottledException("Plates requesting loop.", ex, "Error while processing plates recognition data.", false);
            }
        }
    }

    /// <summary>
    /// Virtual, like the capability check, so a subclass can choose the detector without querying
    /// the camera.
    /// </summary>
    protected virtual PlateDetectorBase CreateDetector()
    {
        bool isTrafficSupported = IsTrafficSupported();
        if (isTrafficSupported)
        {
            return new PictureDirectoryPlateDetector(conParams, credentials);
        }

        return new PlateRecognitionProvider(conParams, credentials);
    }

    protected virtual bool IsVehicleDetectionSupported()
    {
        string response = HttpRequestExecutor.ExecuteGetRequest(_executor, conParams, "/ISAPI/ITC/capability");
        return ItcCapabilityParser.IsVehicleDetectionSupported(response);
    }

    private bool IsTrafficSupported()
    {
        string response = HttpRequestExecutor.ExecuteGetRequest(_executor, conParams, "/ISAPI/Traffic/capabilities");
        // A reply that exists and doesn't mention ResponseStatus counts as support; a null reply,
        // or one that mentions it, selects PlateRecognitionProvider.
        if (response != null && !response.Contains("ResponseStatus"))
        {
            return true;
        }
        Logger.WriteInfo("Camera does not support ISAPI/Traffic. Use ISAPI/ITC");
        return false;
    }
}
