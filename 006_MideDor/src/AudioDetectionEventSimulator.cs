using Gardalor.RealTimeFrameProviding;
using System.Threading;
using Basic.Data;
using Basic.Device.Analysts.AudioDetection;

class AudioDetectionEventSimulator : FrameProviderBase2
{
    public AudioDetectionEventSimulator(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override bool _GetAnalystConfig(CancellationToken token)
    {
        return true;
    }

    protected override void OnSetup()
    {
    }

    /// <summary>
    /// Five audio alarm types in fixed order, 500 ms apart, then a 2 s pause, giving a 4 s pass.
    /// Cancellation is checked only between passes.
    /// </summary>
    protected override void _GetAnalystEvents(CancellationToken token)
    {
        while (!_appClosed && !token.IsCancellationRequested)
        {
            SendCameraBuiltInAnalystEvent(new CameraBuiltInAudioDetectionEvent(AudioDetectionType.Scream));
            Thread.Sleep(500);
            SendCameraBuiltInAnalystEvent(new CameraBuiltInAudioDetectionEvent(AudioDetectionType.GlassBreak));
            Thread.Sleep(500);
            SendCameraBuiltInAnalystEvent(new CameraBuiltInAudioDetectionEvent(AudioDetectionType.GunShot));
            Thread.Sleep(500);
            SendCameraBuiltInAnalystEvent(new CameraBuiltInAudioDetectionEvent(AudioDetectionType.Explosion));
            Thread.Sleep(500);
            SendCameraBuiltInAnalystEvent(new CameraBuiltInAudioDetectionEvent(AudioDetectionType.Crash));
            Thread.Sleep(2 * 1000);
        }
    }
}
