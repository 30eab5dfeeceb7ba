using Basic;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Written (part devPlug68; EtroVisionPlugin.cs sets it as the EVxxxx/Nxx series' outputs controller, CameraService's
/// AlarmSource, declared nowhere): on 003's DigitalOutputsControllerBase with the constructor its caller calls; no file
/// gives the camera's outputs commands, so it keeps the base's answers (no outputs).
/// </summary>
internal class MotionEventSource : DigitalOutputsControllerBase
{
    public MotionEventSource(ConnectionParameters conParams)
        : base(conParams)
    {
    }
}
