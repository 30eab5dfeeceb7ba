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
        ipAddress = NetworkAddressHelper.GetAddressPart(conParams.Address,
            AddressPart.Address, conParams.Address);
        // Uses port 80 when the address has none.
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address,
            AddressPart.Port, "80"));
        auxiliaryText = "/ipcam/";
        if (subParams.StreamType == Gardalor.StreamTypes.Main)
            auxiliaryText +=  "avc.cgi";
        else
            auxiliaryText += "avccif.cgi";

        // Audio is requested only when sound is enabled for the connection.
        if (conParams.IsSoundOn)
            auxiliaryText += "?audiostream=1";
        auxiliaryLabel = string.Format("http://{0}:{1}{2}",  ipAddress, port,  auxiliaryText);
    }

    // The settings step of its other version IpCameraStream.cs (MacroscopPlugin18 calls it): nothing is sent to the camera.
    public static void SetCameraSettings(ConnectionParameters conParams,
      SubStreamParameters subParams)
    {
        var credential = new System.Net.NetworkCredential(conParams.Login, conParams.Password);
        var cameraHost = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        var cameraPort = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
    }
}
