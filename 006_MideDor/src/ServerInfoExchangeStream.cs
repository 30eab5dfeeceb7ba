/*
 * Learns its data and control ports from the camera's ServerInfo.cgi before the base keep-alive
 * stream connects. Connect sets Host and Path, queries the CGI, and continues to the shared
 * control-channel handshake and HTTP connection only when the reply has at least four
 * ';'-separated fields. The constructor turns off authentication in the base HTTP stream.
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
using System.Security.Cryptography.X509Certificates;

public class ServerInfoExchangeStream : RegisteredKeepAliveStreamBase
{
    public ServerInfoExchangeStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        this.EnableAuthentication = false;
    }

    protected override bool Connect()
    {
        Host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        Path = "/";
        // The && short-circuits, so a short reply makes Connect return false without opening any
        // socket.
        return RequestServerInfo() && base.Connect();
    }

    private bool RequestServerInfo()
    {
        string response = HttpHelper3.GetString(CameraCredentials, "http://" + conParams.Address + "/cgi-bin/ServerInfo.cgi");
        // The request URL and the raw reply are logged before parsing.
        Logger.Write("Определение порта данных." + Environment.NewLine + "Запрос: " + "http://" + conParams.Address + "/cgi-bin/ServerInfo.cgi" + Environment.NewLine + "Ответ: " + response);

        // Field 2 becomes Port and field 3 ControlPort: "a;b;8000;8001" gives 8000 and 8001. A
        // field that fails TryParse sets that port to 0, yet the method still returns true.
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
