/*
 * Switches one camera digital output by an HTTP GET to /control/rcontrol.
 */
using Gardalor.RealTimeFrameProviding;

class MobotixRelayControl : DigitalOutputsControllerBase
{
    public MobotixRelayControl(ConnectionParameters conParams)
        : base(conParams)
    {
    }

    public override void SetOutput(int outputNumber, int state)
    {
        var stateText = (state == 1 ? "sigouthigh" : "sigoutlow");
        // Output n sets bit n of the hex mask, so output 3 gives outmask=0x8; state 1 selects
        // sigouthigh, any other value sigoutlow.
        var mask = (1 << outputNumber);

        string request = string.Format("/control/rcontrol?action={0}&outmask=0x{1:X}", stateText, mask);

        HttpRequestExecutor.ExecuteGetRequest(CommandExecutor, ConParams, request);
    }
}
