/*
 * Builds a camera stream provider whose host and port come from the connection address, passing
 * "80" as the port fallback.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

public class TcpFrameProvider : CameraStreamProvider8
    {
        public TcpFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
            : base(conParams, subParams)
        {
            host = NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Host, conParams.Address);
            // int.Parse throws FormatException on a non-numeric port.
            Port = int.Parse(NetworkAddressHelper.GetAddressPart(conParams.Address, AddressPart.Port, "80"));
        }
    }
