/*
 * Asks the camera's network settings CGI over HTTP for its RTSP and control ports and exposes them
 * through read-only properties. Callers construct it with credentials, host and HTTP port, then
 * call LoadNetworkPorts before reading RtspPort or ControlPort; before that call both read 0. Each
 * port is parsed with 554 or 7777 given as the fallback, and the failure path sets those same
 * values.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;

using Basic.Device.CameraService;
using Basic.Utils;

public class PortDiscovery
{
    private const int DefaultControlPort = 7777;

    private NetworkCredential credentials;
    private string hostName;
    private int httpPort;
    private int controlPort;
    private int rtspPort;

    public int ControlPort
    {
        get { return controlPort; }
        private set { controlPort = value; }
    }

    public int RtspPort
    {
        get { return rtspPort; }
        private set { rtspPort = value; }
    }

    public PortDiscovery(NetworkCredential lpNetCred, string hostname, int port)
    {
        credentials = lpNetCred;
        hostName = hostname;
        httpPort = port;
    }

    public const string Channel2Path = "/channel2";
    public const string Channel1Path = "/channel1";

    public void LoadNetworkPorts()
    {
        try
        {
            String cgiCmd = string.Format("http://{0}:{1}{2}", hostName,
                          httpPort,
                          "/cgi-bin/admin/network.cgi?msubmenu=ip&action=view");

            string response = HttpDeviceHelper.GetTextWithOptions(credentials, cgiCmd, false, true, null, "\r\n", false, 15000);

            if (string.IsNullOrEmpty(response))
            {
                throw new SubStreamException("Не удалось запросить порты");
            }

            // Only the first "rtsp_port=digits" occurrence is used; with no match the named
            // group's Value is an empty string and the fallback argument applies.
            Match rtspMatch = Regex.Match(response.ToString(), "rtsp_port=(?<rtspPort>\\d+)");

            RtspPort = Basic.ConvertHelper.StringToInt(rtspMatch.Groups["rtspPort"].Value, 554);

            Match controlMatch = Regex.Match(response.ToString(), "control_port=(?<controlPort>\\d+)");
            ControlPort = Basic.ConvertHelper.StringToInt(controlMatch.Groups["controlPort"].Value, DefaultControlPort);
        }
        catch (Exception ex)
        {
            // Any exception, including the empty-response one thrown above, leaves both ports at
            // their defaults rather than propagating to the caller.
            RtspPort = 554;
            ControlPort = DefaultControlPort;

            Logger.WriteExceptionInfo(ex, "Не удалось выполнить запрос сетевых настроек");
        }

    }
}
