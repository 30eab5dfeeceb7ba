/*
 * Builds the request URL for an HTTP JPEG stream endpoint and leaves frame reading to
 * MjpegStreamBase. The constructor splits the configured address into an IP and a port, with 80 as
 * the default, and appends the query string from CalcParamStr. CalcParamStr adds a resolution,
 * frame rate or quality parameter only where the sub-stream is not set to keep the camera's own
 * value. The user name and password overrides return null.
 */
using System.Net;
using System.Text;
using System.Collections.Specialized;
using Gardalor;
using Gardalor.IpDevices.Registration;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Extensions;
using Basic.Utils.Network;
using Basic.Device.CameraService;
using Gardalor.IpDevices.MediaStreaming;

public class CgiJpegStream : MjpegStreamBase
{
    public string CalcParamStr(SubStreamParameters subParams)
    {
        NameValueCollection collection = new NameValueCollection();
        if (!subParams.IsUsingCamResolutionSetting)
        {
            string sz = ResolutionFormatter.GetString(subParams.VideoResolution);
            collection.Add("Resolution",sz);
        }
        if (!subParams.IsUsingCamFrameRateSetting)
        {
            collection.Add("Framerate", subParams.LiveFrameRate.ToString());
        }
        if (!subParams.IsUsingCamCompressionSetting)
        {
            // Quality is chosen from CompressionLevel times ten: below 35 gives Clarity, 35 up to
            // below 65 gives Standard, and 65 or more gives Motion. Levels 3, 5 and 7 give 30, 50
            // and 70, which fall in each band in turn.
            if (subParams.CompressionLevel * 10 < 0x23)
            {
                collection.Add("Quality", "Clarity");
            }
            else if ((subParams.CompressionLevel * 10 >= 0x23) && (subParams.CompressionLevel * 10 < 0x41))
            {
                collection.Add("Quality", "Standard");
            }
            else
            {
                collection.Add("Quality", "Motion");
            }
        }
        string paramStr = ClientInfo.CreateQueryUrlParam(collection);
        // If the built query is null or empty, which can happen when all three settings are left
        // to the camera, a fixed 640x480 Standard query is used instead.
        if (string.IsNullOrEmpty(paramStr))
        {
            paramStr = "?Resolution=640x480&Quality=Standard";
        }

        return paramStr;
    }

    public CgiJpegStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        this.serverIpAddress = NetworkAddressHelper.PartOf(conParams.Address, AddressPart.IP, conParams.Address);
        // int.Parse throws if the port part of the address is not a number.
        this.serverListenPort = int.Parse(NetworkAddressHelper.PartOf(conParams.Address, AddressPart.Port, "80"));
        this.HTTP_REQStr = "/GetData.cgi";
        this.RequestUrl = string.Format("http://{0}:{1}{2}{3}", this.serverIpAddress, this.serverListenPort, this.HTTP_REQStr, this.CalcParamStr(subParams));
    }

    protected override string GetUserName()
    {
        return null;
    }
    protected override string GetPassword()
    {
        return null;
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        var credentials = new NetworkCredential(conParams.Login, conParams.Password);
        string serverIpAddress = NetworkAddressHelper.PartOf(conParams.Address, AddressPart.IP, conParams.Address);
        int serverListenPort = int.Parse(NetworkAddressHelper.PartOf(conParams.Address, AddressPart.Port, "80"));
    }
}
