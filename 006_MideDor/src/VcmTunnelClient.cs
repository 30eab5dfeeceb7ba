/*
 * Drives a camera streaming session over HTTP in four steps, then hands the media socket to a
 * frame reader. Open first makes a GET socket and a POST socket that share a random session
 * cookie. It then sends SETUP and opens a third socket for media before sending START, and each
 * step reads values from the reply into _settings for the next step. Send and Receive pick a
 * socket by command type: most commands go out on the POST socket, and their replies are read from
 * the GET socket. Close sends STOP and CLOSE, then shuts all three sockets.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using MideDor.DevCon.DLink.Models.DLink_3420_66xxCam.Video;
using System.Threading;
using MacroscopSDK;

/// <summary>
/// Keeps one session: its three sockets, the tokens the camera returns, and a CSeq counter. Call
/// Open before ReceiveStreams, because ReceiveStreams reads from _mediaClient, which only
/// OpenMediaChannel creates.
/// </summary>
public class VcmTunnelClient {
    /// <summary>
    /// The GET socket carries the Init1 request and receives the replies to every command except
    /// Init3_2; the POST socket carries every command that is not Init1 or Init3_1.
    /// </summary>
    protected TcpClient _controlGetClient;
    protected TcpClient _controlPostClient;
    /// <summary>
    /// The socket that OpenMediaChannel opens to downstream.cgi; after the handshake its stream
    /// goes to MjpegStreamReader.
    /// </summary>
    protected TcpClient _mediaClient;
    protected string host;
    protected int _port;
    protected string Path2;
    protected bool _useExtendedBuffers;
    protected bool _socketOption;
    protected NetworkCredential Credentials2;
    protected CodecSettings _settings;
    /// <summary>
    /// Passed to BuildPacket as the second byte of a SETUP packet. The constructor sets it only for
    /// VideoAndAudio and VideoOnly, so for any other stream type it keeps the byte default of 0.
    /// </summary>
    protected byte _setupChannelByte;
    /// <summary>
    /// Used as CSeq and raised after SETUP, after the media acknowledgement and after START. So
    /// SETUP carries 1, START carries 3, and a STOP sent after a full Open carries 4.
    /// </summary>
    protected int _sequence = 1;
    /// <summary>
    /// Handed to ReadResponse as waitTime, which is the pause before it checks a last time whether
    /// more data has arrived.
    /// </summary>
    protected int _readTimeout = 200;
    protected string _httpVersion = "HTTP/1.1";
    /// <summary>
    /// Passed to ReadResponse as the terminator. Only a START read searches for it.
    /// </summary>
    protected byte[] _headerTerminator = new byte[] { 13, 10, 13, 10 };

    /// <summary>
    /// Stores connection settings and opens no socket. Sockets are made only in Open.
    /// </summary>
    public VcmTunnelClient(NetworkCredential credentials, string cameraHost, int port, bool useExtendedBuffers, VcmStreamType streamType, string profileName, bool socketOption) {
        Credentials2 = credentials;
        host = cameraHost;
        _port = port;
        Path2 = "/cgi-bin/control.cgi";
        _useExtendedBuffers = useExtendedBuffers;
        _settings = new CodecSettings();
        _settings.StreamType = streamType;
        _settings.ProfileName = profileName;
        // The setup byte is chosen here, once, from the stream type, and SendCommand uses it for
        // every SETUP packet.
        if (streamType == VcmStreamType.VideoAndAudio) {
            _setupChannelByte = 193;
        }
        else if (streamType == VcmStreamType.VideoOnly) {
            _setupChannelByte = 145;
        }

        _socketOption = socketOption;
    }

    /// <summary>
    /// Frames each known command with BuildPacket, using a fixed second byte per type, a leading 0
    /// and a trailing 61. Init1, Init2 and the Init3 types fall through to plain ASCII, so HTTP
    /// requests go out unframed. Returns false on a null stream or empty data, and returns false if
    /// the write throws, after logging the data.
    /// </summary>
    public static bool SendCommand(NetworkStream stream, string data, VcmCommandType commandType, byte setupByte) {
        try {
            // An empty or null payload sends nothing and returns false. Callers treat that the
            // same as a failed write.
            if (stream is object && !string.IsNullOrEmpty(data)) {
                byte[] packet;
                if (commandType == VcmCommandType.Setup) {
                    packet = BuildPacket(data, 0, setupByte, 61);
                }
                // START
                else if (commandType == VcmCommandType.Start) {
                    packet = BuildPacket(data, 0, 93, 61);
                }
                else if (commandType == VcmCommandType.Location) {
                    packet = BuildPacket(data, 0, 0, 61);
                }
                // KEEP-ALIVE
                else if (commandType == VcmCommandType.KeepAlive) {
                    packet = BuildPacket(data, 0, 57, 61);
                }
                // STOP
                else if (commandType == VcmCommandType.Stop) {
                    packet = BuildPacket(data, 0, 93, 61);
                }
                // CLOSE
                else if (commandType == VcmCommandType.Close) {
                    packet = BuildPacket(data, 0, 25, 61);
                }
                else {
                    // HTTP handshake requests are sent exactly as written, with no added framing
                    // bytes.
                    packet = Encoding.ASCII.GetBytes(data);
                }

                stream.Write(packet, 0, packet.Length);
                return true;
            }

            return false;
        }
        catch (Exception ex) {
            ErrorLogger.LogError(ex, "Ошибка при посылки данных камере по протоколу VCM: \n" + data);
            return false;
        }
    }
    /// <summary>
    /// Reads one reply into a growing buffer and returns it as ASCII, or null on a null stream or
    /// an exception. STOP and CLOSE return null at once without reading, because their callers
    /// never read a reply.
    /// </summary>
    public static string ReadResponse(NetworkStream stream, byte[] terminator, int waitTime, VcmCommandType commandType) {
        try {
            // This early null is expected for STOP and CLOSE. Only Send results decide whether
            // those commands succeeded.
            if (stream is null || commandType == VcmCommandType.Stop || commandType == VcmCommandType.Close) {
                return null;
            }

            var receivedAnswer = new byte[102400];
            var bufferSize = 1;
            // For START the stream is read one byte at a time, so the loop can stop right at the
            // terminator. Otherwise bytes after the reply would be pulled into this buffer. Every
            // other command reads in blocks of up to 5120 bytes.
            if (commandType != VcmCommandType.Start)
                bufferSize = 5120;
            // отвечает ли камера на VcmCommandType.START
            var hasStartAnswer = -1;
            // т.к. мы не знаем сколько пришло в стрим байт с ответом, читаем пакетами пока не закончится
            int receivedBytesCnt = 0, receivedInBlockBytesCnt;
            // Each read appends at receivedBytesCnt. The loop ends when Read returns 0, when the
            // START terminator is found, or when no data is pending even after the wait.
            while ((receivedInBlockBytesCnt = stream.Read(receivedAnswer, receivedBytesCnt, bufferSize)) > 0) {
                receivedBytesCnt += receivedInBlockBytesCnt;
                // Keeps room for the next read. For example, after 98000 bytes in a 102400-byte
                // buffer, 98000 + 5120 exceeds the size, so the buffer doubles to 204800.
                while (receivedBytesCnt + bufferSize > receivedAnswer.Length)
                    Array.Resize(ref receivedAnswer, receivedAnswer.Length * 2);

                // отвечает ли камера на VcmCommandType.START
                if (commandType == VcmCommandType.Start)
                {
                    // Searches the bytes read so far for the terminator. Only a match at an index
                    // above 0 ends the loop.
                    hasStartAnswer = ByteSearch.IndexOf2(receivedAnswer, terminator, 0, receivedBytesCnt);
                    if (hasStartAnswer > 0)
                        break;
                }

                // Having no data pending is not taken as the end straight away. The loop sleeps
                // for waitTime and checks once more, so a reply that arrives in pieces is still
                // collected.
                if (stream.DataAvailable == false) {
                    ThreadHelper.SleepSafely(waitTime);
                    if (stream.DataAvailable == false) {
                        break;
                    }
                }
            }

            // Only the bytes actually received are decoded. The unused tail of the buffer is not
            // included.
            return Encoding.ASCII.GetString(receivedAnswer, 0, receivedBytesCnt);
        }
        catch (Exception ex) {
            ErrorLogger.LogError(ex, "Ошибка при чтении данных с камеры по протоколу VCM при установлении соединения.");
            return null;
        }
    }

    /// <summary>
    /// Runs the four steps in order and stops at the first one that returns false. Sockets opened
    /// by earlier steps stay open, so a caller needs Close to release them after a failed Open.
    /// </summary>
    public virtual bool Open() {
        // 1. Отправляем GET - и POST - запросы к камере,
        // получаем ответ от сервера и 
        // получаем токен 'sid' для создания сессионного соединения с камерой.
        if (!OpenTunnel())
            return false;

        // 2. Отправляем запрос на инициализацию сессионного соединения SETUP
        // и получаем ответ на него XSETUP_SYN_ACK и токен 'session'.
        if (!SendSetup())
            return false;

        // 3. Отправляем запросы на инициализацию медиа - соединения с камерой
        // и получения ответа от нее.
        if (!OpenMediaChannel())
            return false;

        // 4. Отправляем сообщение START.
        if (!SendStart())
            return false;

        return true;
    }
    /// <summary>
    /// Close works whether or not Open fully succeeded: each socket is closed only if it exists,
    /// and each in its own try block, so a failure on one does not skip the others.
    /// </summary>
    public virtual void Close() {
        try {
            // 1. Отправляем запросы на завершении сессионного соединения -
            // STOP и CLOSE.
            if (!SendStop())
                throw new ApplicationException("STOP failed");
            // If STOP fails, the exception skips CLOSE, but the sockets below are still closed.
            if (!SendClose())
                throw new ApplicationException("CLOSE failed");
        }
        catch (Exception ex) {
            ErrorLogger.LogError(ex, "");
        }

        try {
            if (_controlGetClient is object) {
                // One-millisecond timeouts are set before closing the socket, and the field is
                // then set to null so a repeated Close skips it.
                _controlGetClient.SendTimeout = 1;
                _controlGetClient.ReceiveTimeout = 1;
                _controlGetClient.Close();
                _controlGetClient = null;
            }
        }
        catch (Exception ex) {
            ErrorLogger.LogError(ex, "");
        }

        try {
            if (_controlPostClient is object) {
                _controlPostClient.SendTimeout = 1;
                _controlPostClient.ReceiveTimeout = 1;
                _controlPostClient.Close();
                _controlPostClient = null;
            }
        }
        catch (Exception ex) {
            ErrorLogger.LogError(ex, "");
        }

        try {
            if (_mediaClient is object) {
                _mediaClient.SendTimeout = 1;
                _mediaClient.ReceiveTimeout = 1;
                _mediaClient.Close();
                _mediaClient = null;
            }
        }
        catch (Exception ex) {
            ErrorLogger.LogError(ex, "");
        }
    }
    /// <summary>
    /// Builds one TaggedCallback for video when the stream type has video and one for audio when it
    /// has audio, then reads frames until ReadFrames returns. It needs a successful Open, because
    /// _mediaClient must already exist.
    /// </summary>
    public virtual void ReceiveStreams(Action<byte[], string> videoCallback, Action<byte[], string> audioCallback, Action<MotionBlock[]> motionCallback, Action<byte[]> rawCallback, CancellationToken token) {
        var listalistner = new List<TaggedCallback>();
        if (_settings.StreamType == VcmStreamType.VideoAndAudio || _settings.StreamType == VcmStreamType.VideoOnly) {
            var listener = new TaggedCallback(videoCallback, _settings.ProfileName);
            listalistner.Add(listener);
        }

        if (_settings.StreamType == VcmStreamType.VideoAndAudio || _settings.StreamType == VcmStreamType.AudioOnly) {
            var listener = new TaggedCallback(audioCallback, _settings.CodecNames);
            listalistner.Add(listener);
        }

        // With a stream type that has neither video nor audio the list stays empty and an
        // exception is thrown instead of reading.
        if (listalistner.Count > 0) {
            // SendKeepAlive is passed as a delegate, so the reader can send keep-alive messages on
            // the POST socket while it reads from the media socket.
            var receiver = new MjpegStreamReader(_mediaClient.GetStream(), listalistner, SendKeepAlive, motionCallback, rawCallback);
            receiver.ReadFrames(token);
        }
        else {
            throw new ApplicationException("Не удалось запустить прием данных по Vcm");
        }
    }
    /// <summary>
    /// Sends the GET request and reads the reply, requiring status 200, and stores the SID value in
    /// StreamName. Then it sends the POST request on a second socket and stores the value after
    /// OPEN in VideoCodecName. Later commands use that value as their target.
    /// </summary>
    private bool OpenTunnel() {
        try {
            // Отправляем запросы.
            // Создаем уникальный идентификатор, который отсылаем в каждом запросе:
            var sid = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
            // A 16-byte Guid always encodes to 24 Base64 characters, and the last two are padding.
            // Keeping 22 characters drops them.
            sid = sid.Remove(22);

            // Формируем http запрос.
            _controlGetClient = SocketFactory.CreateClient(_useExtendedBuffers, _socketOption);
            // Both requests carry the same sid in x-sessioncookie, which links the GET and POST
            // sockets to one session.
            var getRequestString = string.Format("GET {0} {1}\r\nx-sessioncookie: {2}\r\nAccept: application/x-vvtk-tunnelled\r\nUser-Agent: {3}\r\nHost: {4}\r\nCache-Control: no-cache\r\nAuthorization: Basic {5}\r\n\r\n", Path2, _httpVersion, sid, ClientInfo.UserAgent, host, BasicAuthEncoder.EncodeBasic(Credentials2.UserName, Credentials2.Password));

            _controlPostClient = SocketFactory.CreateClient(_useExtendedBuffers, _socketOption);
            var postRequestString = string.Format("POST {0} {1}\r\nx-sessioncookie: {2}\r\nContent-Type: application/x-vvtk-tunnelled\r\nUser-Agent: {3}\r\nHost: {4}\r\nContent-Length: {5}\r\nCache-Control: no-cache\r\nAuthorization: Basic {6}\r\n\r\n", Path2, _httpVersion, sid, ClientInfo.UserAgent, host, "37560", BasicAuthEncoder.EncodeBasic(Credentials2.UserName, Credentials2.Password));

            // Подключаемся к камере.
            _controlGetClient.Connect(host, _port);

            // Отправляем запросы и получаем ответ на них.
            Logger.Log("Начинается отправление GET-запроса: " + Environment.NewLine + ("Запрос: " + getRequestString.Replace(BasicAuthEncoder.EncodeBasic(Credentials2.UserName, Credentials2.Password), "***")));
            // The Init1 type sends this request on the GET socket.
            if (!Send(getRequestString, VcmCommandType.Init1)) {
                Logger.Log("Неудача при посылке GET-запроса камере.");
                return false;
            }

            // The reply is read from the GET socket, in 5120-byte blocks.
            var responseString = Receive(_readTimeout, VcmCommandType.Init1);
            if (responseString is null) {
                Logger.Log("Ошибка при чтении ответа на GET-запрос.");
                return false;
            }

            Logger.Log("Получен ответ на GET-запрос: " + Environment.NewLine + ("Ответ: " + responseString));

            // Получаем статус полученного ответа от камеры.
            var statusCode = _NJMsA4zjUrgaDc3OvGUPR9Ga6viA.GetFieldValue(responseString, _httpVersion, new[] { ' ' }, new[] { ' ' });
            // An empty status fails at once. A status that is not numeric makes Convert.ToInt32
            // throw, and the catch turns that into false.
            if (statusCode == string.Empty || Convert.ToInt32(statusCode) != 200) {
                return false;
            }

            // Получаем токен 'sid'.
            _settings.StreamName = _NJMsA4zjUrgaDc3OvGUPR9Ga6viA.GetFieldValue(responseString, "SID", new[] { ':' }, new[] { '\r', '\n' });
            _settings.StreamName = _settings.StreamName.Trim();
            Logger.Log("Начинается отправление POST-запроса: " + Environment.NewLine + ("Запрос: " + postRequestString.Replace(BasicAuthEncoder.EncodeBasic(Credentials2.UserName, Credentials2.Password), "***")));
            _controlPostClient.Connect(host, _port);
            if (!Send(postRequestString, VcmCommandType.Init2)) {
                Logger.Log("Неудача при посылке POST-запроса камере.");
                return false;
            }

            responseString = Receive(_readTimeout, VcmCommandType.Init2);
            if (responseString is null) {
                Logger.Log("Ошибка при чтении ответа OPEN.");
                return false;
            }

            Logger.Log("Получен ответ OPEN: " + Environment.NewLine + ("Ответ: " + responseString));
            // VideoCodecName holds the word after OPEN. SETUP, START, KEEP_ALIVE, STOP and CLOSE
            // all use it as their target, and replies are parsed for it.
            _settings.VideoCodecName = _NJMsA4zjUrgaDc3OvGUPR9Ga6viA.GetFieldValue(responseString, "OPEN", new[] { ' ' }, new[] { ' ' });
            return true;
        }
        catch (Exception ex) {
            ErrorLogger.LogError(ex, "");
            return false;
        }
    }
    /// <summary>
    /// Builds the SETUP text, passes it through _bXWdGCkkbJeZwhE4IDfoTfWNPbF, and sends it framed
    /// with _setupChannelByte. It reads the reply from the GET socket, requires "200" after the
    /// target value, and stores the Session value in AudioCodecName.
    /// </summary>
    private bool SendSetup() {
        try {
            // Формируем запрос SETUP.
            var content = string.Empty;
            var mediaType = string.Empty;
            // For stream types other than these two, ChNo and Accept are sent empty.
            if (_settings.StreamType == VcmStreamType.VideoAndAudio) {
                content = "avboth";
                mediaType = "audio/g7221,audio/g729,audio/aac,video/jpeg,video/mp4v,";
            }
            else if (_settings.StreamType == VcmStreamType.VideoOnly) {
                content = "vonly";
                mediaType = "video/jpeg,video/mp4v,";
            }

            // Transport is always HTTP. CSeq is the current _sequence, which is 1 on the first
            // Open.
            var setupRequestString = string.Format("SETUP {0} \r\nCSeq: {1}\r\nChDir: downstream\r\nChNo: {2}\r\nAccept: {3}\r\nTransport: {4}\r\n\r\n", _settings.VideoCodecName, _sequence, content, mediaType, "HTTP");

            // Кодируем запрос в базовое 64 представление.
            setupRequestString = _E7gjDz2m78iQKBepun5V0b3BIT._bXWdGCkkbJeZwhE4IDfoTfWNPbF(setupRequestString);

            // Отправляем запрос
            Logger.Log("Начинается отправление запроса SETUP: " + Environment.NewLine + ("Запрос: " + setupRequestString));
            if (!Send(setupRequestString, VcmCommandType.Setup)) {
                Logger.Log("Неудача при посылке камере SETUP.");
                return false;
            }

            // The counter rises as soon as the send succeeds, before the reply is checked.
            _sequence = _sequence + 1;
            // Получаем ответ на запрос SETUP:
            var responseString = Receive(_readTimeout, VcmCommandType.Setup);
            if (responseString is null) {
                Logger.Log("Ошибка при чтении ответа XSETUP_SYN_ACK.");
                return false;
            }

            Logger.Log("Получен ответ XSETUP_SYN_ACK: " + Environment.NewLine + ("Ответ: " + responseString));

            // Получаем код ответа сервера.
            var statusCode = _NJMsA4zjUrgaDc3OvGUPR9Ga6viA.GetFieldValue(responseString, _settings.VideoCodecName, new[] { ' ' }, new[] { '\r', '\n' });
            if (!statusCode.Contains("200")) {
                Logger.Log("Сервер вернул код " + statusCode + ".");
                return false;
            }

            // Получаем token 'session':
            _settings.AudioCodecName = _NJMsA4zjUrgaDc3OvGUPR9Ga6viA.GetFieldValue(responseString, "Session", new[] { ':' }, new[] { '\r', '\n' }).Trim();
            return true;
        }
        catch (Exception ex) {
            ErrorLogger.LogError(ex, "");
            return false;
        }
    }
    /// <summary>
    /// Opens the media socket and sends a GET for downstream.cgi that carries the SID. The first
    /// acknowledgement is read from the GET socket and must contain "200". A second reply, an HTTP
    /// status line, is then read from the media socket and must be exactly 200.
    /// </summary>
    private bool OpenMediaChannel() {
        try {
            // Отправляем запрос GET к камере.
            _mediaClient = SocketFactory.CreateClient(_useExtendedBuffers, _socketOption);
            // The SID from OpenTunnel goes in the query string. The credentials are sent again
            // here, because this is a new socket.
            var getRequestString = string.Format("GET {0}?SID={1} {2}\r\nAccept: */*\r\nHost: {3}\r\nUser-Agent: {4}\r\nCache-Control: no-cache\r\nAuthorization: Basic {5}\r\n\r\n", "/cgi-bin/downstream.cgi", _settings.StreamName, _httpVersion, host, ClientInfo.UserAgent, BasicAuthEncoder.EncodeBasic(Credentials2.UserName, Credentials2.Password));
            _mediaClient.Connect(host, _port);
            Logger.Log("Начинается отправление GET-запроса: " + Environment.NewLine + ("Запрос: " + getRequestString.Replace(BasicAuthEncoder.EncodeBasic(Credentials2.UserName, Credentials2.Password), "***")));
            if (!Send(getRequestString, VcmCommandType.Init3_1)) {
                Logger.Log("Неудача при посылке GET-запроса камере.");
                return false;
            }

            // Init3_1 is not Init3_2, so Receive reads this acknowledgement from the GET socket,
            // not from the media socket the request went out on.
            var responseString = Receive(_readTimeout, VcmCommandType.Init3_1);
            if (responseString is null) {
                Logger.Log("Ошибка при чтении ответа JMEDIA_CH_ACK.");
                return false;
            }

            Logger.Log("Получен ответ JMEDIA_CH_ACK: " + Environment.NewLine + ("Ответ: " + responseString));

            // Получаем статус ответа.
            var strStatus = _NJMsA4zjUrgaDc3OvGUPR9Ga6viA.GetFieldValue(responseString, _settings.VideoCodecName, new[] { ' ' }, new[] { '\r', '\n' });
            if (!strStatus.Contains("200")) {
                Logger.Log("Сервер вернул код " + strStatus + ", подтверждении сообщения MEDIA.");
                return false;
            }

            // The counter also rises after the media acknowledgement, which is why START carries 3
            // after a first Open.
            _sequence = _sequence + 1;
            // Вернулся заголовок, над его анализом не буду работать, тупо жду ответ 'HTTP/1.1 200 OK'.
            responseString = Receive(_readTimeout, VcmCommandType.Init3_2);
            if (responseString is null) {
                Logger.Log("Ошибка при чтении ответа на GET-запрос.");
                return false;
            }

            // This reply comes from the media socket. An empty or non-numeric status leads to
            // false, the second through the catch block.
            strStatus = _NJMsA4zjUrgaDc3OvGUPR9Ga6viA.GetFieldValue(responseString, _httpVersion, new[] { ' ' }, new[] { ' ' });
            if (strStatus == string.Empty || Convert.ToInt32(strStatus) != 200) {
                return false;
            }

            return true;
        }
        catch (Exception ex) {
            ErrorLogger.LogError(ex, "");
            return false;
        }
    }
    /// <summary>
    /// Sends START with the Session token and the current CSeq, then reads the reply one byte at a
    /// time until the terminator. It requires "200" after the target value and raises the counter
    /// only on success.
    /// </summary>
    private bool SendStart() {
        try {
            // Формируем запрос START.
            var startRequestString = string.Format("START_STREAM {0} \r\nSession: {1}\r\nCSeq: {2}\r\nChDir: downstream\r\n\r\n", _settings.VideoCodecName, _settings.AudioCodecName, _sequence);

            // Кодируем запрос в базовое 64 представление.
            startRequestString = _E7gjDz2m78iQKBepun5V0b3BIT._bXWdGCkkbJeZwhE4IDfoTfWNPbF(startRequestString);
            Logger.Log("Начинается отправление START_STREAM: " + Environment.NewLine + ("Запрос: " + startRequestString));
            if (!Send(startRequestString, VcmCommandType.Start)) {
                Logger.Log("Неудача при посылке камере START.");
                return false;
            }

            // The reply is read from the GET socket, and only up to the terminator.
            var responseString = Receive(_readTimeout, VcmCommandType.Start);
            if (responseString is null) {
                Logger.Log("Ошибка при чтении ответа NSTART_STREAM_ACK.");
                return false;
            }

            Logger.Log("Получен ответ NSTART_STREAM_ACK: " + Environment.NewLine + ("Ответ: " + responseString));

            // Получаем статус ответа.
            var strStatus = _NJMsA4zjUrgaDc3OvGUPR9Ga6viA.GetFieldValue(responseString, _settings.VideoCodecName, new[] { ' ' }, new[] { '\r', '\n' });
            if (!strStatus.Contains("200")) {
                Logger.Log("Сервер вернул код " + strStatus + ", при подтверждении сообщения START.");
                return false;
            }

            // The counter rises only after a confirmed START, so a failed START leaves it
            // unchanged.
            _sequence = _sequence + 1;
            return true;
        }
        catch (Exception ex) {
            ErrorLogger.LogError(ex, "");
            return false;
        }
    }
    /// <summary>
    /// Sends one KEEP_ALIVE on the POST socket and reads no reply. MjpegStreamReader calls it
    /// through the delegate given in ReceiveStreams.
    /// </summary>
    private bool SendKeepAlive() {
        try {
            // Формируем запрос keep-alive.
            var KeepALiveRequestString = string.Format("KEEP_ALIVE {0} \r\nRecReport: plf=0\r\n\r\n", _settings.VideoCodecName);

            // Кодируем запрос в базовое 64 представление.
            KeepALiveRequestString = _E7gjDz2m78iQKBepun5V0b3BIT._bXWdGCkkbJeZwhE4IDfoTfWNPbF(KeepALiveRequestString);

            // Отправлем запрос keep-alive
            if (!Send(KeepALiveRequestString, VcmCommandType.KeepAlive)) {
                Logger.Log("Неудача при посылке камере KEEP-ALIVE.");
                return false;
            }

            return true;
        }
        catch (Exception ex) {
            ErrorLogger.LogError(ex, "");
            return false;
        }
    }
    /// <summary>
    /// Sends STOP_STREAM with the Session token and current CSeq on the POST socket. Success means
    /// only that the write succeeded, since no reply is read.
    /// </summary>
    private bool SendStop() {
        try {
            // Формируем запрос на завершение сессионного соединения STOP_STREAM.
            var StopRequestString = string.Format("STOP_STREAM {0} \r\nSession: {1}\r\nCSeq: {2}\r\nChDir: downstream\r\n\r\n", _settings.VideoCodecName, _settings.AudioCodecName, _sequence);

            // Кодируем запрос в базовое 64 представление.
            StopRequestString = _E7gjDz2m78iQKBepun5V0b3BIT._bXWdGCkkbJeZwhE4IDfoTfWNPbF(StopRequestString);
            Logger.Log("Начинается отправление STOP: " + Environment.NewLine + ("Запрос: " + StopRequestString));
            if (!Send(StopRequestString, VcmCommandType.Stop)) {
                Logger.Log("Неудача при посылке камере STOP.");
                return false;
            }

            return true;
        }
        catch (Exception ex) {
            ErrorLogger.LogError(ex, "");
            return false;
        }
    }
    /// <summary>
    /// Sends CLOSE with only the target value and reads no reply. Close calls it only after
    /// SendStop returns true.
    /// </summary>
    private bool SendClose() {
        try {
            // Формируем запрос на завершение сессионного соединения CLOSE.
            var closeRequestString = string.Format("CLOSE {0} \r\n\r\n", _settings.VideoCodecName);

            // Кодируем запрос в базовое 64 представление.
            closeRequestString = _E7gjDz2m78iQKBepun5V0b3BIT._bXWdGCkkbJeZwhE4IDfoTfWNPbF(closeRequestString);
            Logger.Log("Начинается отправление CLOSE: " + Environment.NewLine + ("Запрос: " + closeRequestString));
            if (!Send(closeRequestString, VcmCommandType.Close)) {
                Logger.Log("Неудача при посылке камере CLOSE.");
                return false;
            }

            return true;
        }
        catch (Exception ex) {
            ErrorLogger.LogError(ex, "");
            return false;
        }
    }
    /// <summary>
    /// Picks a socket by command type: Init1 uses the GET socket, Init3_1 uses the media socket,
    /// and every other type uses the POST socket. It returns false when that socket is missing.
    /// </summary>
    private bool Send(string data, VcmCommandType commandType) {
        try {
            // если канал не готов, то тоже возвращаем неудачу.
            if (commandType == VcmCommandType.Init1) {
                if (_controlGetClient is object && _controlGetClient.GetStream() is object) {
                    return SendCommand(_controlGetClient.GetStream(), data, commandType, _setupChannelByte);
                }
            }
            else if (commandType == VcmCommandType.Init3_1) {
                if (_mediaClient is object && _mediaClient.GetStream() is object) {
                    return SendCommand(_mediaClient.GetStream(), data, commandType, _setupChannelByte);
                }
            }
            else if (_controlPostClient is object && _controlPostClient.GetStream() is object) {
                return SendCommand(_controlPostClient.GetStream(), data, commandType, _setupChannelByte);
            }

            return false;
        }
        catch (Exception ex) {
            ErrorLogger.LogError(ex, "Ошибка при посылки данных камере при установлении соединения.");
            return false;
        }
    }

    /// <summary>
    /// Replies come back on the GET socket for every type except Init3_2, which reads from the
    /// media socket. It returns null when the chosen socket is missing.
    /// </summary>
    private string Receive(int waitTime, VcmCommandType commandType) {
        try {
            if (commandType == VcmCommandType.Init3_2) {
                if (_mediaClient is object && _mediaClient.GetStream() is object) {
                    return ReadResponse(_mediaClient.GetStream(), _headerTerminator, waitTime, commandType);
                }
                else {
                    return null;
                }
            }
            else if (_controlGetClient is object && _controlGetClient.GetStream() is object) {
                return ReadResponse(_controlGetClient.GetStream(), _headerTerminator, waitTime, commandType);
            }
            else {
                return null;
            }
        }
        catch (Exception ex) {
            ErrorLogger.LogError(ex, "Ошибка при чтении данных с камеры по протоколу VCM при установлении соединения.");
            return null;
        }
    }

    /// <summary>
    /// Makes a packet two bytes longer than the text plus one trailing byte. For example, "abc"
    /// with bytes f, s and l gives six bytes: f, s, 'a', 'b', 'c', l.
    /// </summary>
    public static byte[] BuildPacket(string text, byte first, byte second, byte last) {
        var data = Encoding.ASCII.GetBytes(text);
        // The size is the text length plus 3. That holds the two header bytes at 0 and 1, the text
        // from index 2, and the last byte at data.Length + 2.
        var packet = new byte[data.Length + 2 + 1];
        packet[0] = first;
        packet[1] = second;
        packet[data.Length + 2] = last;
        Buffer.BlockCopy(data, 0, packet, 2, data.Length);
        return packet;
    }
}
