/*
 * Drives a camera's pan, tilt, zoom and focus by sending HTTP GET commands. Each command opens a
 * new TCP connection to the host and port split from the constructor's address, writes a request
 * with Basic authorization, and closes it without reading a response; failures are only logged.
 * Continuous moves and zooms scale the caller's speed to a small step before building the query.
 * The constructor marks focus and zoom as supported and sets the connection timeout.
 */
using System;
using System.Text;
using System.Globalization;
using Basic.Utils.Network;

public class PtzCameraController : PtzControllerBase
{
    private readonly string _hostStr;
    private readonly int _portInt;
    // The built base's capabilities, as this driver names them.
    private Gardalor.IpDevices.PTZ.PtzCapabilities PtzCapabilities2 => Capabilities;

    public PtzCameraController(string hostStr, string login, string passw)
        : base(hostStr, login, passw)
    {
        _hostStr = NetworkAddressHelper.GetAddressPart(hostStr, AddressPart.Hostname, hostStr);
        // With no port in the address the default "80" is used; a port part that int.Parse cannot
        // read throws from the constructor.
        _portInt = int.Parse(NetworkAddressHelper.GetAddressPart(hostStr, AddressPart.Port, "80"));
        PtzCapabilities2.AutoFocusSupports = true;
        PtzCapabilities2.ManualFocusSupports = true;
        PtzCapabilities2.ContiniousFocusSupports = true;
        PtzCapabilities2.ZoomSupports = true;
        PtzCapabilities2.ContiniousZoomSupports = true;
        SetConnectionTimeout(20);
    }

    private void SendPtzCommand(string queryCommand)
    {
        try
        {
            // A new connection per command, closed right after the write, so commands share no
            // state.
            var tcpClient = SocketFactory.CreateClient(IsNarrow, GetConnectionTimeoutMs());
            tcpClient.Connect(_hostStr, _portInt);
            var tcpStream = tcpClient.GetStream();

            var request =
                $"GET /{queryCommand} HTTP/1.0\r\nUser-Agent: {ClientInfo.UserAgent}\r\nHost: {_hostStr}\r\nCache-Control: no-cache" +
                $"\r\nAuthorization: {"Basic " + BasicAuthEncoder.ComputeBasicAuthToken(Credentials)}\r\n\r\n";

            var buf = Encoding.UTF8.GetBytes(request);
            tcpStream.Write(buf, 0, buf.Length);
            tcpStream.Close();
            tcpClient.Close();
        }
        catch (Exception ex)
        {
            Logger.LogError2(ex, "sgdjhetjuheuj");
        }
    }


    public override string[] GetPresetsNames()
    {
        return PresetNames;
    }

    public override void SetPresetPosition(int index)
    {
        SendPtzCommand("ptzpreset?goto_preset=" + index.ToString(CultureInfo.InvariantCulture));
    }

    public override void Stop()
    {
        SendPtzCommand("control?stop=1");
    }

    protected override void MoveContinuous(int dx, int dy)
    {
        // Integer division truncates toward zero, then 3 is added in the sign's direction: dx=50
        // gives 2+3=5, dx=-50 gives -5, dx=10 gives 3, and only 0 stays 0.
        var dxNew = dx * 4 / 100 + 3 * Math.Sign(dx);
        var dyNew = dy * 4 / 100 + 3 * Math.Sign(dy);
        // When both steps are zero no command is sent.
        if (!(dxNew == 0 && dyNew == 0))
        {
            var strBuilder = new StringBuilder();
            strBuilder.Append("control?");
            if (dxNew != 0)
            {
                strBuilder.AppendFormat("rpan={0}", dxNew);
            }
            // With dx zero the query reads "control?&rtilt=N", since the ampersand is always
            // prefixed.
            if (dyNew != 0)
            {
                strBuilder.AppendFormat("&rtilt={0}", dyNew);
            }
            SendPtzCommand(strBuilder.ToString());
        }

    }

    protected override void ZoomOutContinuous(int dz)
    {

        // Same scaling as the moves: dz=100 gives 4+3=7, sent as "rzoom=-7".
        var dx = dz * 4 / 100 + 3 * Math.Sign(dz); //cоотношения пределов
        SendPtzCommand("control?rzoom=-" + dx.ToString(CultureInfo.InvariantCulture));
    }

    protected override void ZoomInContinuous(int dz)
    {
        // Same scaling: dz=100 gives 7, sent as "rzoom=7".
        var dx = dz * 4 / 100 + 3 * Math.Sign(dz); //cоотношения пределов
        SendPtzCommand("control?rzoom=" + dx.ToString(CultureInfo.InvariantCulture));
    }

    public override void SetAutoFocus()
    {
        SendPtzCommand("camera?autofocus=1");
    }

    protected override void FocusFarContinuous(int dz)
    {
        // dz is ignored; the camera gets a fixed step of 1, or -1 in FocusNearContinuous.
        SendPtzCommand("camera?focus=1");
    }

    protected override void FocusNearContinuous(int dz)
    {
        SendPtzCommand("camera?focus=-1");
    }
}
