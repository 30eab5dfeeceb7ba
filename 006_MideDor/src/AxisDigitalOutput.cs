/*
 * Drives a numbered digital output on the device over HTTP. It sends a parameter update request to
 * the device's admin CGI endpoint and picks the output level from the control type.
 */
using System;

using Gardalor.RealTimeFrameProviding;

internal class AxisDigitalOutput : DigitalOutputsControllerBase
{
    public AxisDigitalOutput(ConnectionParameters conParams)
        :base(conParams)
    {
        
    }

    public override void SetOutput(int outputNumber, int controlType)
    {
        var uri = String.Format(@"http://{0}/cgi-bin/admin/param?", Address);
        string responce;
        // A control type of 1 sets the output to L. Every other value, including 0, sets it to H.
        if (controlType == 1)
        {
            responce = HttpDeviceHelper.GetTextWithOptions(Credential, uri + "action=update&Output.O" + outputNumber + ".DO=L", false, true, null, "\r\n", false, 15000);
        }
        else
        {
            responce = HttpDeviceHelper.GetTextWithOptions(Credential, uri + "action=update&Output.O" + outputNumber + ".DO=H", false, true, null, "\r\n", false, 15000);
        }

        // Only a null or empty reply is logged. Any other reply text is accepted without being
        // checked.
        if (string.IsNullOrEmpty(responce))
        {
            ErrorLogger.LogError("EF91E6EA-0BAF-482B-95F5-83FA28570BD8");
        }
    }
}
