using System;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.Http;

/// <summary>
/// Polls the camera for plate events about every 500 ms and passes them on as analyst events.
/// </summary>
internal class PlateEventProvider : FrameProviderBase7
{
    private PlateDetectorBase _detector;
    private readonly CgiCommandExecutor _executor = CgiCommandExecutorFactory.Create();
    private readonly FramePacer2 _pacer = new FramePacer2(500);
    private readonly ErrorLogger _errorLogger = new ErrorLogger(10000, false);

    public PlateEventProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool StartReceiving(CancellationToken token)
    {
        bool isSupported = IsVehicleDetectionSupported();
        if (!isSupported)
        {
            Logger.LogError("Can not start receiving plates events. Camera does not support vehicle detection.");
            return false;
        }

        // The detector type is chosen once per start from the camera's capabilities.
        _detector = CreateDetector();
        _detector.PlateFound += SendCameraBuiltInAnalystEvent;
        return true;
    }

    protected override void StopReceiving()
    {
        _detector.PlateFound -= SendCameraBuiltInAnalystEvent;
        _detector.Stop();
    }

    protected override void ReceivingLoop(CancellationToken token)
    {
        // A failed initialisation ends the loop without retrying.
        if (!_detector.Initialize())
        {
            return;
        }

        while (!token.IsCancellationRequested && !StopRequested)
        {
            try
            {
                _detector.ProcessPlates(token);
                // Pacing only follows a successful poll; after an exception the loop retries at
                // once.
                _pacer.Wait();
            }
            catch (Exception ex)
            {
                // Errors are logged through a limiter and the loop continues until cancellation or
                // stop.
                _errorLogger.LogError("Plates requesting loop.", ex, "Error while processing plates recognition data.", false);
            }
        }
    }

    protected virtual PlateDetectorBase CreateDetector()
    {
        bool isTrafficSupported = IsTrafficSupported();
        if (isTrafficSupported)
        {
            return new PictureDirectoryPlateDetector(conParams, Credentials2);
        }

        return new PlateRecognitionProvider(conParams, Credentials2);
    }

    private bool IsVehicleDetectionSupported()
    {
        string response = HttpRequestHelper.ExecuteGetRequest(_executor, conParams, "/ISAPI/ITC/capability");
        return ItcCapabilityParser.IsVehicleDetectionSupported(response);
    }

    private bool IsTrafficSupported()
    {
        string response = HttpRequestHelper.ExecuteGetRequest(_executor, conParams, "/ISAPI/Traffic/capabilities");
        // A reply holding ResponseStatus is the camera's error reply, so Traffic is treated as
        // unsupported.
        if (response != null && !response.Contains("ResponseStatus"))
        {
            return true;
        }
        Logger.LogInfo("Camera does not support ISAPI/Traffic. Use ISAPI/ITC");
        return false;
    }
}
