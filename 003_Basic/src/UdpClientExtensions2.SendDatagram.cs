using System;
using System.Net;
using System.Net.Sockets;

/// <summary>
/// Расширения класса UdpClient
/// </summary>
public static partial class UdpClientExtensions2
{
    /// <summary>
    /// Отсылает UDP-датаграмму на удаленный компьютер
    /// </summary>
    /// <param name="client">UDP-клиент</param>
    /// <param name="data">UDP-датаграмма</param>
    /// <param name="length">Количество байт в UDP-датаграмме</param>
    /// <param name="hostName">Имя хоста (если есть DNS, то можно указать доменное имя)</param>
    /// <param name="port">UDP-порт на хосте</param>
    /// <exception cref="Basic.Exceptions.UdpSendException">Невозможно отправить UDP-датаграмму</exception>
    public static void SendDatagram(this UdpClient client, byte[] data, int length, string hostName, int port)
    {
        // Sends to the first address DNS returns, which may be IPv6 while the socket is IPv4.
        client.SendDatagram(data, 0, length, new IPEndPoint(Dns.GetHostEntry(hostName).AddressList[0], port));
    }

    /// <summary>
    /// Отсылает UDP-датаграмму на удаленный компьютер
    /// </summary>
    /// <param name="client">UDP-клиент</param>
    /// <param name="data">UDP-датаграмма</param>
    /// <param name="length">Количество байт в UDP-датаграмме</param>
    /// <param name="endPoint">Конечная точка отправки</param>
    /// <exception cref="Basic.Exceptions.UdpSendException">Невозможно отправить UDP-датаграмму</exception>
    public static void SendDatagram(this UdpClient client, byte[] data, int length, IPEndPoint endPoint)
    {
        client.SendDatagram(data, 0, length, endPoint);
    }

    /// <summary>
    /// Отсылает UDP-датаграмму на удаленный компьютер
    /// </summary>
    /// <param name="client">UDP-клиент</param>
    /// <param name="data">UDP-датаграмма</param>
    /// <param name="length">Количество байт в UDP-датаграмме</param>
    /// <exception cref="Basic.Exceptions.UdpSendException">Невозможно отправить UDP-датаграмму</exception>
    public static void SendDatagram(this UdpClient client, byte[] data, int length)
    {
        client.SendDatagram(data, 0, length);
    }

    /// <summary>
    /// Отсылает UDP-датаграмму на удаленный компьютер
    /// </summary>
    /// <param name="client">UDP-клиент</param>
    /// <param name="data">UDP-датаграмма</param>
    /// <param name="offset">Смещение первого байта в UDP-датаграмме</param>
    /// <param name="length">Количество байт в UDP-датаграмме</param>
    /// <exception cref="Basic.Exceptions.UdpSendException">Невозможно отправить UDP-датаграмму</exception>
    public static void SendDatagram(this UdpClient client, byte[] data, int offset, int length)
    {
        // Needs a connected client. RemoteEndPoint is null otherwise, and the following call
        // throws.
        client.SendDatagram(data, offset, length, (IPEndPoint)client.Client.RemoteEndPoint);
    }

    /// <summary>
    /// Отсылает UDP-датаграмму на удаленный компьютер
    /// </summary>
    /// <param name="client">UDP-клиент</param>
    /// <param name="data">UDP-датаграмма</param>
    /// <param name="offset">Смещение первого байта в UDP-датаграмме</param>
    /// <param name="length">Количество байт в UDP-датаграмме</param>
    /// <param name="endPoint">Конечная точка отправки</param>
    /// <exception cref="Basic.Exceptions.UdpSendException">Невозможно отправить UDP-датаграмму</exception>
    public static void SendDatagram(this UdpClient client, byte[] data, int offset, int length, IPEndPoint endPoint)
    {
        if (Object.Equals(endPoint.Address, IPAddress.Broadcast) &&
            client.Client.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast).Equals(0))
            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);

        var sent = 0;

        // Repeats until every byte is handed to SendTo. Each call sends the remaining data as a
        // separate datagram.
        while (sent < length)
        {
            var sentCurrent = client.Client.SendTo(data, offset + sent, length - sent, SocketFlags.None, endPoint);

            // A send of zero bytes counts as failure, which also keeps the loop from running
            // forever.
            if (sentCurrent < 1)
            {
                throw new Basic.Exceptions.UdpSendException("Невозможно отправить UDP-датаграмму");
            }

            sent += sentCurrent;
        }
    }
}
