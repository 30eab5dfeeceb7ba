/*
 * Builds the HTTP URL for a JPEG camera feed. The IPv4 host comes from the connection address, the
 * port from the device's parameter CGI, and the path from the stream-type getters. Each getter
 * queries the port before it returns, which is why BuildStreamUrl can format the URL right after
 * calling one of them.
 */
using System;
using System.Xml.XPath;
using Basic.Device;
using Basic.Device.CameraService;
using Basic.Tools;
using Basic.Utils.Network;
using Gardalor;
using Basic.Device.Ptz;

public class JpegStreamSource : CameraStreamBase {
    public JpegStreamSource(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams) { }

    protected override bool BuildStreamUrl() {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.IPv4, conParams.Address);
        if(subParams.StreamType == StreamTypes.Main) {
            streamPath = GetMainStreamPath();
        }
        else if(subParams.StreamType == StreamTypes.Alternate) {
            streamPath = GetSubStreamPath();
        }

        if(String.IsNullOrEmpty(streamPath)) {
            return false;
        }

        streamUrl = String.Format("http://{0}:{1}{2}", host, port, streamPath);
        return base.BuildStreamUrl();
    }

    protected override string GetMainStreamPath() {
        ReadRtspPort();
        return "/jpeg";
    }

    protected override string GetSubStreamPath() {
        ReadRtspPort();
        // Main and Alternate both return "/jpeg", so the two stream types produce the same URL.
        return "/jpeg";
    } 

    private void ReadRtspPort() {
        string response = HttpHelper.Get(credential,String.Format("http://{0}/cgi-bin/admin/param.cgi?action=list&group=Network.RTSP.Port",conParams.Address));
        ErrorLogger.LogMessage("Определение параметров."+Environment.NewLine+"Запрос: "+String.Format("http://{0}/cgi-bin/admin/param.cgi?action=list&group=Network.RTSP.Port",conParams.Address)+Environment.NewLine+"Ответ: "+response);
        // The port is the value FmtpParser reads for the key Port, with '=' as the separator. A
        // non-numeric value makes int.Parse throw to the caller.
        port = int.Parse(FmtpParser.GetValue(response, "Port", new char[] { '=' }, new char[] { }));
    }
}
