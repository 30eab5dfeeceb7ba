/*
 * Builds the HTTP URL for an H.264 camera feed from three parts: the IPv4 host from the connection
 * address, a port read from the device's parameter CGI, and a fixed path chosen by stream type.
 * BuildStreamUrl calls a path getter, and that getter queries the port first, so the port field is
 * set before the URL is formatted and handed to the base class.
 */
using System;
using System.Xml.XPath;
using Basic.Device;
using Basic.Device.CameraService;
using Basic.Tools;
using Basic.Utils.Network;
using Gardalor;
using Basic.Device.Ptz;

public class H264StreamSource2 : CameraStreamBase {
    public H264StreamSource2(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams) { DynacolorStreamConfig.SetEnabled(true); }

    protected override bool BuildStreamUrl() {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IPv4, conParams.Address);
        if(subParams.StreamType == StreamTypes.Main) {
            streamPath = GetMainStreamPath();
        }
        else if(subParams.StreamType == StreamTypes.Alternate) {
            streamPath = GetSubStreamPath();
        }

        // For a stream type that is neither Main nor Alternate, streamPath keeps its earlier
        // value, and if that value is empty the build stops here and returns false.
        if(String.IsNullOrEmpty(streamPath)) {
            return false;
        }

        streamUrl = String.Format("http://{0}:{1}{2}", host, port, streamPath);
        return base.BuildStreamUrl();
    }

    protected override string GetMainStreamPath() {
        ReadRtspPort();
        return "/h264";
    }

    protected override string GetSubStreamPath() {
        ReadRtspPort();
        return "/h264_2";
    }
    private void ReadRtspPort() {
        string response = HttpHelper.Get(credential,String.Format("http://{0}/cgi-bin/admin/param.cgi?action=list&group=Network.RTSP.Port",conParams.Address));
        ErrorLogger.LogMessage("Определение параметров."+Environment.NewLine+"Запрос: "+String.Format("http://{0}/cgi-bin/admin/param.cgi?action=list&group=Network.RTSP.Port",conParams.Address)+Environment.NewLine+"Ответ: "+response);
        // int.Parse throws if the Port value is missing or not numeric, and nothing here catches
        // that exception.
        port = int.Parse(FmtpParser.GetValue(response, "Port", new char[] { '=' }, new char[] { }));
    }
}
