/*
 * Wraps one UDP socket that both polls incoming device messages and sends replies, so replies
 * leave from the listening port. Start must be called before the other methods.
 */
using System;
using System.Net;
using System.Net.Sockets;

internal class UdpTransport : IDisposable
{
    #region Закрытые поля

        private Int32 _localPort;

        private UdpClient _receiveClient;
    #endregion

    #region Публичные методы

    public void Start(Int32 port, Boolean isInProcessingSound)
    {
        _localPort = port;

        _receiveClient = SocketFactory2.CreateUdpClient(null, _localPort, false, true, isInProcessingSound, false);
    }

    public Boolean TryReceiveMessage(out Ti6000Message message)
    {
        message = null;

        // Checking Available lets the poll return at once instead of blocking in Receive.
        if (_receiveClient.Available <= 0) return false;

        var converted = new IPEndPoint(IPAddress.Any, 0);

        message = new Ti6000Message();

        var deviceRequest = _receiveClient.Receive(ref converted);

        // The sender's address and port are recorded on the message.
        message.FillFromConvertedRequest(converted.Address, converted.Port, deviceRequest);

        return true;
    }

    public void Dispose()
    {
        // Nulling the client makes a second Dispose do nothing.
        _receiveClient?.Close(); _receiveClient = null;
    }

    public void Send(Ti6000Message message)
    {
        var deviceRequest = message.GetRequestMessage();

        var target = new IPEndPoint(message.ConverterIP, message.ConvertedPort);

        UdpSender.SendTo(_receiveClient, deviceRequest, deviceRequest.Length, target);
    }

    #endregion
 }
