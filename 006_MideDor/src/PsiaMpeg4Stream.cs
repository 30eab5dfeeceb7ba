using Basic.Device.Ip.Cameras.Common.Rtp;
using Basic.Utils.Network;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;

/// <summary>
/// PSIA connector for MPEG-4 on channel 1; the port comes from the address, or 80 when it has none.
/// </summary>
public class PsiaMpeg4Stream : RtspFrameProvider
{
    public PsiaMpeg4Stream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
        port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        Path2 = "/PSIA/Streaming/channels/1?videoCodecType=MPEG4";
    }
}
