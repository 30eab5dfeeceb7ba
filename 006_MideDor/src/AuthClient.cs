/*
 * Logs in to a remote endpoint over TCP and then keeps a background request loop running on the
 * same connection. ConnectAndLogin sends three framed text messages in a fixed order. The first
 * carries the XML-escaped user name, the password and a checksum of _login. After each message it
 * reads a 12-byte reply header and discards the payload whose length that header gives. It then
 * starts MDClientReadMsg on a background thread, which repeats one prebuilt request and drains
 * each reply until Disconnect sets _needMDUnsubscribe; GetClientMessageBuffer frames every
 * outgoing text and ReadPayload drains every reply.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

internal class AuthClient
{
    // Время ожидания ответа: 5 сек.
    private const int _clientReadWaitingTime = 5000;

    /// <summary>
    /// Size of the reply buffer in the background loop; replies longer than this are drained in
    /// pieces of this size by ReadPayload.
    /// </summary>
    private const int _switchPacketSize = 94;
    /// <summary>
    /// Used as the offset inside the reply header at which the payload length is read.
    /// </summary>
    private const int _readBufferSize = 8;
    /// <summary>
    /// Every reply starts with this many header bytes, read before the payload length can be known.
    /// </summary>
    private const int _readBufferWaitingSize = 12;
    
    private const string _clientSwitchMsg = "<MESSAGE VERSION=\"1\">\\r\\t<HEADER TYPE=\"4096\" />\\r\\t<PARAMETERS N=\"{0}\" P=\"{1}\" MAC=\"{2}\" />\\r</MESSAGE>";

    private const string _clientAlarmMsg = "<MESSAGE VERSION=\"1\">\\r\\t<HEADER TYPE=\"4099\" />\\r\\t<PARAMETERS>\\r\\t\\t<ND C=\"0\" M=\"0\" />\\r\\t</PARAMETERS>\\r</MESSAGE>";

    private const string _clientMdrMsg = "<MESSAGE VERSION=\"0\">\\r\\t<HEADER TYPE=\"12312\" />\\r</MESSAGE>";

    /// <summary>
    /// Header template for GetClientMessageBuffer: its first four bytes equal the MdPacketHeader
    /// signature, and the zero bytes from offset 8 are overwritten with each message's data length.
    /// </summary>
    private readonly byte[] _clientHello = new byte[] {
        0x00, 0x00, 0x01, 0xC7, //неизветсно что 
        0x00, 0x00, 0x00, 0x00, //пустые данные
        0x00, 0x00, 0x00, 0x00 }; //пустые данные

    /// <summary>
    /// Complete, already framed request written unchanged on every pass of the background loop; it
    /// ends with the same five bytes as _emptyClientMd.
    /// </summary>
    private readonly byte[] _clientMd = new byte[] {
        0x00, 0x00, 0x01, 0xC7, 
        0x00, 0x00, 0x00, 0x00, 
        0x3d, 0x00, 0x00, 0x00, 
        0x3C, 0x4D, 0x45, 0x53, 0x53, 0x41, 0x47, 0x45,
        0x20, 0x56, 0x45, 0x52, 0x53, 0x49, 0x4F, 0x4E,
        0x3D, 0x22, 0x30, 0x22, 0x3E, 0x0A, 0x09, 0x3C,
        0x48, 0x45, 0x41, 0x44, 0x45, 0x52, 0x20, 0x54,
        0x59, 0x50, 0x45, 0x3D, 0x22, 0x34, 0x30, 0x39,
        0x38, 0x22, 0x20, 0x2F, 0x3E, 0x0A, 0x3C, 0x2F,
        0x4D, 0x45, 0x53, 0x53, 0x41, 0x47, 0x45, 0x3E,
        0x0A, 0x00, 0x00, 0x01, 0xAB }; 

    /// <summary>
    /// Appended after every message text by GetClientMessageBuffer and counted in the length
    /// written into the header.
    /// </summary>
    private readonly byte[] _emptyClientMd = new byte[] { 0x0A, 0x00, 0x00, 0x01, 0xAB }; //завершающий пакет серии MD-сообщений

    private readonly ByteOrderConverter _headerCalculator = new ByteOrderConverter(); 

    private TcpClient _authTcpClient;

    private NetworkStream _authStream;

    private readonly string _login;

    private readonly int _port;

    private readonly bool _isNarrow;

    private readonly bool _isIpv6Enabled;

    private readonly NetworkCredential _credentials;

    private Thread _readMDThread;

    // останавливает поток получения клиентского трафика от Keno
    private bool _needMDUnsubscribe;

    public AuthClient(NetworkCredential credentials, string login, int port, bool isNarrow, bool isIpv6Enabled)
    {
        this._login = login;
        this._port = port;
        this._isNarrow = isNarrow;
        this._isIpv6Enabled = isIpv6Enabled;
        this._credentials = credentials;
    }

    public void ConnectAndLogin()
    {
        this._authTcpClient = SocketFactory.GetSocket(this._isNarrow, this._isIpv6Enabled); 
        // _login is used here as the host to connect to, and below as the checksum input.
        this._authTcpClient.Connect(this._login, this._port);
        this._authStream = this._authTcpClient.GetStream();

        var reply = new byte[1024];
        var authHash = HostStringBuilder.GetChecksum(this._login);

        // Escaping keeps quotes, ampersands or angle brackets in the credentials from breaking the
        // attribute values of the XML text.
        var clientHelloStr = string.Format(_clientSwitchMsg, System.Security.SecurityElement.Escape(this._credentials.UserName), System.Security.SecurityElement.Escape(this._credentials.Password), authHash);

        var tmpBuffer = this.GetClientMessageBuffer(clientHelloStr);

        this._authStream.Write(tmpBuffer, 0, tmpBuffer.Length);
        // The same 1024-byte buffer is reused for all three replies; the header stays in it only
        // until the length is read, then the payload overwrites it.
        StreamIo.ReadSafe(this._authStream, reply, 0, AuthClient._readBufferWaitingSize);

        var sizeToRead = ((IByteConverter)this._headerCalculator).GetIntFromByteArray(reply, AuthClient._readBufferSize);
        this.ReadPayload(reply, sizeToRead);

        // Each message is sent only after the previous reply has been fully drained, so every read
        // starts on a header boundary.
        tmpBuffer = this.GetClientMessageBuffer(_clientAlarmMsg);
        this._authStream.Write(tmpBuffer, 0, tmpBuffer.Length);

        StreamIo.ReadSafe(this._authStream, reply, 0, AuthClient._readBufferWaitingSize);
        sizeToRead = ((IByteConverter)this._headerCalculator).GetIntFromByteArray(reply, AuthClient._readBufferSize);
        this.ReadPayload(reply, sizeToRead);

        tmpBuffer = this.GetClientMessageBuffer(_clientMdrMsg); 
        this._authStream.Write(tmpBuffer, 0, tmpBuffer.Length);

        StreamIo.ReadSafe(this._authStream, reply, 0, AuthClient._readBufferWaitingSize);
        sizeToRead = ((IByteConverter)this._headerCalculator).GetIntFromByteArray(reply, AuthClient._readBufferSize);
        this.ReadPayload(reply, sizeToRead);
        
        // Cleared before the thread starts so that a client whose flag was set by an earlier
        // Disconnect runs its loop again.
        this._needMDUnsubscribe = false;

        // The second argument is the maximum stack size in bytes; as a background thread it does
        // not keep the process alive.
        this._readMDThread = new Thread(() => this.MDClientReadMsg(), 102400)
        {
            IsBackground = true
        };
        this._readMDThread.Start();
    }

    private void MDClientReadMsg()
    {
        try
        {
            var wr = new MotionResultProcessor(AuthClient._clientReadWaitingTime);
            var receivedBuffer = new byte[AuthClient._switchPacketSize];

            // The flag is checked only before each request, so setting it does not interrupt a
            // write or read already in progress.
            while (!this._needMDUnsubscribe)
            {
                // отсылаем клиентский запрос
                this._authStream.Write(this._clientMd, 0, this._clientMd.Length);
                StreamIo.ReadSafe(this._authStream, receivedBuffer, 0, AuthClient._readBufferWaitingSize);

                var sizeToRead = ((IByteConverter)this._headerCalculator).GetIntFromByteArray(receivedBuffer, AuthClient._readBufferSize);
                this.ReadPayload(receivedBuffer, sizeToRead);
                wr.Check();
            }
        }
        catch (Exception ex)
        {
            // Any exception, including a negative length from ReadPayload, ends the loop; it is
            // logged and the thread exits without rethrowing.
            ErrorLogger.Log(ex, "Îøèáêà ïðè ÷òåíèè îòâåòîâ Keno MD");
        }
    }

    /// <summary>
    /// Reads and discards exactly size bytes, reusing buffer from index 0 for every chunk. For
    /// example, size 2500 with the 1024-byte login buffer is read as 1024, 1024 and 452 bytes; size
    /// 0 reads nothing, and a negative size throws before any read.
    /// </summary>
    private void ReadPayload(byte[] buffer, int size)
    {
        if (size < 0)
        {
            throw new ProtocolViolationException("Invalid payload length: " + size);
        }

        var remaining = size;
        while (remaining > 0)
        {
            var chunk = Math.Min(remaining, buffer.Length);
            StreamIo.ReadSafe(this._authStream, buffer, 0, chunk);
            remaining -= chunk;
        }
    }

    /// <summary>
    /// Frames a message as the 12-byte header, the ASCII text and the five trailer bytes, with the
    /// length of text plus trailer written from offset 8. For example, 100 bytes of text give a
    /// 105-byte data part and a 117-byte result whose header holds 105. Characters outside ASCII
    /// are encoded as '?'.
    /// </summary>
    private byte[] GetClientMessageBuffer(string msgText)
    {
        var textBuffer = Encoding.ASCII.GetBytes(msgText);
        var dataBuffer = ByteArrayConcatenator.MergeArrays(textBuffer, this._emptyClientMd);

        var headerSizeBuffer = ((IByteConverter)this._headerCalculator).GetArrayForHeader(dataBuffer.Length);

        var resultBuilder = ByteArrayConcatenator.MergeArrays(this._clientHello, dataBuffer);
        Buffer.BlockCopy(headerSizeBuffer, 0, resultBuilder, 8, headerSizeBuffer.Length);

        return resultBuilder;
    }

    /// <summary>
    /// Setting the flag stops the background loop at its next check; nulling the field means a
    /// repeated call only sets the flag again.
    /// </summary>
    public void Disconnect()
    {
        this._needMDUnsubscribe = true;

        if (this._authTcpClient != null)
        {
            SocketCloser.CloseSocket(this._authTcpClient);
            this._authTcpClient = null;
        }
    }
}
