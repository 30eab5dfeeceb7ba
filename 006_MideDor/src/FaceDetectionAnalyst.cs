/*
 * Raises a face detection event when the face location reply changes from showing no face to
 * showing one. The reply counts as a face only if it contains the face point prefix and does not
 * contain the all-zero coordinate run; Reset re-arms it.
 */
using Basic.Device.Analysts.ObjectDetection.Events;

internal class FaceDetectionAnalyst
        : AnalystEventSource
{
    private bool _isCurrentEventStatusOn;

    public override void Reset()
    {
        _isCurrentEventStatusOn = false;
    }

    public override void HandleEvent(string eventData)
    {
        bool isAlarmStateOn =
                NumberParser.ContainsText(eventData, "OK facepoint=")
                && !NumberParser.ContainsText(eventData, "0:0:0:0:0:0");

        if (isAlarmStateOn == _isCurrentEventStatusOn)
        {
            return;
        }

        _isCurrentEventStatusOn = isAlarmStateOn;

        if (!isAlarmStateOn)
        {
            return;
        }

        var eventArgs = new CameraBuiltInFaceDetectionEvent();

        NotifyEventReceiver(eventArgs);
    }
}
