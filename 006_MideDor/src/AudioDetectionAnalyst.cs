/*
 * Reads the audio alarm flag from each status text and raises a loud-sound event only when the
 * flag changes from off to on. Staying on or turning off sends nothing, and Reset clears the
 * remembered flag so the next on status fires again.
 */
using Basic.Device.Analysts.AudioDetection;

internal class AudioDetectionAnalyst
        : AnalystEventSource
{
    private bool _isCurrentEventStatusOn;

    public override void Reset()
    {
        _isCurrentEventStatusOn = false;
    }

    public override void HandleEvent(string eventData)
    {
        bool isAlarmStateOn = ParseStatusFlag(
                eventData,
                "audio_alarm_status");

        if (isAlarmStateOn == _isCurrentEventStatusOn)
        {
            return;
        }

        _isCurrentEventStatusOn = isAlarmStateOn;

        if (!isAlarmStateOn)
        {
            return;
        }

        var eventArgs =
                new CameraBuiltInAudioDetectionEvent(AudioDetectionType.LoudSound);

        NotifyEventReceiver(eventArgs);
    }
}
