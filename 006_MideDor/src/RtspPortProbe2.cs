/*
 * Finds a camera's RTSP port by reading it from the camera's HTTP parameter CGI. An RTSP frame
 * provider uses that port to ask for a video-only stream over keep-alive connections. The provider
 * calls the probe every time the base class requests the TCP port, so each request costs one HTTP
 * round trip.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using System;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor.IpDevices;
using Basic.Protocols.RtspRtp.Rtsp;
using MideDor;
using MideDor.DevCon;

class RtspPortProbe2
{
    public static int GetRtspPort(System.Net.NetworkCredential credential, string camHostWithoutPort, int camHttpPort)
    {
        try
        {
            var paramUrl = string.Format("http://{0}:{1}{2}", camHostWithoutPort, camHttpPort,
                "/cgi-bin/param.cgi?action=list&group=Network.Streaming.RTSP.Port");
            var settings = HttpDeviceHelper.GetTextWithOptions(
                credential,
                paramUrl,
                false,
                true,
                null,
                "\r\n",
                false,
                15000);

            if (settings == null)
                return 554; // Стандартный RTSP-порт

            // For a reply line such as Network.Streaming.RTSP.Port=8554, the group captures 8554.
            // With no match the group value is empty, and StringToInt receives 554 as its
            // fallback.
            var match = Regex.Match(settings, @"RTSP.Port=(?<rtspPort>\d+)");
            return Basic.ConvertHelper.StringToInt(match.Groups["rtspPort"].Value, 554);
        }
        catch (Exception ex)
        {
            Logger.WriteExceptionInfo(ex, "Ошибка при определении RTSP-порта Vidigi-S {1F859882-5A91-4271-9383-81246D385F57}");
            return 554; // Стандартный RTSP-порт при ошибке
        }
    }
}

public class VidigiRtspStreamProvider : RtspFrameProvider
{
    public VidigiRtspStreamProvider(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        client.UseKeepAlive = true;
    }

    protected override NetworkStreamType GetStreamType()
    {
        return NetworkStreamType.VideoOnly;
    }

    protected override int GetTcpPort()
    {
        return RtspPortProbe2.GetRtspPort(
            credentials,
            IpAddress,
            HttpPort);
    }

    protected override string GetMediaPath()
    {
        // Main yields /stream.sdp1, and any other stream type yields /stream.sdp2.
        return "/stream.sdp" + (this.subParams.StreamType == Gardalor.StreamTypes.Main ? 1 : 2).ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
