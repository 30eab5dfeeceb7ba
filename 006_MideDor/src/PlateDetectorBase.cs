using System;
using System.Net;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Basic.Protocols.Http;

/// <summary>
/// Represents an auxiliary entity for polling plate recognition events from a camera.
/// </summary>
internal abstract class PlateDetectorBase
{
    protected readonly ConnectionParameters ConParams;
    protected readonly NetworkCredential Credential;
    protected TimeZoneInfo LocalTimeZone = TimeZoneInfo.Local;
    /// <summary>
    /// Shared by all detectors; created once per type.
    /// </summary>
    protected static readonly CgiCommandExecutor DefaultEndpoint = CgiCommandExecutorFactory.Create();

    protected PlateDetectorBase(ConnectionParameters conParameters, NetworkCredential credential)
    {
        ConParams = conParameters;
        Credential = credential;
    }

    public event Action<RawEvent> PlateFound;


    /// <summary>
    /// Initializes polling of plate recognition events from a camera.
    /// </summary>
    public virtual bool Initialize()
    {
        // Derived classes that override Initialize must call this first so the camera zone is
        // known before times are converted.
        LocalTimeZone = RequestCameraTimeZone();
        return true;
    }

    /// <summary>
    /// Polls a portion of plate recognition events from a camera.
    /// </summary>
    public virtual void ProcessPlates(CancellationToken token)
    {
    }

    /// <summary>
    /// Clears plate recognition events polling.
    /// </summary>
    public virtual void Stop()
    {
    }

    protected void OnPlateFound(RawEvent plateRecognitionEvent)
    {
        // Copied to a local so an unsubscribe between the check and the call can't cause a null
        // call.
        var handler = PlateFound;
        if (handler != null)
            handler(plateRecognitionEvent);
    }

    protected TimeZoneInfo RequestCameraTimeZone()
    {
        string response = HttpRequestExecutor.ExecuteGetRequest(DefaultEndpoint, ConParams, "/ISAPI/System/time");
        bool isEmpty = string.IsNullOrEmpty(response);
        // An empty or null reply keeps the host's local zone.
        TimeZoneInfo timeZone = isEmpty ? TimeZoneInfo.Local : CameraTimeZoneParser.ParseTimeZone(response);
        return timeZone;
    }
}
