using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

public class IpCameraStream : IpCamHttpStreamBase
{
    public IpCameraStream(ConnectionParameters conParams,
      SubStreamParameters subParams)
      : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        // Falls back to the whole address as host when it has no explicit host part.
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        // Port defaults to 80; a non-numeric port makes int.Parse throw.
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));

        // For any stream type other than Main or Alternative, auxiliaryText keeps its previous value.
        if (subParams.StreamType == Gardalor.StreamTypes.Main)
        {
            auxiliaryText = GetAvcPath();
        }
        else if (subParams.StreamType == Gardalor.StreamTypes.Alternative)
        {
            auxiliaryText = GetAvcCifPath();
        }

        auxiliaryLabel = string.Format("http://{0}:{1}{2}", ipAddress, port, auxiliaryText);
        // The base class builds the actual connection from the fields set above.
        return base.OpenStream(cancellationToken);
    }

    protected string GetAvcPath()
    {
        // The main stream path asks for audio along with video.
        return "/ipcam/avc.cgi?audiostream=1";
    }

    protected string GetAvcCifPath()
    {
        return "/ipcam/avccif.cgi?audiostream=1";
    }

    public static void SetCameraSettings(ConnectionParameters conParams,
      SubStreamParameters subParams)
    {
        var credential = new NetworkCredential(conParams.Login, conParams.Password);
        var cameraHost = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        var cameraPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
    }
}
