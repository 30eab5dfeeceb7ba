/*
 * Polls the camera's CGI interface for alarm statuses inside the frame provider's playback loop
 * and forwards person and face detection changes as analyst events. OpenStream wires both analysts
 * to SendCameraBuiltInAnalystEvent, resets them and reads once whether face detection is enabled;
 * ClearSources unhooks them. Each loop pass waits on a delay timer built from
 * AlarmStatusRequestTimeoutMs and fetches all alarm statuses for the person analyst. Only when
 * face detection was enabled at open does it also fetch the face location for the face analyst.
 * The per-line state holder used by the line crossing analyst is defined here too.
 */
using System.Drawing;
using System.Threading;
using Gardalor.RealTimeFrameProviding;

internal class BuiltInAnalystStream :
        FrameProviderBase2
{
    private const int AlarmStatusRequestTimeoutMs = 200;

    private readonly CgiCommandExecutor _cgiCommandExecutor =
            CgiCommandExecutorFactory.Create();

    private readonly PersonDetectionAnalyst _personDetectionAnalyst =
            new PersonDetectionAnalyst();
    private readonly FaceDetectionAnalyst _faceDetectionAlarmStatus =
            new FaceDetectionAnalyst();

    /// <summary>
    /// Spaces successive status requests; WaitIfNeeded is called before every poll.
    /// </summary>
    private readonly DelayTimer _cameraLimiter =
            new DelayTimer(AlarmStatusRequestTimeoutMs);

    private bool _isFaceDetectionOn;

    public BuiltInAnalystStream(
            ConnectionParameters conParams,
            SubStreamParameters subParams)
            : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        _personDetectionAnalyst.AnalystEventReceived += SendCameraBuiltInAnalystEvent;
        _personDetectionAnalyst.Reset();

        _faceDetectionAlarmStatus.AnalystEventReceived +=
            SendCameraBuiltInAnalystEvent;
        _faceDetectionAlarmStatus.Reset();
        // This is read once per open, so enabling face detection on the camera later takes effect
        // only after the stream is reopened.
        _isFaceDetectionOn = GetIsFaceDetectionAlarmOn();

        return true;
    }

    protected override void ClearSources()
    {
        _personDetectionAnalyst.AnalystEventReceived -=
                SendCameraBuiltInAnalystEvent;

        _faceDetectionAlarmStatus.AnalystEventReceived -=
            SendCameraBuiltInAnalystEvent;
    }

    protected override void PlaybackLoop(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested && !isRunning)
        {
            _cameraLimiter.WaitIfNeeded();

            string analystsStatus = HttpRequestExecutor.ExecuteGetRequest(
                    _cgiCommandExecutor,
                    ConParams,
                    "/cgi-bin/operator/operator.cgi?action=get.all.alarmstatus&format=inf");

            // A failed status request ends the loop instead of retrying.
            if (analystsStatus == null)
            {
                Logger.Warn("Can not get analysts alarm statuses.");
                return;
            }

            _personDetectionAnalyst.HandleEvent(analystsStatus);

            if (_isFaceDetectionOn)
            {
                var faceInfo = GetFaceLocation();
                _faceDetectionAlarmStatus.HandleEvent(faceInfo);
            }
        }
    }

    private bool GetIsFaceDetectionAlarmOn()
    {
        const string request = "/cgi-bin/operator/operator.cgi?action=get.face.configuration";
        var result = HttpRequestExecutor.ExecuteGetRequest(
                _cgiCommandExecutor,
                ConParams,
                request);

        if (result == null)
        {
            Logger.Warn("Error when requesting face detection status.");
            return false;
        }

        // This is an exact substring test, so the spacing and quoting in the reply must match this
        // text.
        const string faceEnableFlag = "face_enable = '1'";
        return NumberParser.ContainsText(
                result,
                faceEnableFlag);
    }

    private string GetFaceLocation()
    {
        const string request = "/vb.htm?getfacelocation";
        var result = HttpRequestExecutor.ExecuteGetRequest(
                _cgiCommandExecutor,
                ConParams,
                request);

        // The failure is only logged through the throttled logger, and null is still returned to
        // the caller.
        if (result == null)
        {
            authenticationLog.ThrottledError(
                    "Milesight face detection error",
                    "Error when requesting face detection status.",
                    false);
        }

        return result;
    }
}

/// <summary>
/// Holds one line's one-based id, its endpoints and its last reported alarm flag. The flag starts
/// false, so the first on status for a line is reported.
/// </summary>
internal class MilesightCamFrameProvidingParamsProvider
{
    private bool _isAlarmOn;
    private readonly int _id;
    private readonly Point _start;
    private readonly Point _end;

    public MilesightCamFrameProvidingParamsProvider(
            int id,
            Point start,
            Point end)
    {
        _id = id;
        _start = start;
        _end = end;
    }

    public int Id => _id;

    public Point StartPoint => _start;

    public Point StopPoint => _end;

    public bool IsStateEqualTo(bool state)
    {
        return _isAlarmOn == state;
    }

    public void SetState(bool state)
    {
        _isAlarmOn = state;
    }
}
