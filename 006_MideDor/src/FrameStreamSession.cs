using System;
using System.Linq;
using System.Text;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using System.Threading;
using System.Net.Sockets;
using System.IO;
using System.Security.Cryptography;
using Gardalor.Config;

public abstract unsafe class FrameStreamSession : CameraStreamBase
{
    #region AUTHENTICATION FRAME

        protected byte[] ConnectRequestTemplate = { 0x00, 0x00, 0x00, 0x20, 0x63, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x03, 0x00, 0x06, 0x11, 0x01, 0xA8, 0xC0, 0x2B, 0x6F, 0x70, 0x9E, 0x90, 0xE6, 0xBA, 0xE0, 0xAA, 0xC3, 0x00, 0x00 };

        protected byte[] SecondaryRequestTemplate = { 0x00, 0x00, 0x00, 0x24, 0x63, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x03, 0x01, 0x03, 0x11, 0x01, 0xA8, 0xC0, 0x54, 0x77, 0xB1, 0xB3, 0x00, 0x25, 0x22, 0xBC, 0xA5, 0x69, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        protected byte[] KeepAliveTemplate = { 0x00, 0x00, 0x00, 0x20, 0x63, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x01, 0x02, 0x00, 0xA5, 0xC8, 0x02, 0x0A, 0x78, 0x73, 0x16, 0x33, 0x90, 0xE6, 0xBA, 0xE0, 0xAA, 0xC3, 0x00, 0x00 };

        protected byte[] FrameStartBytes = FrameStartCodes.GetFrameStartBytes(VideoStreamFormats.Vga);

        #endregion

    #region FRAME HEADERS

        protected byte[] ControlPacketTemplate = new byte[] { 0x00, 0x00, 0x40, 0x00, 0x00, 0x00, 0x00, 0x14 };

        protected byte[] ControlAckTemplate = new byte[] { 0x00, 0x00, 0x00, 0x88, 0x00, 0x00, 0x00, 0x14 };

        #endregion

    #region INITIALIZATION

        //полученные данные
        protected byte[] SessionToken;         //сессия
        protected byte[] ClientNonce;          //рандомные данные

        protected byte StreamIndex;
        protected int? OptionalPort;

        protected TcpClient ControlClient;
        protected Stream ControlStream;
        protected TcpClient MediaClient;
        protected Stream MediaStream;

        protected SocketPacketReader2 PacketReader;
        protected readonly VideoCodec2 HeaderValidator;
        protected VideoStreamDecoder RawFrameSource;

        protected abstract bool RequestVideoSetup();
        protected abstract bool RequestAudioSetup();
        protected abstract bool RequestStreamStart();
        protected abstract bool RequestEncryptionSetup();
        protected abstract void OnFrameReceived(RawVideoFrame frame);
        protected abstract void OnStreamDataReceived(byte[] buffer, int offset, int length, int frameLength, byte streamType);

        /// <summary>
        /// Creates a TVT decoder.
        /// </summary>
        /// <param name="conParams">The connection parameters.</param>
        /// <param name="subParams">The sub stream parameters.</param>
        public FrameStreamSession(ConnectionParameters conParams, SubStreamParameters subParams)
          : base(conParams, subParams)
        {
            // Live streams read the NAL validation switch from settings, defaulting to off.
            // Archive streams always construct the validator with it off.
            bool useNalValidation = UseNalUnitValidation("UseNalUnitValidation", false);
            HeaderValidator = new NalUnitValidator(useNalValidation);
        }

        /// <summary>
        /// Creates a TVT decoder.
        /// </summary>
        /// <param name="conParams">The connection parameters.</param>
        /// <param name="subParams">The sub stream parameters.</param>
        public FrameStreamSession(ConnectionParameters conParams, ArchiveSubStreamParameters subParams)
          : base(conParams, subParams)
        {
            HeaderValidator = new NalUnitValidator(false);
        }


        /// <summary>
        /// Performs the authentication handshake with the device.
        /// </summary>
        protected override bool OpenStream(CancellationToken token)
        {
            //Получение 4-ех байтного случайного значения rand
            ClientNonce = new byte[4];
            RNGCryptoServiceProvider rngCsp = new RNGCryptoServiceProvider();

            rngCsp.GetBytes(ClientNonce);

            // The token exchange must come first, because both following requests embed the token
            // and the nonce. Each step opens its own short-lived connection.
            SessionToken = ExchangeAuthToken(host, port, conParams.Login, conParams.Password, ClientNonce, conParams.IsIpv6Enabled);
            if (SessionToken == null) return false;


            //Отправка первого фрейма авторизации и проверка его ответа
            if (!SendSessionRequest(host, port, SessionToken, ClientNonce, conParams.IsIpv6Enabled))
            {
                return false;
            }

            //Отправка второго фрейма авторизации и проверка его ответа
            if (!SendStartRequest(host, port, SessionToken, ClientNonce, conParams.IsIpv6Enabled))
            {
                return false;
            }

            //Записываем данные для отправки в буфер
            Buffer.BlockCopy(SessionToken, 0, ConnectRequestTemplate, 20, SessionToken.Length);
            Buffer.BlockCopy(SessionToken, 0, SecondaryRequestTemplate, 20, SessionToken.Length);
            // Copying ClientNonce.Length bytes of the token works here because the token and the
            // nonce are both 4 bytes long.
            Buffer.BlockCopy(SessionToken, 0, KeepAliveTemplate, 20, ClientNonce.Length);

            Buffer.BlockCopy(ClientNonce, 0, ConnectRequestTemplate, 16, ClientNonce.Length);
            Buffer.BlockCopy(ClientNonce, 0, SecondaryRequestTemplate, 16, ClientNonce.Length);                
            Buffer.BlockCopy(ClientNonce, 0, KeepAliveTemplate, 16, ClientNonce.Length);

            // The setup requests run in a fixed order: video, audio, stream start, encryption. The
            // first one that fails ends authentication with false.
            if (!RequestVideoSetup())
            {
                return false;
            }

            if (!RequestAudioSetup())
            {
                return false;
            }

            if (!RequestStreamStart())
            {
                return false;
            }

            if (!RequestEncryptionSetup())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// This requests the session token from the device.
        /// </summary>
        /// <param name="host">The IP address or DNS name of the device to connect to.</param>
        /// <param name="port">The port used to connect to the TVT device.</param>
        /// <param name="login">The login to be applied.</param>
        /// <param name="password">The password to be applied.</param>
        /// <param name="rand">The value randomly generated at the start.</param>
        /// <param name="isIpv6Enabled"></param>
        protected static byte[] ExchangeAuthToken(string host, int port, string login, string password, byte[] rand, bool isIpv6Enabled)
        {
            //Буфер открытия команды.
            byte[] initCmd = { 0x00, 0x00, 0x00, 0x54, 0x5A, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x01, 0x00, 0x00, 0x04, 0x01, 0x2e, 0x05, 0x00, 0x00, 0x00, 0x00, 0x11, 0x01, 0xA8, 0xC0, 0x90, 0xE6, 0xBA, 0xE0, 0xAA, 0xC3, 0x00, 0x00 };
            byte[] convLogin;
            byte[] temp10 = new byte[10];
            ConvLogin(login, out convLogin);
            Buffer.BlockCopy(convLogin, 0, temp10, 0, convLogin.Length);

            byte[] temp22 = new byte[22];
            byte[] convPassword;
            byte[] passwordTemp10 = new byte[10];
            ConvLogin(password, out convPassword);
            Buffer.BlockCopy(convPassword, 0, passwordTemp10, 0, convPassword.Length);

            //Вспомогательный массив
            byte[] temp6 = new byte[6];

            //Массив для объединения данных и отправки в сокет
            byte[] temp1 = ByteArrayJoiner.Concat2(initCmd, temp10).ToArray();
            // The first message is 84 bytes: 36 header bytes, the 10-byte login code, 22 zero
            // bytes, the 10-byte password code and 6 zero bytes.
            byte[] temp2 = ByteArrayJoiner.Concat2(temp22, passwordTemp10).ToArray();

            //Объединяем данные в массив
            byte[] temp3 = ByteArrayJoiner.Concat2(temp2, temp6).ToArray();
            byte[] cmd = ByteArrayJoiner.Concat2(temp1, temp3).ToArray();

            //Копируем данные в массив cmd
            Buffer.BlockCopy(rand, 0, cmd, 24, rand.Length);

            //Соединение
            TcpClient tcpClient = null;                
            Stream stream = null;
            //Буфер для записи и передачи данных
            byte[] data = new byte[1024];
            int readCount = 0;
            if (!TryConnect(ref tcpClient, ref stream, host, port, isIpv6Enabled))
            {
                return null;
            }

            // The reply must be exactly 76 bytes. The key text is read from offset 16 up to the
            // first zero byte.
            if (!SendReceiveOrClose(ref tcpClient, ref stream, cmd, data, 76, ref readCount, "0"))
            {
                return null;
            }

            //Достаем байты сессии
            int headBitsStartIndex = 16;
            int headBitsCounter = 0;
            for (int i = 16; i < 76; i++)
            {
                if (data[i] == 0x00)
                {
                    headBitsCounter = i - 16;
                    break;
                }
            }

            string headBitsStr = Encoding.ASCII.GetString(data, headBitsStartIndex, headBitsCounter);

            // The text is Base64 and decodes into the HMAC-MD5 key. Both the login and the
            // password are hashed with this key.
            byte[] convHeadBits = Convert.FromBase64String(headBitsStr);

            byte[] loginC = Encoding.ASCII.GetBytes(login);
            byte[] passwordC = Encoding.ASCII.GetBytes(password);

            HMACMD5 hMACMD5 = new HMACMD5(convHeadBits);

            loginC = hMACMD5.ComputeHash(loginC);
            passwordC = hMACMD5.ComputeHash(passwordC);

            byte[] authFrame = {0x00, 0x00, 0x00, 0x54, 0x63, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x01, 0x00, 0x00, 0x04, 0x01, 0x2e, 0x05, 0x00, 0x00, 0x00, 0x00, 0x11, 0x01, 0xA8, 0xC0, 0x90, 0xE6, 0xBA, 0xE0, 0xAA, 0xC3, 0x00, 0x00 };
            byte[] temp16 = new byte[16];

            byte[] temp4 = ByteArrayJoiner.Concat2(authFrame, loginC).ToArray();
            // The second message is also 84 bytes: 36 header bytes, the 16-byte login hash, 16
            // zero bytes and the 16-byte password hash. The nonce is again placed at offset 24.
            byte[] temp5 = ByteArrayJoiner.Concat2(temp16, passwordC).ToArray();

            //Склеиваем полученные значения с заголовками
            byte[] temp6Mac = ByteArrayJoiner.Concat2(temp4, temp5).ToArray();
            Buffer.BlockCopy(rand, 0, temp6Mac, 24, rand.Length);

            // The reply must be exactly 108 bytes. Its four bytes at offset 16 become the session
            // token for all later requests.
            if (!SendReceiveOrClose(ref tcpClient, ref stream, temp6Mac, data, 108, ref readCount, "1"))
            {
                return null;
            }
            byte[] headBits = new byte[4];

            Buffer.BlockCopy(data, 16, headBits, 0, headBits.Length);
            CloseConnection(ref tcpClient, ref stream);

            return headBits;
        }

        /// <summary>
        /// Авторизация. 1 фрейм. 
        /// </summary>
        /// <param name="host"></param>
        /// <param name="port"></param>
        /// <param name="head"></param>
        /// <param name="rand"></param>
        /// <param name="isIpv6Enabled"></param>
        /// <returns></returns>
        protected static bool SendSessionRequest(string host, int port, byte[] head, byte[] rand,bool isIpv6Enabled)
        {
            byte[] cmd = { 0x00, 0x00, 0x00, 0x20, 0x63, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x11, 0x00, 0x00, 0x11, 0x01, 0xA8, 0xC0, 0x7E, 0x56, 0x17, 0xEA, 0x90, 0xE6, 0xBA, 0xE0, 0xAA, 0xC3, 0x00, 0x00 };
            Buffer.BlockCopy(head, 0, cmd, 20, head.Length);
            Buffer.BlockCopy(rand,0,cmd, 16, rand.Length);

            //Соединение
            TcpClient tcpClient = null;
            Stream stream = null;
            byte[] data = new byte[1024];
            int readCount = 0;
            // The connection is closed whether or not the exchange succeeds.
            return ConnectSendAndClose(ref tcpClient, ref stream, host, port, cmd, data, 508, ref readCount, "3", isIpv6Enabled);
        }

        /// <summary>
        /// Авторизация. 2 фрейм.
        /// </summary>
        /// <param name="host"></param>
        /// <param name="port"></param>
        /// <param name="head"></param>
        /// <param name="rand"></param>
        /// <param name="isIpv6Enabled"></param>
        /// <returns></returns>
        protected static bool SendStartRequest(string host, int port, byte[] head, byte[] rand, bool isIpv6Enabled)
        {
            byte[] cmd = { 0x00, 0x00, 0x00, 0x20, 0x63, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x02, 0x00, 0x00, 0x11, 0x01, 0xA8, 0xC0, 0x7E, 0x56, 0x17, 0xEA, 0x90, 0xE6, 0xBA, 0xE0, 0xAA, 0xC3, 0x00, 0x00 };
            Buffer.BlockCopy(head, 0, cmd, 20, head.Length);
            Buffer.BlockCopy(rand, 0, cmd, 16, rand.Length);

            //Соединение
            TcpClient tcpClient = null;
            Stream stream = null;
            byte[] data = new byte[1024];
            int readCount = 0;
            return ConnectSendAndClose(ref tcpClient, ref stream, host, port, cmd, data, 148, ref readCount, "4", isIpv6Enabled);
        }

    #endregion

    #region VIDEO
    /// <summary>
    /// This method creates the frame source and starts receiving packets from the device.
    /// It also sets the callback methods for video streams.
    /// </summary>
    protected override void PlaybackLoop(CancellationToken token)
        {
            RawFrameSource = new VideoStreamDecoder(memoryManager);

            //Подписка на кадры
            RawFrameSource.FrameReceived += OnFrameReceived;

            PacketReader = new SocketPacketReader2(ControlStream, ParseFrameHeader, OnStreamDataReceived, NalUnitHeader.HeaderSize, NalUnitHeader.StartCode);

            PacketReader.ReadPackets(token);
        }

        /// <summary>
        /// This closes the connection.
        /// </summary>
        protected override void ClearSources()
        {
            CloseConnection(ref ControlClient, ref ControlStream);
        }

        /// <summary>
        /// Determines the kind and the length of the packet that starts at the given offset.
        /// </summary>
        protected PacketHeaderInfo ParseFrameHeader(byte[] buffer, int offset, int count)
        {
            fixed (byte* bufferPtr = buffer)
            {
                NalUnitHeader* header = (NalUnitHeader*)(bufferPtr + offset);

                // Header values are compared as raw 32-bit words read straight from the buffer at
                // offset, so each constant matches one fixed byte pattern at the start of the
                // packet. A match here first closes the frame being collected, then reports a
                // fixed 14-byte body with stream type 1.
                if (header->PayloadLength == 0xBA010000u)
                {
                    RawFrameSource.CompleteFrame();
                    return new PacketHeaderInfo(NalUnitHeader.StartCode, NalUnitHeader.HeaderSize, 14, NalUnitHeader.HeaderSize + 14, 1);
                }

                if (header->PayloadLength == 0x40000000u)
                {
                    return new PacketHeaderInfo(NalUnitHeader.StartCode, NalUnitHeader.HeaderSize, 58, NalUnitHeader.HeaderSize + 58, 0);
                }

                // For the remaining header kinds the body length is a 16-bit value, with TypeCode
                // as the high byte and SubType as the low byte. For example, TypeCode 0x05 and
                // SubType 0x10 give 0x0510 = 1296 bytes.
                int length = header->TypeCode << 8 | header->SubType;

                // These two markers carry the same length field and differ only in the stream type
                // passed on: 2 for the first marker and 3 for the second.
                if (header->PayloadLength == 0xE0010000u || header->PayloadLength == 0xC0010000u)
                {
                    if (header->PayloadLength == 0xE0010000u)
                    {
                        return new PacketHeaderInfo(NalUnitHeader.StartCode, NalUnitHeader.HeaderSize, length, NalUnitHeader.HeaderSize + length, 2);
                    }

                    return new PacketHeaderInfo(NalUnitHeader.StartCode, NalUnitHeader.HeaderSize, length, NalUnitHeader.HeaderSize + length, 3);
                }

                // The left shift by 8 drops the top byte, so only the lower three bytes are
                // checked. Any value of the form 0xXX010000 becomes 0x01000000 and passes.
                // Anything else gets a null start code and zero lengths, meaning the packet is not
                // recognised.
                if (header->PayloadLength << 8 != 0x01000000u)
                {
                    return new PacketHeaderInfo(null, 0, 0, 0, 0);
                }

                // Any other packet that passes the three-byte check is reported as stream type 0
                // with the 16-bit length.
                return new PacketHeaderInfo(NalUnitHeader.StartCode, NalUnitHeader.HeaderSize, length, NalUnitHeader.HeaderSize + length, 0);
            }
        }

    #endregion

    #region UTIL

    #region SendCmdTVT (QueryTVTForInit)

    /// <summary>
    /// This method connects the TVT socket, sends a message, and receives the response.
    /// </summary>
    /// <param name="host">The IP address or DNS name of the device to connect to.</param>
    /// <param name="port">The port used to connect to the TVT device.</param>
    /// <param name="cmd">The message to be sent.</param>
    /// <param name="data">The buffer to use for reading and sending data.</param>
    /// <param name="readSize">The expected size of the response.</param>
    /// <param name="readCount">How much data we actually read in bytes.</param>
    /// <param name="str">a helper string to be displayed in the log.</param>
    /// <param name="isIpv6Enabled"></param>
    protected static bool ConnectSendAndClose(ref TcpClient client, ref Stream stream, string host, int port, byte[] cmd, byte[] data, int readSize, ref int readCount, string str,
        bool isIpv6Enabled)
        {
            if (!TryConnect(ref client, ref stream, host, port, isIpv6Enabled))
            {
                return false;
            }

            if (!SendReceiveOrClose(ref client, ref stream, cmd, data, readSize, ref readCount, str))
            {
                return false;
            }

            CloseConnection(ref client, ref stream);

            return true;
        }
    private static bool SendReceiveOrClose(ref TcpClient client, ref Stream stream, byte[] cmd, byte[] data, int readSize, ref int readCount, string str)
    {
        bool received = false;
        try
        {
            received = SendRecievingCmdTVT(ref stream, cmd, data, readSize, ref readCount, str);
        }
        finally
        {
            if (!received)
            {
                CloseConnection(ref client, ref stream);
            }
        }
        return received;
    }
    #endregion

    #region ConvLogin (GetAvatar)

    /// <summary>
    /// Преобразует имя в 10-байтный код для запроса авторизации.
    /// </summary>
    /// <param name="name"></param>
    /// <param name="convLogin"></param>
    /// <returns></returns>
    private static bool ConvLogin(string name, out byte[] convLogin)
    {
        convLogin = null;

        byte[] szName = Encoding.ASCII.GetBytes(name);

        if (szName.Length == 0)
        {
            return false;
        }

        // Each byte is weighted by its 1-based position. Multiplication binds tighter than XOR, so
        // each term is i ^ (i * byte).
        int v1 = 0;
        for (int i = 1, j = szName.Length; i <= j; i++)
        {
            v1 += i ^ i * szName[i - 1];
        }

        // The multiplication wraps silently in the default unchecked context, and the uint cast
        // below makes the result non-negative. For the name "a": 1 ^ 97 = 96, 96 * 1751873395
        // wraps to 676121376, which gives the 9-digit string "676121376".
        v1 *= 1751873395;

        // A uint has at most 10 decimal digits (4294967295), so the result always fits the 10-byte
        // fields the caller copies it into.
        convLogin = Encoding.ASCII.GetBytes(((uint)v1).ToString());

        // A one-digit string is returned without the remapping below.
        if (convLogin.Length - 1 > 0)
        {
            byte v2;

            //Преобразоавание логина в массив бате
            for (int i = 0, j = convLogin.Length; i < j; i++)
            {
                v2 = convLogin[i];
                // Each ASCII digit is shifted to another character: '0'-'2' get +66, '3'-'4' get
                // +47, '5'-'6' get +62, '7'-'8' get +33, and '9' (57) is left unchanged. For
                // example, '6' (54) becomes 't' (116).
                if (v2 < 51)
                {
                    convLogin[i] += 66;
                }
                else if (v2 < 53)
                {
                    convLogin[i] += 47;
                }
                else if (v2 < 55)
                {
                    convLogin[i] += 62;
                }
                else if (v2 < 57)
                {
                    convLogin[i] += 33;
                }
            }
        }

        return true;
    }
    #endregion

    #region Connection
    protected static bool TryConnect(ref TcpClient client, ref Stream stream, string host, int port, bool isIpv6Enabled)
    {
        try
        {
            // Any exception from creating the client, connecting or getting the stream is reported
            // as false. A client that was already created is then closed.
            client = SocketFactory.CreateClient(false, isIpv6Enabled);
            client.Connect(host, port);
            stream = client.GetStream();
        }
        catch (Exception)
        {
            if (client != null)
            {
                client.Close();
                client = null;
            }
            return false;
        }

        return true;
    }

    /// <summary>
    /// Закрытие подключения
    /// </summary>
    /// <param name="tcpClient"></param>
    /// <param name="stream"></param>
    protected static void CloseConnection(ref TcpClient tcpClient, ref Stream stream)
    {
        // The stream and the client are closed and their references cleared.
        if (stream != null)
        {
            stream.Close();
            stream = null;
        }
        if (tcpClient != null)
        {
            tcpClient.Close();
            tcpClient = null;
        }
    }

    /// <summary>
    /// Отправка команды авторизации на камеру, и получение информации о ее успешности
    /// </summary>
    /// <param name="stream"></param>
    /// <param name="cmd"></param>
    /// <param name="data"></param>
    /// <param name="readSize"></param>
    /// <param name="readCount"></param>
    /// <param name="str"></param>
    /// <returns></returns>
    protected static bool SendRecievingCmdTVT(ref Stream stream, byte[] cmd, byte[] data, int readSize, ref int readCount, string str)
        {
            // With a null command nothing is sent and only a reply is read.
            if (cmd != null)
            {
                Logger.Log(string.Format("{0}, отправление команды: размер {1}", str, cmd.Length));
                stream.Write(cmd, 0, cmd.Length);
            }

            // Reading continues until the whole reply has arrived. A reply cut short because the
            // peer closed the connection counts as failed authentication.
            readCount = 0;
            int read;
            while (readCount < readSize && (read = stream.Read(data, readCount, readSize - readCount)) > 0)
            {
                readCount += read;
            }
            if (readCount != readSize)
            {
                Logger.Log(string.Format("readCount равно {0} вместо {1}. Аутентификация не пройдена", readCount, readSize));
                return false;
            }
            

            Logger.Log(string.Concat("Получен ответ: размер ", readCount));
            return true;
        }
    #endregion

    #endregion


}
