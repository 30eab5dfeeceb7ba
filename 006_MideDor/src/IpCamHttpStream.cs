using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Video;
using Basic.Utils.Network;

/// <summary>
/// HTTP stream for the /ipcam/ endpoint; the main stream and substream use different scripts.
/// </summary>
public class IpCamHttpStream : IpCamHttpStreamBase
{
    public IpCamHttpStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address,
            AddressPart.Address, conParams.Address);
        // Uses port 80 when the address has none.
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address,
            AddressPart.Port, "80"));
        requestPath = "/ipcam/";
        if (subParams.StreamType == StreamTypes.Main)
            requestPath +=  "avc.cgi";
        else
            requestPath += "avccif.cgi";

        // Audio is requested only when sound is enabled for the connection.
        if (conParams.IsSoundOn)
            requestPath += "?audiostream=1";
        streamUrl = string.Format("http://{0}:{1}{2}",  host, port,  requestPath);
    }
}
