/*
 * Sets the host, the address's port (80 if none is given) and a fixed MJPEG channel request path
 * when the object is built, and the base provider opens that path unchanged.
 */
using Basic.Device.Ip.Cameras.Common.Rtp;
using Basic.Utils.Network;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;

public class PsiaMjpegStream : RtspFrameProvider
{
    public PsiaMjpegStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        ipAddress = AddressParser.GetAddressPart(conParams.Address, AddressPart.IpAddress, conParams.Address);
        port = int.Parse(AddressParser.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        auxiliaryText = "/PSIA/Streaming/channels/0?videoCodecType=MJPEG";
    }
}
