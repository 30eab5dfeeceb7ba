/*
 * Sets a digital output by posting the ASCII form body "setgpo=<value>" to setup.cgi on Address
 * with the stored Credential, and logs an error when the device gives back no text.
 */
using System;
using System.Text;

using Gardalor.RealTimeFrameProviding;

internal class GpoOutputControl : DigitalOutputsControllerBase
{
    #region constructor
    public GpoOutputControl(ConnectionParameters conParams)
        : base(conParams)
    {

    }
    #endregion
    #region overrides

    public override void SetOutput(Int32 outputIndex, Int32 value)
    {
        String url = String.Format("http://{0}/setup.cgi?", Address);

        String response = HttpDeviceHelper.PostFormText(
                Credential, url,
                                              String.Format("setgpo={0}", value), Encoding.ASCII,
                false);

        // A null or empty response counts as failure, so a fixed identifier is logged and the
        // method returns without throwing.
        if (String.IsNullOrEmpty(response))
        {
            ErrorLogger.LogError("25D1810B-8F5B-4425-B705-1311B1680883");
        }
    }

    #endregion
}
