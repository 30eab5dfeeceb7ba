/*
 * Reads the device firmware version through an asynchronous Begin/End pair. BeginGetCapabilities
 * starts a GET of the firmware version parameter and attaches credentials when any are set.
 * EndGetCapabilities, given the IAsyncResult from that call, reads the reply as UTF-8 and wraps
 * the value in DeviceCapabilities.
 */
using System;
using System.Text.RegularExpressions;

using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

public class AxisFirmwareVersionProvider : CapabilitiesProviderBase
{
    public AxisFirmwareVersionProvider(ConnectionParameters connectionParameters) : base(connectionParameters)
    {
    }

    public override IAsyncResult BeginGetCapabilities(AsyncCallback callback, object asyncState)
    {
        var httpWebRequest = HttpDeviceHelper.CreateGetRequest(string.Format("http://{0}/axis-cgi/admin/param.cgi?action=list&group=Properties.Firmware.Version", ConnectionParameters.Address), 15000);

        if (credentials != null)
        {
            httpWebRequest.PreAuthenticate = true;
            httpWebRequest.Credentials = credentials;
        }

        IAsyncResult asyncResult = httpWebRequest.AsyncGetReadableStream(null, callback, asyncState);

        return asyncResult;
    }

    public override DeviceCapabilities EndGetCapabilities(IAsyncResult asyncResult)
    {
        string deviceInfoString = asyncResult.ReadResponseAsUtf8String();
        // ".+" stops at a line break, so the value runs from the first '=' to the end of its line.
        // With no '=' the group fails and DeviceCapabilities gets String.Empty.
        var valueMatches = Regex.Match(deviceInfoString, @"=(?<value>.+)");
        return new DeviceCapabilities(valueMatches.Groups["value"].Value);
    }
}
