/*
 * Handles line crossing alarm text with one detector, emitting an event only when the detected
 * state differs from that detector's current flag.
 */
using System.Collections.Generic;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.LineCrossing;

internal class LineCrossingAlarmHandler : BuiltInAnalystBase
{
    private readonly AnalystEventDetector _detector;

    public LineCrossingAlarmHandler()
    {
        _detector = new LineCrossingDetector();
    }

    public override List<RawEvent> ProcessAlarm(string payloadText)
    {
        var eventsList = new List<RawEvent>();

        bool isDetected = IsDetected(_detector.GetDetectionPattern(), payloadText);

        // Событие не изменилось.
        if (isDetected == _detector.IsActive)
        {
            // Because IsActive lapses 3 s after switching on, text that still shows detection
            // later reads as a new change and raises another event.
            return eventsList;
        }

        // The flag is set before the event is built because LineCrossingDetector copies IsActive
        // into it, so a change to detected gives an active event and a change back gives an
        // inactive one.
        _detector.IsActive = isDetected;

        var analystEvent = _detector.GetCameraBuiltInAnalystEvent();
        eventsList.Add(analystEvent);

        return eventsList;
    }
}
