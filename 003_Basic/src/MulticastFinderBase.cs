using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

public abstract class MulticastFinderBase : UdpDeviceSearcher
{
    // обязательно помечено к переназначению
    // надо связать с портом send-recv сокетов
    protected abstract int Port { get; }

    // обязательно помечено к переназначению,
    // это и будет группа (по документации - address)
    protected abstract string MulticastAddress { get; }

    /// <summary>
    /// Read once at construction; adapters added later get no requests.
    /// </summary>
    private readonly IEnumerable<IPAddress> _localIpv4Addresses;

    private bool _wasMclgrpReqSent;
    private readonly HashSet<IPAddress> _joinedAddresses = new HashSet<IPAddress>();

    protected MulticastFinderBase()
    {
        _localIpv4Addresses = IPAddressesHelper.GetMulticastAddresses();
    }

    protected sealed override void SendPacket(byte[] request)
    {
        var multicastSendAddress = IPAddress.Parse(MulticastAddress);
        // Keeps our own requests from coming back to this socket as replies.
        Udp.MulticastLoopback = false; // запрет на прослушивание локального адреса (чтобы не приходили обратно наши же запросы)

        foreach (var address in _localIpv4Addresses)
        {
            // Membership is added on the first send only, once for each interface; a second
            // AddMembership for the same group and interface would fail.
            if (!_wasMclgrpReqSent && _joinedAddresses.Add(address)) // посылаем мембершип-реквест только первый раз
            {
                var mreq = new MulticastOption(multicastSendAddress, address);
                Udp.Client.SetSocketOption(SocketOptionLevel.IP,
                    SocketOptionName.AddMembership,
                    mreq);
            }

            // рассылаем запрос на каждый адаптер
            Udp.Client.SetSocketOption(SocketOptionLevel.IP,
                SocketOptionName.MulticastInterface,
                address.GetAddressBytes());
            var endPoint = new IPEndPoint(multicastSendAddress, Port);
            // One request per local interface, sent to the group at Port.
            Udp.Send(request, request.Length, endPoint);
        }

        // запомним, что данный Finder уже добавлялся в группу (чтобы не заслать еще раз)
        _wasMclgrpReqSent = true;
    }
}
