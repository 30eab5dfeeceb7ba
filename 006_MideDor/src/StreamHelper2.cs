using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The digital outputs controller DevTypeRegistrar hands the Sigma/MicroDigital service (its AlarmSource), on the
/// vendor family's fw CGIs (its fwstream.cgi readers, the family's FwPtzController). No file names the output command:
/// it is the family's camera-control POST (FwPtzController's /cgi-bin/admin/fwcamctlset.cgi, a name=value body), the
/// output's state under AlarmOut{port} (name chosen); one output (count chosen).
/// </summary>
public class StreamHelper2 : DigitalOutputsControllerBase
{
    public StreamHelper2(ConnectionParameters conParams)
        : base(conParams)
    {
        Capabilities.OutputsCount = 1;
    }

    public override void SetOutput(int portId, int value)
    {
        HttpRequestHelper.ExecutePostRequest(CommandExecutor, ConParams, "/cgi-bin/admin/fwcamctlset.cgi",
            string.Format("AlarmOut{0}={1}", portId, value != 0 ? 1 : 0));
    }
}
