using System;
using System.Net;
using System.Net.Sockets;

/// <summary>
/// Буфер UDP общения.
/// Осуществляет формирования конечной точки UDP-Клиента
/// описание которого он получает в параметрах конструктора
/// </summary>
internal class UdpTransport
    : IDisposable
{
    #region ======== Fields =================================================
    /// <summary>
    /// UDP-Порт входящих сообщений для прослушки
    /// </summary>
    private int _listenPort;

    /// <summary>
    /// UDP-Сервер на приём всех входящих сообщений
    /// </summary>
    private UdpClient _udpClient;
    #endregion

    #region ======== Methods ==================================================

    /// <summary>
    /// Предварительная настройка сетевого буфера
    /// </summary>
    public void Open(
        int tcpPort,
        bool useAta)
    {
        _listenPort =
            tcpPort;

        _udpClient =
            UdpClientFactory
                .Create(
                    null,
                    _listenPort,
                    false,
                    true,
                    useAta,
                    false);
    }

    /// <summary>
    /// UDP.Receive() получает входящее сообщение.
    /// </summary>
    /// <param name="declaredMessage">Сообщение, сформированное на
    /// основании полученного массива байт</param>
    /// <returns>true - сообщение пришло. false - сообщений нет</returns>
    public bool TryReceive(
        out TrueIpPacket declaredMessage)
    {
        declaredMessage = null;

        // Если нет сообщений
        var received =
            this._udpClient.Available > 0;
        if (!received) { return false; }

        // Получаем и декларируем сообщение
        var clientIpEndPoint =
            new IPEndPoint(IPAddress.Any, 0);
        declaredMessage =
            new TrueIpPacket();

        // Receive fills clientIpEndPoint with the sender's address and port, which the packet
        // records so that message filtering and replies can use them.
        var receivedMessage =
            _udpClient
                .Receive(ref clientIpEndPoint);

        declaredMessage
            .ParseBuffer(
                clientIpEndPoint.Address,
                clientIpEndPoint.Port,
                receivedMessage
            );

        return true;
    }

    /// <summary>
    /// Завершение работы UDP-буфера
    /// </summary>
    public void Dispose()
    {
        // Null-conditional close makes a repeated Dispose, or a Dispose before Open, a no-op.
        _udpClient?.Close();
        _udpClient = null;
    }

    /// <summary>
    /// UDP.Send() отправляет сообщение на сервер
    /// </summary>
    /// <param name="message">Сообщение для отправки</param>
    public void Send(
        TrueIpPacket message)
    {
        var messageBody =
            message.Serialize();
        // The destination comes from the packet itself, so every outgoing packet must already have
        // its remote address and port set.
        var serverIpEndPoint =
            new IPEndPoint(
                message.RemoteAddress,
                message.RemotePort);

        UdpClientExtensions
            .Send(
                _udpClient,
                messageBody,
                messageBody.Length,
                serverIpEndPoint
            );
    }
    #endregion
}
