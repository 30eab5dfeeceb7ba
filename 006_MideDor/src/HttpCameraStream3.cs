/*
 * Opens a camera live stream over HTTP by filling in Host, Port, Path and ContentBase from the
 * connection address and then running the RtspTcpStream handshake. The High and Low stream types
 * resolve to the same livestream path.
 */
using System.IO;
using System.Net;
using Basic.Utils.Network;

public class HttpCameraStream3 : RtspTcpStream
{
    public HttpCameraStream3(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
        : base(conParams, subParams) { }

    protected override bool Handshake()
    {
        // When no IP part is found, Host falls back to the whole address and the port to 80.
        // int.Parse throws if the port part is not numeric.
        Host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Ip, conParams.Address);
        Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        // A stream type other than High or Low leaves Path unchanged.
        if (subParams.StreamType == Gardalor.StreamTypes.High) Path = GetMainStreamPath();
        else if (subParams.StreamType == Gardalor.StreamTypes.Low) Path = GetSubStreamPath();
        ContentBase = string.Format(@"http://{0}:{1}{2}", Host, Port, Path);
        return base.Handshake();
    }

    protected override string GetMainStreamPath()
    {
        return @"/livestream/13?action=play&media=video_data";
    }

    protected override string GetSubStreamPath()
    {
        return @"/livestream/13?action=play&media=video_data";
    }

    public static void SetCameraSettings(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
    {
        NetworkCredential credential = new NetworkCredential(conParams.Login, conParams.Password);
        string host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Ip, conParams.Address);
        int port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
    }
}
