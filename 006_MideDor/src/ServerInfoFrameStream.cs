/*
 * Feeds the frame-splitting keep-alive base with ports read from the camera's ServerInfo.cgi.
 * OpenStream sets Host and an empty Path, then requests the CGI. Only when the reply has more than
 * three ';'-separated fields does it continue to the control handshake and media stream. The
 * constructor disallows secure connections.
 */
using System;
using System.Text;
using System.Net.Sockets;

using Basic;
using Basic.Deprecated;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;
using Basic.Checksums;
using Basic.Utils.String;
using GardalorSdk.Interfaces.VideoStreamProviding;
using GardalorSdk.Server.VideoStreamProviding;
using System.IO;
using System.Net;

public class ServerInfoFrameStream : FrameKeepAliveStreamBase
{
    public ServerInfoFrameStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        this.IsSecureAllowed = false;
    }

    protected override bool OpenStream()
    {
        Host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        Path = "";
        // Short-circuit: a reply with too few fields returns false before any control socket is
        // opened.
        return RequestServerInfo() && base.OpenStream();
    }

    private bool RequestServerInfo()
    {
        string response = HttpHelper3.GetString(CameraCredentials, "http://" + conParams.Address + "/cgi-bin/ServerInfo.cgi");
        // The request URL and raw reply are logged before parsing.
        Logger.Write("Определение порта данных." + Environment.NewLine + "Запрос: " + "http://" + conParams.Address + "/cgi-bin/ServerInfo.cgi" + Environment.NewLine + "Ответ: " + response);

        // The third field becomes Port and the fourth ControlPort, e.g. "x;y;5000;5001" gives 5000
        // and 5001. An unparsable field yields 0 while still returning true.
        string[] ss = response.Split(';');
        if (ss != null && ss.Length > 3)
        {
            int.TryParse(ss[2], out Port);
            int.TryParse(ss[3], out ControlPort);
            return true;
        }
        else
        {
            return false;
        }
    }

    public static void SetCameraSettings(ConnectionParameters conParams, SubStreamParameters subParams)
    {
        NetworkCredential credentials = new NetworkCredential(conParams.Login, conParams.Password);

        string host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
    }
}
