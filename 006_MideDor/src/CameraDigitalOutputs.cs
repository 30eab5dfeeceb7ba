/*
 * Drives a camera's digital output through HTTP CGI requests. Reinitialization must run first,
 * since it fills the output list that SetOutput checks and turns impulse mode off.
 */
using System;
using System.Linq;
using Gardalor.RealTimeFrameProviding;

public class CameraDigitalOutputs : DigitalOutputsControllerBase
{
    private string[] outputIds;
    
    public CameraDigitalOutputs(ConnectionParameters conParams)
        : base(conParams) { }

    public override void Reinitialization()
    {
        HttpDeviceHelper.GetTextWithOptions(Credential, string.Format("http://{0}/cgi-bin/io/output.cgi?action=1:/", Address));
        // Only output "1" is known, so SetOutput acts only when the one-based index text is
        // contained in "1".
        outputIds = new string[] { "1" };
        Capabilities.ImpulseModeSupports = false;
    }

    public override void SetOutput(int outputIndex, int state)
    {
        // Callers pass a zero-based index and the request uses it one-based, so index 0 with state
        // 0 sends "action=1:/" while index 1 sends nothing, because "1" does not contain "2".
        outputIndex++;
           foreach (string io in outputIds)
            {
                if (io.Contains(outputIndex.ToString()))
                {
                    HttpDeviceHelper.GetTextWithOptions(Credential, string.Format(@"http://{0}/cgi-bin/io/output.cgi?action={1}:{2}",
                        Address, outputIndex, ToStateSymbol(state)));
                }
            }
    }
    
    /// <summary>
    /// Maps state 0 to "/" and state 1 to "\"; any other state yields an empty symbol.
    /// </summary>
    private string ToStateSymbol(int state)
    {
        if (state == 0)
            return "/";
        else if (state == 1)
            return "\\";
        else return "";
    }

}
