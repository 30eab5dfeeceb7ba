/*
 * Audio detector rule that turns every event into a loud-sound detection event without reading the
 * event's contents; it has no areas, so LoadAreas does nothing.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.AudioDetection;

internal class AudioDetectorRule : RuleAnalystBase
{
    public AudioDetectorRule()
    {
    }

    protected override string RuleName => "MyAudioDetector";

    public override void LoadAreas()
    {
    }

    protected override RawEvent ProcessEventInternal(RuleEventMessage eventInfo)
    {
        var audioDetectionEventType = AudioDetectionType.LoudSound;

        var detectionEvent = new CameraBuiltInAudioDetectionEvent(audioDetectionEventType);
        return detectionEvent;
    }
}
