/*
 * Connects to a camera over TCP using a binary protocol of fixed-layout byte arrays. A two-step
 * challenge login yields a 4-byte session id, then a keep-alive and a close request follow, and
 * finally the subclass's startup, options, setup and play exchanges run in that order. Each
 * preliminary request opens its own connection, writes one array and must read back an exact
 * number of bytes, or the whole chain returns false or null. The session id and a random 4-byte
 * client nonce are patched into instance handshake templates before the subclass steps. After
 * setup, ParseNextPacket classifies incoming packet headers for a PacketReader, whose frames reach
 * OnFrameReceived through FrameDispatcher2.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using Gardalor.Logging;
using Gardalor.VideoDataDecompressing;
using Gardalor.Config;
using Gardalor.Frames.Video;
using Gardalor.VideoFrameProcessing;
using Gardalor.RealTimeFrameProviding.Video;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Image;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Newtonsoft.Json;

public abstract class TcpFrameProvider : BaseStreamProvider
{
    /// <summary>
    /// Four bytes taken from offset 16 of the second login response; null if authentication failed.
    /// </summary>
    protected byte[] SessionId;
    /// <summary>
    /// Four random bytes drawn fresh on every StartSession call and placed at offset 16 of each
    /// request built here.
    /// </summary>
    protected byte[] ClientNonce;
    
    protected byte ChannelNumber;
    protected int? StreamIndex;

    protected TcpClient ControlClient;
    protected System.IO.Stream ControlStream;

    protected TcpClient MediaClient;
    protected System.IO.Stream MediaStream;

    protected PacketReader PacketReaderInstance;
    protected FrameDispatcher2 FrameSourceInstance;

    protected abstract bool ExchangeStartupRequest();
    protected abstract bool ExchangeOptionsRequest();
    protected abstract bool ExchangeSetupRequest();
    protected abstract bool ExchangePlayRequest();
    protected abstract void OnFrameReceived(RawVideoFrame frame);
    protected abstract void ProcessMediaBlock(byte[] data, int start, int length, int end, byte packetType);

    /// <summary>
    /// Instance copies are overwritten in place by StartSession at offsets 16 and 20, so each
    /// provider instance carries its own session values.
    /// </summary>
    protected byte[] HandshakeTemplate1 = new byte[] { 0, 0, 0, 32, 99, 0, 0, 0, 0, 0, 0, 0, 0, 3, 0, 6, 17, 1, 168, 192, 43, 111, 112, 158, 144, 230, 186, 224, 170, 195, 0, 0 };
    protected byte[] HandshakeTemplate2 = new byte[] { 0, 0, 0, 36, 99, 0, 0, 0, 0, 0, 0, 0, 0, 3, 1, 3, 17, 1, 168, 192, 84, 119, 177, 179, 0, 37, 34, 188, 165, 105, 0, 0, 0, 0, 0, 0 };
    protected byte[] HandshakeTemplate3 = new byte[] { 0, 0, 0, 32, 99, 0, 0, 0, 0, 0, 0, 0, 0, 1, 2, 0, 165, 200, 2, 10, 120, 115, 22, 51, 144, 230, 186, 224, 170, 195, 0, 0 };
    protected byte[] FrameStartMarker = FrameFormatHelper.GetFrameStartBytes(VideoStreamFormats.MJPEG);

    protected byte[] KeepAliveMessage = new byte[] { 0, 0, 64, 0, 0, 0, 0, 20 };
    protected byte[] PingMessage = new byte[] { 0, 0, 0, 0x88, 0, 0, 0, 20 };

    protected readonly _aFxs2n9PVQtIA1YCpDXepurE8Gm Clock = new FrameClock();

    public TcpFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) { }
    public TcpFrameProvider(ConnectionParameters conParams, ArchiveSubStreamParameters subParams) : base(conParams, subParams) { }

    /// <summary>
    /// Each step depends on the one before it. Authenticate must succeed first because its session
    /// id feeds every later request, and the first failing step makes the method return false
    /// without running the rest.
    /// </summary>
    protected override bool StartSession()
    {
        ClientNonce = new byte[4];
        RandomNumberGenerator.Create().GetBytes(ClientNonce);
        SessionId = Authenticate(cameraHost, cameraHttpPort, conParams.Login, conParams.Password, ClientNonce, conParams.IsIpv6Enabled);
        if (SessionId == null)
            return false;


        if (!SendKeepAlive(cameraHost, cameraHttpPort, SessionId, ClientNonce, conParams.IsIpv6Enabled))
            return false;


        if (!SendCloseRequest(cameraHost, cameraHttpPort, SessionId, ClientNonce, conParams.IsIpv6Enabled))
            return false;

        // Patching happens after the three preliminary requests and before any subclass exchange,
        // so the templates hold the current nonce and session id when the subclass steps run. A
        // repeated StartSession overwrites the same offsets.
        Buffer.BlockCopy(SessionId, 0, HandshakeTemplate1, 20, SessionId.Length);
        Buffer.BlockCopy(SessionId, 0, HandshakeTemplate2, 20, SessionId.Length);
        Buffer.BlockCopy(SessionId, 0, HandshakeTemplate3, 20, ClientNonce.Length);
        Buffer.BlockCopy(ClientNonce, 0, HandshakeTemplate1, 16, ClientNonce.Length);
        Buffer.BlockCopy(ClientNonce, 0, HandshakeTemplate2, 16, ClientNonce.Length);
        Buffer.BlockCopy(ClientNonce, 0, HandshakeTemplate3, 16, ClientNonce.Length);

        if (!ExchangeStartupRequest())
            return false;

        if (!ExchangeOptionsRequest())
            return false;

        if (!ExchangeSetupRequest())
            return false;

        if (!ExchangePlayRequest())
            return false;

        return true;
    }

    
    /// <summary>
    /// Runs two round trips on one connection. The first request, with the credential codes from
    /// MakeCredentialCode, is answered with a 76-byte challenge. The second request carries
    /// HMAC-MD5 digests of login and password keyed by that challenge and is answered with 108
    /// bytes. Returns null if connecting or either read fails.
    /// </summary>
    protected static byte[] Authenticate(string host, int port, string login, string password, byte[] nonce, bool ipv6Enabled)
    {
        byte[] header = new byte[] { 0, 0, 0, 84, 90, 0, 0, 0, 0, 0, 0, 0, 0, 1, 0, 0, 4, 1, 46, 5, 0, 0, 0, 0, 17, 1, 168, 192, 144, 230, 186, 224, 170, 195, 0, 0 };

        byte[] loginCode;
        byte[] loginBlock = new byte[10];

        // An empty login leaves loginCode null, so loginBlock stays all zero. A non-empty code is
        // at most 10 ASCII digits or letters, so it always fits the 10-byte block.
        MakeCredentialCode(login, out loginCode);

        if (loginCode != null)
            Buffer.BlockCopy(loginCode, 0, loginBlock, 0, loginCode.Length);

        byte[] passwordPrefix = new byte[22];

        byte[] passwordCode;
        byte[] passwordBlock = new byte[10];

        MakeCredentialCode(password, out passwordCode);

        if (passwordCode != null)
            Buffer.BlockCopy(passwordCode, 0, passwordBlock, 0, passwordCode.Length);

        byte[] passwordTail = new byte[6];

        var loginPart = ByteArrayCipher._Nqmgd22uSxQZ5RU5BVmz9VQVmM(header, loginBlock).ToArray();
        var passwordPart = ByteArrayCipher._Nqmgd22uSxQZ5RU5BVmz9VQVmM(passwordPrefix, passwordBlock).ToArray();
        var passwordWithTail = ByteArrayCipher._Nqmgd22uSxQZ5RU5BVmz9VQVmM(passwordPart, passwordTail).ToArray();
        var request = ByteArrayCipher._Nqmgd22uSxQZ5RU5BVmz9VQVmM(loginPart, passwordWithTail).ToArray();

        // The nonce is written after the cipher step, so the request must be at least 28 bytes
        // long.
        Buffer.BlockCopy(nonce, 0, request, 24, nonce.Length);

        TcpClient client = null;
        System.IO.Stream stream = null;

        byte[] response = new byte[1024];
        int readCount = 0;

        if (!TryConnect(ref client, ref stream, host, port, ipv6Enabled))
            return null;

        if (!SendAndReceive(ref stream, request, response, 76, ref readCount, ""))
        {
            CloseConnection(ref client, ref stream);
            return null;
        }

        // The challenge is read from offset 16 up to the first zero byte, within the 76 bytes
        // received. For example, a zero at offset 40 gives a 24-character text.
        int challengeLength = 0;
        for (int i = 16; i < 76; i++)
        {
            if (response[i] == 0)
            {
                challengeLength = i - 16;
                break;
            }
        }

        var challengeText = System.Text.Encoding.ASCII.GetString(response, 16, challengeLength);
        var challengeKey = Convert.FromBase64String(challengeText);
        var loginBytes = System.Text.Encoding.ASCII.GetBytes(login);
        var passwordBytes = System.Text.Encoding.ASCII.GetBytes(password);

        // The base64-decoded challenge is the HMAC key. Login and password are hashed separately,
        // giving two 16-byte digests.
        System.Security.Cryptography.HMACMD5 hmac = new System.Security.Cryptography.HMACMD5(challengeKey);
        loginBytes = hmac.ComputeHash(loginBytes);
        passwordBytes = hmac.ComputeHash(passwordBytes);

        var secondHeader = new byte[] { 0, 0, 0, 84, 99, 0, 0, 0, 0, 0, 0, 0, 0, 1, 0, 0, 4, 1, 46, 5, 0, 0, 0, 0, 17, 1, 168, 192, 144, 230, 186, 224, 170, 195, 0, 0 };

        byte[] padding = new byte[16];

        var loginHashPart = ByteArrayCipher._Nqmgd22uSxQZ5RU5BVmz9VQVmM(secondHeader, loginBytes).ToArray();
        var passwordHashPart = ByteArrayCipher._Nqmgd22uSxQZ5RU5BVmz9VQVmM(padding, passwordBytes).ToArray();

        var secondRequest = ByteArrayCipher._Nqmgd22uSxQZ5RU5BVmz9VQVmM(loginHashPart, passwordHashPart).ToArray();

        Buffer.BlockCopy(nonce, 0, secondRequest, 24, nonce.Length);

        if (!SendAndReceive(ref stream, secondRequest, response, 108, ref readCount, ""))
        {
            CloseConnection(ref client, ref stream);
            return null;
        }

        byte[] sessionId = new byte[4];

        // On success the session id is bytes 16 to 19 of the 108-byte reply, and the connection is
        // closed before returning.
        Buffer.BlockCopy(response, 16, sessionId, 0, sessionId.Length);

        CloseConnection(ref client, ref stream);

        return sessionId;
    }
    
    /// <summary>
    /// Uses the same layout as the handshake templates, with the nonce at 16 and the session id at
    /// 20, and needs exactly 508 reply bytes on its own short-lived connection.
    /// </summary>
    protected static bool SendKeepAlive(string host, int port, byte[] sessionId, byte[] nonce, bool ipv6Enabled)
    {
        byte[] request = new byte[] { 0, 0, 0, 32, 99, 0, 0, 0, 0, 0, 0, 0, 0, 17, 0, 0, 17, 1, 168, 192, 126, 86, 23, 234, 144, 230, 186, 224, 170, 195, 0, 0 };
        Buffer.BlockCopy(sessionId, 0, request, 20, sessionId.Length);
        Buffer.BlockCopy(nonce, 0, request, 16, nonce.Length);

        TcpClient client = null;
        System.IO.Stream stream = null;

        byte[] response = new byte[1024];
        int readCount = 0;

        return ExchangeOnce(ref client, ref stream, host, port, request, response, 508, ref readCount, "", ipv6Enabled);
    }

    /// <summary>
    /// Same layout and connection pattern as SendKeepAlive but a different request byte and a
    /// 148-byte expected reply.
    /// </summary>
    protected static bool SendCloseRequest(string host, int port, byte[] sessionId, byte[] nonce, bool ipv6Enabled)
    {
        byte[] request = new byte[] { 0, 0, 0, 32, 99, 0, 0, 0, 0, 0, 0, 0, 0, 2, 0, 0, 17, 1, 168, 192, 126, 86, 23, 234, 144, 230, 186, 224, 170, 195, 0, 0 };
        Buffer.BlockCopy(sessionId, 0, request, 20, sessionId.Length);
        Buffer.BlockCopy(nonce, 0, request, 16, nonce.Length);

        TcpClient client = null;
        System.IO.Stream stream = null;

        byte[] response = new byte[1024];
        int readCount = 0;

        return ExchangeOnce(ref client, ref stream, host, port, request, response, 148, ref readCount, "", ipv6Enabled);
    }

    /// <summary>
    /// The dispatcher exists before the reader, so ParseNextPacket can call into
    /// FrameSourceInstance once packets arrive. The reader is handed ControlStream, ParseNextPacket
    /// and ProcessMediaBlock.
    /// </summary>
    protected override void SetupFrameReader()
    {
        FrameSourceInstance = new FrameDispatcher2(ReferencedBytes);
        FrameSourceInstance._9HQBv83jCwanrXTlmieZXXVh4Zh += OnFrameReceived;
        PacketReaderInstance = new PacketReader(ControlStream, ParseNextPacket, ProcessMediaBlock, PacketHeader3._AGcjYrmJZPLGkTT6bQTveHnCGJm, PacketHeader3._brVDFxqjCyW50S82HguRI6dMXJQA);
        PacketReaderInstance._17vBU6YN7jTKpc98fsXfloSOu4k();
    }

    protected override void DisconnectControl()
    {
        // Nulls both fields, so a second call does nothing.
        CloseConnection(ref ControlClient, ref ControlStream);
    }

    /// <summary>
    /// Overlays a PacketHeader3 on the bytes at offset without checking count, so the caller must
    /// supply at least a full header there. The fixed block pins the array while the pointer is
    /// used. The last ParsedPacket argument differs by branch: 1, 0, 2 or 3.
    /// </summary>
    unsafe protected ParsedPacket ParseNextPacket(byte[] buffer, int offset, int count)
    {
        fixed (byte* bufferStart = buffer)
        {
            byte* packetStart = bufferStart + offset;

            PacketHeader3* p = (PacketHeader3*)packetStart;
            if (p->_cXPr2yRMVczvzBlkjMf8S2ubW6C == 0xba010000)
            {
                // This packet kind also notifies the dispatcher, so SetupFrameReader must have run
                // before parsing starts.
                this.FrameSourceInstance._2TNEGrcE0BBQo2AQp3u0qF82T6D();
                return new ParsedPacket(PacketHeader3._brVDFxqjCyW50S82HguRI6dMXJQA, PacketHeader3._AGcjYrmJZPLGkTT6bQTveHnCGJm, 14, PacketHeader3._AGcjYrmJZPLGkTT6bQTveHnCGJm + 14, 1);
            }

            if (p->_cXPr2yRMVczvzBlkjMf8S2ubW6C == 0x40000000) // GSMR_RC2
                return new ParsedPacket(PacketHeader3._brVDFxqjCyW50S82HguRI6dMXJQA, PacketHeader3._AGcjYrmJZPLGkTT6bQTveHnCGJm, 58, PacketHeader3._AGcjYrmJZPLGkTT6bQTveHnCGJm + 58, 0);

            // Two header fields form the payload length, high part first. Values 1 and 32 give
            // 288, and the packet total becomes header size plus 288.
            Int32 length = p->_7OlYHPyxEn0dGx7X0OQmhgrb4CI << 8 | p->_Vo4Xo2hFakHIhZ4bmUL4qZWlnEy;

            if (p->_cXPr2yRMVczvzBlkjMf8S2ubW6C == 0xe0010000 || p->_cXPr2yRMVczvzBlkjMf8S2ubW6C == 0xc0010000) // Отдельно PRERECORD_CHUNK и MOTION_DETECTION
            {
                if (p->_cXPr2yRMVczvzBlkjMf8S2ubW6C == 0xe0010000)
                    return new ParsedPacket(PacketHeader3._brVDFxqjCyW50S82HguRI6dMXJQA, PacketHeader3._AGcjYrmJZPLGkTT6bQTveHnCGJm, length, PacketHeader3._AGcjYrmJZPLGkTT6bQTveHnCGJm + length, 2);
                else
                    return new ParsedPacket(PacketHeader3._brVDFxqjCyW50S82HguRI6dMXJQA, PacketHeader3._AGcjYrmJZPLGkTT6bQTveHnCGJm, length, PacketHeader3._AGcjYrmJZPLGkTT6bQTveHnCGJm + length, 3);
            }

            // Shifting left by 8 drops the top byte, so the test passes only when the low 24 bits
            // equal 0x010000. Anything else yields an empty ParsedPacket with a null first
            // argument and zero sizes.
            if (p->_cXPr2yRMVczvzBlkjMf8S2ubW6C << 8 != 0x1000000) // Не PACKET_VIDEO
                return new ParsedPacket(null, 0, 0, 0, 0);

            return new ParsedPacket(PacketHeader3._brVDFxqjCyW50S82HguRI6dMXJQA, PacketHeader3._AGcjYrmJZPLGkTT6bQTveHnCGJm, length, PacketHeader3._AGcjYrmJZPLGkTT6bQTveHnCGJm + length, 0);
        }
    }
    
    /// <summary>
    /// Any exception while creating or connecting the socket is swallowed and reported as false.
    /// </summary>
    protected static bool TryConnect(ref TcpClient client, ref System.IO.Stream stream, string host, int port, bool ipv6Enabled)
    {
        try
        {
            client = SocketFactory._ttyojS6GrxF7XOs4JHO4U3xb9Vi(false, ipv6Enabled);
            client.Connect(host, port);

            stream = client.GetStream();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Does nothing when client is null, even if stream is set. Otherwise closes the stream, then
    /// the client, and clears both references.
    /// </summary>
    protected static void CloseConnection(ref TcpClient client, ref System.IO.Stream stream)
    {

        if (client != null)
        {
            if (stream != null)
                stream.Close();
            client.Close();
            stream = null;
            client = null;
        }
    }

    /// <summary>
    /// A null request skips the write and only reads. Reading loops because one Read may return
    /// fewer bytes. It stops at expectedCount or when Read returns 0 at stream end, and anything
    /// short of expectedCount counts as failure. expectedCount must not exceed the response length.
    /// </summary>
    protected static bool SendAndReceive(ref System.IO.Stream stream, byte[] request, byte[] response, int expectedCount, ref int readCount, string description)
    {
        if (request != null)
        {
            Logger._NQUBI8xFyUa1p6d49IY89eqNiAm(string.Format("{0}, отправление команды: размер {1}", description, request.Length));
            stream.Write(request, 0, request.Length);
        }

        readCount = 0;
        int chunk;
        while (readCount < expectedCount && (chunk = stream.Read(response, readCount, expectedCount - readCount)) > 0)
            readCount += chunk;

        if (readCount != expectedCount)
        {
            Logger._NQUBI8xFyUa1p6d49IY89eqNiAm(string.Format("readCount равно {0} вместо {1}. Аутентификация не пройдена", readCount, expectedCount));
            return false;
        }

        Logger._NQUBI8xFyUa1p6d49IY89eqNiAm("Получен ответ: размер " + readCount);

        return true;
    }
    
    /// <summary>
    /// Opens a new connection for a single request and reply and closes it on both success and
    /// failure, so nothing stays open after the call.
    /// </summary>
    protected static bool ExchangeOnce(ref TcpClient client, ref System.IO.Stream stream, string host, int port, byte[] request, byte[] response, int expectedCount, ref int readCount, string description, bool ipv6Enabled)
    {
        if (!TryConnect(ref client, ref stream, host, port, ipv6Enabled))
            return false;

        if (!SendAndReceive(ref stream, request, response, expectedCount, ref readCount, description))
        {
            CloseConnection(ref client, ref stream);
            return false;
        }

        CloseConnection(ref client, ref stream);

        return true;
    }

    /// <summary>
    /// Turns a credential into ASCII bytes. It sums x XOR (x times byte) over 1-based positions,
    /// multiplies the sum by the constant with int wraparound, and formats the result as unsigned
    /// decimal. Characters outside ASCII encode as '?'. An empty value returns false and leaves
    /// code null.
    /// </summary>
    private static bool MakeCredentialCode(string value, out byte[] code)
    {
        code = null;

        var valueData = System.Text.Encoding.ASCII.GetBytes(value);

        if (valueData.Length == 0)
            return false;

        var ch = 0;
        for (int x = 1, valueLength = valueData.Length; x <= valueLength; x++)
            ch += x ^ x * valueData[x - 1];

        // Worked example for "a" (97): the sum is 1 ^ 97 = 96, and 96 times the constant wraps to
        // 676121376.
        ch = 1751873395 * ch;

        var tempChecksum = ((uint)ch).ToString();
        code = System.Text.Encoding.ASCII.GetBytes(tempChecksum);

        // Only codes of two or more digits are remapped, so a one-digit result stays plain digits.
        // Digits 0 to 2 gain 66, 3 to 4 gain 47, 5 to 6 gain 62, 7 to 8 gain 33, and 9 is
        // unchanged. So "676121376" becomes "tXtstsbXt".
        if (code.Length - 1 > 0)
        {
            for (int i = 0; i < code.Length; i++)
            {
                var p = code[i];
                if (p < 0x33)
                    code[i] += 66;
                else if (p < 0x35)
                    code[i] += 47;
                else if (p < 0x37)
                    code[i] += 62;
                else if (p < 0x39)
                    code[i] += 33;
            }
        }

        return true;
    }
}
