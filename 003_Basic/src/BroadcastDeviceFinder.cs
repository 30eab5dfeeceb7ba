using Gardalor.IpDevices.Discovery;
using Macroscop;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

public abstract class BroadcastDeviceFinder : UdpDeviceSearcher
{
    /// <summary>
    /// Read once in the constructor, so every search by this object reuses the same address list.
    /// </summary>
    readonly IEnumerable<IPAddress> _broadcastAddresses;

    protected abstract int LocalPort { get; }
    protected abstract int RemotePort { get; }

    protected BroadcastDeviceFinder()
    {
        _broadcastAddresses = IPAddressesHelper.GetBroadcastAddresses();
    }
    protected override void CreateClient()
    {
        // Binds the client to the subclass's LocalPort; the base search loop calls this before it
        // sends the first probe.
        Udp = UdpClientFactory.Create(
            null,
            LocalPort,
            false,
            true,
            false,
            true);
    }

    protected sealed override void SendPacket(byte[] packet)
    {
        // The probe goes once to RemotePort on each broadcast address; if the list is empty,
        // nothing is sent, but the receive loop still runs.
        foreach (var address in _broadcastAddresses)
        {
            var endPoint = new IPEndPoint(address, RemotePort);
            Udp.Send(packet, packet.Length, endPoint);
        }
    }
}
