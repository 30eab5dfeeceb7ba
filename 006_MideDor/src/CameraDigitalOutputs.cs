using System;
using System.Linq;
using Gardalor.RealTimeFrameProviding;
using Gardalor.StreamReceiving;

public class CameraDigitalOutputs : DigitalOutputsBase
{
    private string[] outputIds;
    
    public CameraDigitalOutputs(ConnectionParameters conParams)
        : base(conParams) { }

    public override void Initialize()
    {
        // Sets output 1 to "/" (state 0) once at startup.
        CameraHttpClient3.SendRequest(credentials, string.Format("http://{0}/cgi-bin/io/output.cgi?action=1:/", address));
        // Only output "1" is known, so SetOutputState acts only when the one-based index text is
        // contained in "1".
        outputIds = new string[] { "1" };
        DeviceCapabilities2.ImpulseModeSupports = false;
    }

    public override void SetOutputState(int outputIndex, int state)
    {
        // Callers pass a zero-based index; the camera numbers outputs from 1.
        outputIndex++;
           foreach (string io in outputIds)
            {
                if (io.Contains(outputIndex.ToString()))
                {
                    CameraHttpClient3.SendRequest(credentials, string.Format(@"http://{0}/cgi-bin/io/output.cgi?action={1}:{2}",
                        address, outputIndex, ToStateSymbol(state)));
                }
            }
    }
    
    /// <summary>
    /// State 0 gives "/", 1 gives "\", any other value an empty symbol.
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
