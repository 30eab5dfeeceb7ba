/*
 * Simulates audio-detection analytics by sending scream, glass-break, gunshot, explosion and crash
 * events in turn. OpenStream succeeds without connecting, and there are no sources to clear.
 * Events are 500 ms apart, and a two-second pause closes each cycle of roughly four seconds.
 */
using Gardalor.RealTimeFrameProviding;
using System.Threading;
using Basic.Data;
using Basic.Device.Analysts.AudioDetection;

class AudioDetectionEventSimulator : CameraStreamBase
{
    public AudioDetectionEventSimulator(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken token)
    {
        return true;
    }

    protected override void ClearSources()
    {
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        // Each event is a new object carrying only its detection type. Cancellation is noticed
        // only between cycles, since the sleeps do not watch the token.
        while (!isRunning && !token.IsCancellationRequested)
        {
            SendCameraBuiltInAnalystEvent(new CameraBuiltInAudioDetectionEvent(AudioDetectionType.Scream));
            Thread.Sleep(500);
            SendCameraBuiltInAnalystEvent(new CameraBuiltInAudioDetectionEvent(AudioDetectionType.GlassBreak));
            Thread.Sleep(500);
            SendCameraBuiltInAnalystEvent(new CameraBuiltInAudioDetectionEvent(AudioDetectionType.Gunshot));
            Thread.Sleep(500);
            SendCameraBuiltInAnalystEvent(new CameraBuiltInAudioDetectionEvent(AudioDetectionType.Explosion));
            Thread.Sleep(500);
            SendCameraBuiltInAnalystEvent(new CameraBuiltInAudioDetectionEvent(AudioDetectionType.Crash));
            Thread.Sleep(2 * 1000);
        }
    }
}
