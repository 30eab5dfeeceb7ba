/*
 * Keeps a TCP session with a device that frames XML text inside a binary wrapper. Connect opens
 * the socket through SocketFactory, sends three XML messages in a fixed order and drains each
 * reply, then starts a background loop. On each pass the loop sends one prebuilt frame and
 * discards the answer. Every frame, sent or received, starts with a 12-byte header whose bytes
 * from offset 8 hold the big-endian length of the rest. Disconnect stops that loop through the
 * shared m_disposed flag before releasing the socket.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

internal class MessageClient
{
    private const int c_timeOut = 5000;
    /// <summary>
    /// Size of the receive buffer in the listening loop; longer payloads pass through it in chunks.
    /// </summary>
    private const int c_messageLenth = 94;
    private const int c_metaHeadLength = 8;
    /// <summary>
    /// Length of every frame header read here; the payload length sits at offset 8 within it.
    /// </summary>
    private const int c_motionMetaLength = 12;

    private const string c_alarmLoginString =
        "<MESSAGE VERSION=\"1\">\\r" +
        "\\t<HEADER TYPE=\"4096\" />\\r" +
        "\\t<PARAMETERS N=\"{0}\" P=\"{1}\" MAC=\"{2}\" />\\r" +
        "</MESSAGE>";

    private const string c_alarmPrColorsUsingString =
        "<MESSAGE VERSION=\"1\">\\r" +
        "\\t<HEADER TYPE=\"4099\" />\\r" +
        "\\t<PARAMETERS>\\r" +
        "\\t\\t<ND C=\"0\" M=\"0\" />\\r" +
        "\\t</PARAMETERS>\\r" +
        "</MESSAGE>";

    private const string c_alarmPingHeaderString =
        "<MESSAGE VERSION=\"0\">\\r" +
        "\\t<HEADER TYPE=\"12312\" />\\r" +
        "</MESSAGE>";

    /// <summary>
    /// Header template for outgoing frames; GetMessageBytes copies it and overwrites the bytes from
    /// offset 8 with the body length.
    /// </summary>
    private readonly byte[] c_preBufferSimple = new byte[] { 0x00, 0x00, 0x01, 0xC7, 0, 0, 0, 0, 0, 0, 0, 0 };

    /// <summary>
    /// Complete frame, header included, written unchanged on every pass of the listening loop.
    /// </summary>
    private readonly byte[] c_preBufferAuthorization =
        new byte[]
            {
                0x00, 0x00, 0x01, 0xC7, 0, 0, 0, 0, 0x3D, 0, 0, 0, 0x3C, 0x4D, 0x45, 0x53, 0x53, 0x41, 0x47, 0x45,
                0x20, 0x56, 0x45, 0x52, 0x53, 0x49, 0x4F, 0x4E, 0x3D, 0x22, 0x30, 0x22, 0x3E, 0x0A, 0x09, 0x3C, 0x48,
                0x45, 0x41, 0x44, 0x45, 0x52, 0x20, 0x54, 0x59, 0x50, 0x45, 0x3D, 0x22, 0x34, 0x30, 0x39, 0x38, 0x22,
                0x20, 0x2F, 0x3E, 0x0A, 0x3C, 0x2F, 0x4D, 0x45, 0x53, 0x53, 0x41, 0x47, 0x45, 0x3E, 0x0A, 0, 0, 0x01,
                0xAB
            };

    /// <summary>
    /// Trailer appended after every XML body and counted in the length field.
    /// </summary>
    private readonly byte[] c_postBuffer = new byte[] { 0x0A, 0, 0, 0x01, 0xAB };

    private readonly PayloadLengthReader m_lengthReader = new PayloadLengthReader();

    private TcpClient m_client;
    private NetworkStream m_networkStream;
    private readonly string m_ip;
    private readonly int m_port;
    private readonly bool m_isLocal;
    private readonly bool m_useUnsafeCertificate;
    private readonly NetworkCredential m_credential;
    private ThreadHelper m_listeningThread;
    private bool m_disposed;

    public MessageClient(NetworkCredential n, string ipAddress, int port, bool isLocal,
        bool useUnsafeCert)
    {
        m_ip = ipAddress;
        m_port = port;
        m_isLocal = isLocal;
        m_credential = n;
        m_useUnsafeCertificate = useUnsafeCert;
    }

    public void Connect()
    {
        m_client = SocketFactory.CreateClient(m_isLocal, m_useUnsafeCertificate);
        m_client.Connect(m_ip, m_port);
        m_networkStream = m_client.GetStream();

        byte[] buffer = new byte[1024];
        string identity = AddressResolver.GetIdentityMd5(m_ip);
        // Credentials are XML-escaped because they land inside attribute values, where a quote or
        // ampersand would break the message. Non-ASCII characters still become '?' once
        // GetMessageBytes encodes the text as ASCII.
        string loginString = string.Format(c_alarmLoginString,
            System.Security.SecurityElement.Escape(m_credential.UserName), System.Security.SecurityElement.Escape(m_credential.Password), identity);
        var bytes = GetMessageBytes(loginString);

        m_networkStream.Write(bytes, 0, bytes.Length);
        // Each reply is consumed in full, header then body, before the next request is sent, so
        // the stream stays aligned on frame boundaries.
        StreamHelper.ReadExactly(m_networkStream, buffer, 0, c_motionMetaLength);
        var recievedBytes = ((BigEndianReader) m_lengthReader).MakeIntFromBigEndian(buffer, 8);
        ReadPayload(buffer, recievedBytes);

        bytes = GetMessageBytes(c_alarmPrColorsUsingString);
        m_networkStream.Write(bytes, 0, bytes.Length);
        StreamHelper.ReadExactly(m_networkStream, buffer, 0, c_motionMetaLength);
        recievedBytes = ((BigEndianReader) m_lengthReader).MakeIntFromBigEndian(buffer, 8);
        ReadPayload(buffer, recievedBytes);

        bytes = GetMessageBytes(c_alarmPingHeaderString);
        m_networkStream.Write(bytes, 0, bytes.Length);
        StreamHelper.ReadExactly(m_networkStream, buffer, 0, c_motionMetaLength);
        recievedBytes = ((BigEndianReader) m_lengthReader).MakeIntFromBigEndian(buffer, 8);
        ReadPayload(buffer, recievedBytes);

        // Cleared here so a client that was disconnected earlier can connect again; the loop tests
        // this flag on every pass.
        m_disposed = false;
        m_listeningThread = ThreadHelper.Start(ListeningForAnswers);
    }

    public void Disconnect()
    {
        // Set before the thread is stopped, so the loop condition fails at its next check.
        m_disposed = true;
        if (m_listeningThread != null)
            m_listeningThread.Stop();
        if (m_client != null)
        {
            SocketCloser.ReleaseClient(m_client);
            m_client = null;
        }
    }

    private void ListeningForAnswers(WorkerContext context)
    {
        try
        {
            var pacer = new FramePacer2(c_timeOut);
            var bufferForMeta = new byte[c_messageLenth];
            var token = context.Token;

            while (!token.IsCancellationRequested && !m_disposed)
            {
                // One request and one full reply per pass, then the pacer spaces out the next
                // pass.
                m_networkStream.Write(c_preBufferAuthorization, 0, c_preBufferAuthorization.Length);
                StreamHelper.ReadExactly(m_networkStream, bufferForMeta, 0, c_motionMetaLength);
                int bytesNumber = ((BigEndianReader) m_lengthReader).MakeIntFromBigEndian(bufferForMeta, 8);
                ReadPayload(bufferForMeta, bytesNumber);

                pacer.Wait();
            }
        }
        catch (Exception ex)
        {
            // Any read or write failure ends the loop for good; nothing here reconnects.
            Logger.LogError2(ex, "Ошибка при чтении ответов Keno MD");
        }
    }

    /// <summary>
    /// Reads and discards length bytes, using buffer as scratch in chunks of its size. For example,
    /// 200 bytes through the 94-byte buffer are read as 94, 94 and 12. A length of zero reads
    /// nothing, and a negative length from a corrupt header throws before any read.
    /// </summary>
    private void ReadPayload(byte[] buffer, int length)
    {
        if (length < 0)
            throw new InvalidDataException("Invalid payload length: " + length);
        while (length > 0)
        {
            int chunk = Math.Min(length, buffer.Length);
            StreamHelper.ReadExactly(m_networkStream, buffer, 0, chunk);
            length -= chunk;
        }
    }

    /// <summary>
    /// Builds header, ASCII body and trailer in one array. For example, a 100-character text gives
    /// a 105-byte body, a 117-byte frame and 105 in the length field.
    /// </summary>
    private byte[] GetMessageBytes(string text)
    {
        byte[] bytes = Encoding.ASCII.GetBytes(text);
        byte[] lenth = ByteArrayJoiner.Concat2(bytes, c_postBuffer);
        var sizeBuffer = ((BigEndianReader) m_lengthReader).MakeBigEndianFromInt(lenth.Length);
        var buffer = ByteArrayJoiner.Concat2(c_preBufferSimple, lenth);

        Buffer.BlockCopy(sizeBuffer, 0, buffer, 8, sizeBuffer.Length);

        return buffer;
    }
}
