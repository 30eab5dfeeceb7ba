using System.Collections.Generic;
using Basic.Protocols.RtspRtp.Rtsp;

// The transports the EQUIP stream offers and the one it plays (written from HoneywellEquipStreamProvider, their only
// caller): the list is the RTSP settings' ConnectionOrder of the built RtspFrameProvider, whose orders are TCP
// (interleaved) and RTSP over HTTP only, so the standard (UDP) session is taken over TCP; the type played is that of the
// transport the base opened.
internal partial class HoneywellEquipStreamProvider
{
    protected List<ConnectionType> ConnectionTypes
    {
        set
        {
            bool http = value.Contains(ConnectionType.Http), tcp = value.Exists(type => type != ConnectionType.Http);
            client.ConnectionOrder = !http ? RtspProtocolConnectionOrder.OnlyTCP : !tcp ? RtspProtocolConnectionOrder.OnlyHTTP
                : value[0] == ConnectionType.Http ? RtspProtocolConnectionOrder.FirstHTTPThenTCP : RtspProtocolConnectionOrder.FirstTCPThenHTTP;
        }
    }

    protected ConnectionType GetConnectionType()
    {
        if (transport is RtspUdpSession)
        {
            return ConnectionType.Udp;
        }

        return transport is RtspTcpSession ? ConnectionType.Tcp : ConnectionType.Http;
    }
}
