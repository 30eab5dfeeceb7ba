using Basic.Protocols.RtspRtp.Rtsp;

// The transport the EQUIP stream plays (used by HoneywellEquipStreamProvider, its only caller): that of the
// transport the base opened. (Its list of transports is the base's ConnectionTypes, which sets the RTSP settings'
// ConnectionOrder: TCP (interleaved) and RTSP over HTTP only, so the standard (UDP) session is not tried.)
internal partial class HoneywellEquipStreamProvider
{
    protected ConnectionType GetConnectionType()
    {
        if (transport is RtspUdpSession)
        {
            return ConnectionType.Udp;
        }

        return transport is RtspTcpSession ? ConnectionType.Tcp : ConnectionType.Http;
    }
}
