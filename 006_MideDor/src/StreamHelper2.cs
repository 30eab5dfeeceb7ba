using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The digital outputs controller DevTypeRegistrar hands the Sigma/MicroDigital service (its AlarmSource). Nothing
/// names the device's output commands, so it has the built base's behaviour only.
/// </summary>
public class StreamHelper2 : DigitalOutputsControllerBase
{
    public StreamHelper2(ConnectionParameters conParams)
        : base(conParams)
    {
    }
}
