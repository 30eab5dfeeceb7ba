/*
 * Reads RTSP session data and length-framed messages for a streaming client.
 * RTSPDeltaStreamProcessor fills the shared public fields of BufferFrameProcessor: stream layout
 * and decoder config bytes from the DESCRIBE answer, then session, interleave and port values from
 * the SETUP answers, which suggests DESCRIBE is parsed before SETUP. DigestChallenge5 pulls digest
 * fields out of an authentication header. FrameBufferReader keeps a growable byte window over a
 * Stream. MessageChunkedStream uses that window to scan CRLF header lines for a body length and
 * returns one body per call.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Basic.Deprecated;
using MideDor.DevCon.Huviron.Basic.RTP.Core;

/// <summary>
/// Parses DESCRIBE and SETUP answers with RTCoreParser.GetFieldValue(text, field, start chars, end
/// chars) and writes the results into the inherited fields, plus the video decoder bytes in
/// ConfigBytes.
/// </summary>
public class RTSPDeltaStreamProcessor : BufferFrameProcessor
{
    /// <summary>
    /// Информация для видеодекодера
    /// </summary>
    public byte[] ConfigBytes;

    #region Открытие, закрытие и подготовка.
    /// <summary>
    /// Разбор описания источника
    /// </summary>
    /// <param name="tempDescribeResult"></param>
    /// <param name="playFromArchive"></param>
    /// <returns></returns>
    public override bool ParseSdpMedia(String tempDescribeResult, bool playFromArchive)
    {
        //Разбираем результат ответа DESCRIBE
        String describeResult = (String)tempDescribeResult.Clone();
        // Every CR and LF becomes '%', so one end character '%' stops a value at any line break.
        describeResult = describeResult.Replace('\r', '%');
        describeResult = describeResult.Replace('\n', '%');

        // Base
        String basestring = RTCoreParser.GetFieldValue(describeResult, ("Content-Base"), new char[] { ':', ' ' }, new char[] { '%' }).Trim();
        // Content-Base is only overwritten when found, so a value already held survives an answer
        // without it.
        if (!String.IsNullOrEmpty(basestring))
            ContentBase = basestring;

        // Video
        describeResult = RTCoreParser.GetFieldValue(describeResult, ("video"), new char[] { ' ' }, new char[] { });
        this.VideoFormatId = RTCoreParser.GetFieldValue(describeResult, ("0"), new char[] { ' ' }, new char[] { ' ' });
        String protvideostring = RTCoreParser.GetFieldValue(describeResult, ("RTP/AVP"), new char[] { ' ' }, new char[] { '%', '?', ' ' });

        // A missing video payload type fails the whole parse; a value that is not all digits makes
        // Int32.Parse throw instead.
        if (!String.IsNullOrEmpty(protvideostring))
            VideoRtpPayloadType = Int32.Parse(protvideostring);
        else
            return false;

        // Индентификатор трека
        VideoTrackId = ("track") + RTCoreParser.GetFieldValue(describeResult, ("trac"), new char[] { 'k' }, new char[] { '%', '?' });
        // The "config" value is read up to the first ';', '%', '.', ',', space or tab and must be
        // hex digits.
        string hexString = RTCoreParser.GetFieldValue(describeResult, "config", new char[] { '=' }, new char[] { ';', '%', '.', ',', ' ', '\t' });
        if (hexString == String.Empty)
            return false;
        hexString = hexString.ToUpper();

        // Each hex character becomes one nibble value in its own slot; characters outside 0-9 and
        // A-F hit the default case and stay 0.
        var bytes = new byte[hexString.Length];
        for (var i = 0; i < hexString.Length; i++)
        {
            switch (hexString.Substring(i, 1))
            {
                case ("0"):
                    bytes[i] = 0;
                    break;
                case ("1"):
                    bytes[i] = 1;
                    break;
                case ("2"):
                    bytes[i] = 2;
                    break;
                case ("3"):
                    bytes[i] = 3;
                    break;
                case ("4"):
                    bytes[i] = 4;
                    break;
                case ("5"):
                    bytes[i] = 5;
                    break;
                case ("6"):
                    bytes[i] = 6;
                    break;
                case ("7"):
                    bytes[i] = 7;
                    break;
                case ("8"):
                    bytes[i] = 8;
                    break;
                case ("9"):
                    bytes[i] = 9;
                    break;
                case ("A"):
                    bytes[i] = 10;
                    break;
                case ("B"):
                    bytes[i] = 11;
                    break;
                case ("C"):
                    bytes[i] = 12;
                    break;
                case ("D"):
                    bytes[i] = 13;
                    break;
                case ("E"):
                    bytes[i] = 14;
                    break;
                case ("F"):
                    bytes[i] = 15;
                    break;
                default:
                    break;
            }
        }
        
        
        // The result has at least 29 bytes. For "1210", nibbles [1,2,1,0] give 0x12, 0x10 and then
        // 27 zero bytes; a config of 58 or more characters sets the length to half its character
        // count.
        var result = new byte[Math.Max(29, (bytes.Length / 2))];
 
        // Nibbles are paired high then low; with an odd count the last nibble has no partner and
        // is dropped.
        for (var i = 0; i < Math.Min((bytes.Length/2), result.Length); i++)
        {
            result[i] = (byte)(bytes[i * 2] * 16 + bytes[i * 2 + 1]);
        }

        ConfigBytes = result;

        // Audio is only looked for when it was requested; otherwise the stream is marked
        // video-only without searching.
        if (RequestedStreamType == RtspStreamType.AudioOnly || RequestedStreamType == RtspStreamType.VideoAndAudio)
        {
            // The search starts inside the text already cut at "video", so only an audio section
            // after the video section is found.
            describeResult = RTCoreParser.GetFieldValue(describeResult, ("audio"), new char[] { ' ' }, new char[] { });
            string protaudiostring = RTCoreParser.GetFieldValue(describeResult, ("RTP/AVP"), new char[] { ' ' }, new char[] { '%', '?', ' ' });

            if (!String.IsNullOrEmpty(protaudiostring))
            {
                //Есть информация для аудиодекодера.
                AudioRtpPayloadType = Int32.Parse(protaudiostring);
                AudioTrackId = ("track") + RTCoreParser.GetFieldValue(describeResult, ("trac"), new char[] { 'k' }, new char[] { '%', '?' });
                // Lower-casing lets the rtpmap tests below match regardless of case, and the mode
                // and bit-rate values are also taken from this lower-cased text.
                describeResult = describeResult.ToLower();
                String rtpmap = RTCoreParser.GetFieldValue(describeResult, ("rtpmap"), new char[] { ' ' }, new char[] { '/' });
                MemoryStream ms = new MemoryStream();
                BinaryWriter mbw = new BinaryWriter(ms);
                string encodingFormat = string.Empty;

                // The tests run in order MP3, G.726, AMR; anything else, including an empty
                // rtpmap, is treated as AAC.
                if (rtpmap.Contains("mpeg"))//MP3
                {
                    encodingFormat = EncodingFormats.MP3.ToString();
                    String mode = RTCoreParser.GetFieldValue(describeResult, ("mode"), new char[] { ';' }, new char[] { '%' });
                    // Layout: the format name's length as a 4-byte little-endian Int32 from
                    // BinaryWriter, then the name as UTF-8, then for MP3 and G.726 a parameter
                    // string with no length prefix.
                    mbw.Write(encodingFormat.Length);
                    mbw.Write(System.Text.Encoding.UTF8.GetBytes(encodingFormat));
                    mbw.Write(System.Text.Encoding.UTF8.GetBytes(mode));
                }
                else if (rtpmap.Contains("726"))
                {//G.726
                    encodingFormat = EncodingFormats.G726.ToString();
                    // The G.726 parameter is the text after "726" between '-' and '/'.
                    String bps = RTCoreParser.GetFieldValue(describeResult, ("726"), new char[] { '-' }, new char[] { '/' });
                    mbw.Write(encodingFormat.Length);
                    mbw.Write(System.Text.Encoding.UTF8.GetBytes(encodingFormat));
                    mbw.Write(System.Text.Encoding.UTF8.GetBytes(bps));
                }
                else if (rtpmap.Contains("amr"))
                {
                    //AMR
                    encodingFormat = EncodingFormats.AMR.ToString();
                    mbw.Write(encodingFormat.Length);
                    mbw.Write(System.Text.Encoding.UTF8.GetBytes(encodingFormat));
                }
                else
                {//AAC
                    encodingFormat = EncodingFormats.AAC.ToString();
                    mbw.Write(encodingFormat.Length);
                    mbw.Write(System.Text.Encoding.UTF8.GetBytes(encodingFormat));
                }
                // The writer's output is copied out of the MemoryStream from its start into a new
                // array of the same length.
                AudioConfigBytes = new byte[(int)ms.Length];
                ms.Seek(0, SeekOrigin.Begin);
                ms.Read(AudioConfigBytes, 0, (int)ms.Length);
                mbw.Close();
                ms.Close();
                StreamType = RtspStreamType.VideoAndAudio;
            }
            else
            {
                StreamType = RtspStreamType.VideoOnly;
                // A missing audio payload type is only logged; the method still returns true with
                // a video-only stream.
                Logger.LogError("В RTP-сообщении отсутствует информация для аудиодекодера. Возможно, устройство не поддерживает звук.");
            }
        }
        else
            StreamType = RtspStreamType.VideoOnly;

        return true;
    }

    /// <summary>
    /// Разбор настроек установки видеосессии
    /// </summary>
    /// <param name="tempSetupResult"></param>
    /// <param name="playFromArchive"></param>
    /// <returns></returns>
    public override bool ParseSessionHeader(String tempSetupResult, bool playFromArchive)
    {
        // Parses a SETUP answer: the session id is required, interleave values fall back to
        // client_port numbers, and the port numbers are optional.
        string result;
        //Если в статусах есть время ожидания...
        result = RTCoreParser.GetFieldValue(tempSetupResult, "timeout", new char[] { '=' }, new char[] { ';', '\n', '\r' });
        // Without a timeout parameter the session timeout is assumed to be 15 seconds.
        if (String.IsNullOrEmpty(result))
            TimeoutSeconds = 15;
        else
            TimeoutSeconds = Int32.Parse(result);

        //Индентификатор сессии
        SessionId = RTCoreParser.GetFieldValue(tempSetupResult, "Session", new char[] { ':' }, new char[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(SessionId))
            return false;

        // Номер интерлива
        InterleavedStart = RTCoreParser.GetFieldValue(tempSetupResult, "interleaved", new char[] { '=' }, new char[] { '-' });
        // For "interleaved=0-1" the start is "0" and the end is "1"; without an interleaved field
        // the two client_port numbers are used instead, and failing both returns false.
        if (String.IsNullOrEmpty(InterleavedStart))
        {
            InterleavedStart = RTCoreParser.GetFieldValue(tempSetupResult, ("client_port"), new char[] { '=' }, new char[] { '-' });
            if (String.IsNullOrEmpty(InterleavedStart))
                return false;
        }
        InterleavedEnd = RTCoreParser.GetFieldValue(tempSetupResult, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(InterleavedEnd))
        {
            InterleavedEnd = RTCoreParser.GetFieldValue(tempSetupResult, ("client_port"), new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (String.IsNullOrEmpty(InterleavedEnd))
                return false;
        }

        // Each port is only set when present, so an absent one keeps its earlier value; a
        // non-numeric value makes Int32.Parse throw.
        String portstr = RTCoreParser.GetFieldValue(tempSetupResult, ("client_port"), new char[] { '=' }, new char[] { '-' });
        if (!String.IsNullOrEmpty(portstr))
            ClientRtpPort = Int32.Parse(portstr);

        portstr = RTCoreParser.GetFieldValue(tempSetupResult, ("client_port"), new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!String.IsNullOrEmpty(portstr))
            ClientRtcpPort = Int32.Parse(portstr);

        portstr = RTCoreParser.GetFieldValue(tempSetupResult, ("server_port"), new char[] { '=' }, new char[] { '-' });
        if (!String.IsNullOrEmpty(portstr))
            ServerRtpPort = Int32.Parse(portstr);

        portstr = RTCoreParser.GetFieldValue(tempSetupResult, ("server_port"), new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!String.IsNullOrEmpty(portstr))
            ServerRtcpPort = Int32.Parse(portstr);

        return true;
    }

    /// <summary>
    /// Разбор настроек подключения звукового потока
    /// </summary>
    /// <param name="tempAudioSetupResult"></param>
    /// <param name="playFromArchive"></param>
    /// <returns></returns>
    public override bool ParseTransportHeader(String tempAudioSetupResult, bool playFromArchive)
    {
        // Номер интерлива
        VideoInterleavedRange = RTCoreParser.GetFieldValue(tempAudioSetupResult, "interleaved", new char[] { '=' }, new char[] { '-' });
        // Same pattern as ParseSessionHeader on the audio SETUP answer: the first interleaved or
        // client_port number goes to VideoInterleavedRange and the second to
        // AudioInterleavedRange.
        if (String.IsNullOrEmpty(VideoInterleavedRange))
        {
            VideoInterleavedRange = RTCoreParser.GetFieldValue(tempAudioSetupResult, ("client_port"), new char[] { '=' }, new char[] { '-' });
            if (String.IsNullOrEmpty(VideoInterleavedRange))
                return false;
        }
        AudioInterleavedRange = RTCoreParser.GetFieldValue(tempAudioSetupResult, "interleaved", new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (String.IsNullOrEmpty(AudioInterleavedRange))
        {
            AudioInterleavedRange = RTCoreParser.GetFieldValue(tempAudioSetupResult, ("client_port"), new char[] { '-' }, new char[] { ';', '\n', '\r' });
            if (String.IsNullOrEmpty(AudioInterleavedRange))
                return false;
        }

        // The four ports go to the Transport* fields so the values from the first SETUP answer are
        // kept.
        String portstr = RTCoreParser.GetFieldValue(tempAudioSetupResult, ("client_port"), new char[] { '=' }, new char[] { '-' });
        if (!String.IsNullOrEmpty(portstr))
            TransportClientRtpPort = Int32.Parse(portstr);

        portstr = RTCoreParser.GetFieldValue(tempAudioSetupResult, ("client_port"), new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!String.IsNullOrEmpty(portstr))
            TransportClientRtcpPort = Int32.Parse(portstr);

        portstr = RTCoreParser.GetFieldValue(tempAudioSetupResult, ("server_port"), new char[] { '=' }, new char[] { '-' });
        if (!String.IsNullOrEmpty(portstr))
            TransportServerRtpPort = Int32.Parse(portstr);

        portstr = RTCoreParser.GetFieldValue(tempAudioSetupResult, ("server_port"), new char[] { '-' }, new char[] { ';', '\n', '\r' });
        if (!String.IsNullOrEmpty(portstr))
            TransportServerRtcpPort = Int32.Parse(portstr);

        return true;
    }
    #endregion
}

/// <summary>
/// Holds the state shared by the parse steps and the rest of the connection: values from DESCRIBE
/// and SETUP, the requested and detected stream types, and authentication data.
/// </summary>
public abstract class BufferFrameProcessor
{
    #region Пременные
    /// <summary>
    /// Начальный номер интерлива из информации SETUP
    /// </summary>
    public string InterleavedStart;//Интерлив видео SETUP

    /// <summary>
    /// Конечный номер интерлива из информации SETUP
    /// </summary>
    public string InterleavedEnd;//Интерлив видео SETUP

    /// <summary>
    /// Клиентский порт из информации SETUP
    /// </summary>
    public int ClientRtpPort;//Клиентский порт RTP

    /// <summary>
    /// Клиентский порт из информации SETUP
    /// </summary>
    public int ClientRtcpPort;//Клиентский порт RTCP

    /// <summary>
    /// Серверный порт из информации SETUP
    /// </summary>
    public int ServerRtpPort;//Серверный порт RTP

    /// <summary>
    /// Серверный порт из информации SETUP
    /// </summary>
    public int ServerRtcpPort;//Серверный порт RTCP

    /// <summary>
    /// Клиентский порт из информации SETUP звукового потока
    /// </summary>
    public int TransportClientRtpPort;

    /// <summary>
    /// Клиентский порт из информации SETUP звукового потока
    /// </summary>
    public int TransportClientRtcpPort;

    /// <summary>
    /// Серверный порт из информации SETUP звукового потока
    /// </summary>
    public int TransportServerRtpPort;

    /// <summary>
    /// Серверный порт из информации SETUP звукового потока
    /// </summary>
    public int TransportServerRtcpPort;

    /// <summary>
    /// Идентификатор видеотрека из DESCRIBE, например "a=control:track1"
    /// </summary>
    public string VideoTrackId;//Идентификатор видеопотока

    /// <summary>
    /// Идентификатор аудиотрека из DESCRIBE, например "a=control:track2"
    /// </summary>
    public string AudioTrackId;//Идентификатор аудиопотока

    /// <summary>
    /// Начальный номер интерлива из информации SETUP звукового потока
    /// </summary>
    public string VideoInterleavedRange;//Интерлив аудио SETUP

    /// <summary>
    /// Конечный номер интерлива из информации SETUP звукового потока
    /// </summary>
    public string AudioInterleavedRange;//Интерлив аудио SETUP

    /// <summary>
    /// Сессия видеопотока
    /// </summary>
    public String SessionId;

    /// <summary>
    /// Информация для аудиодекодера
    /// </summary>
    public byte[] AudioConfigBytes;

    public string SourceLabel;

    #region Работа напрямую с потоком
    /// <summary>
    /// Тип потока, запрошенного для подключения.
    /// </summary>
    public RtspStreamType RequestedStreamType;

    /// <summary>
    /// Тип потока, определенный по описанию потока.
    /// </summary>
    public RtspStreamType StreamType;

    /// <summary>
    /// Время ожидания сессии, с
    /// </summary>
    public int TimeoutSeconds;

    public bool IsRunning;

    public int RetryCount;

    /// <summary>
    /// Параметры аутентификации
    /// </summary>
    public DigestChallenge5 Challenge;
    #endregion

    /// <summary>
    /// Медиа видепотока
    /// </summary>
    public string VideoFormatId;

    /// <summary>
    /// Content-Base из ответа DESCRIBE
    /// </summary>
    public string ContentBase;

    public string ExtraHeader;

    public string Origin;

    public bool HasVideo;

    public bool HasAudio;

    public string Accept;

    /// <summary>
    /// Implementations return false when a required value is missing from the DESCRIBE text.
    /// </summary>
    public abstract bool ParseSdpMedia(string describeResult, bool playFromArchive);

    /// <summary>
    /// Implementations return false when the SETUP answer lacks the session id or both channel or
    /// port pairs.
    /// </summary>
    public abstract bool ParseSessionHeader(string setupResult, bool playFromArchive);

    public abstract bool ParseTransportHeader(string audioSetupResult, bool playFromArchive);

    /// <summary>
    /// Получение из информации DESCRIBE номера полезной нагрузки видеопотока
    /// </summary>
    public int VideoRtpPayloadType = 96;

    /// <summary>
    /// Получение из информации DESCRIBE номера полезной нагрузки аудиопотока
    /// </summary>
    public int AudioRtpPayloadType = 97;

    public int DefaultCodecIndex = 1;

    public bool UseKeepAlive = true;

    public bool IsEnabled = true;
    #endregion
}
/// <summary>
/// Holds digest authentication values read from a server's challenge header together with the
/// request URI.
/// </summary>
public class DigestChallenge5
{
    public string Realm;
    public string Nonce;
    public string Qop;
    public string Opaque;
    public string Algorithm;
    public string RequestUri;

    /// <summary>
    /// Realm and nonce are the texts between double quotes after "realm=" and "nonce="; this
    /// constructor leaves Opaque and Algorithm null.
    /// </summary>
    public DigestChallenge5(string header, string uri)
    {
        Realm = RTCoreParser.GetFieldValue(header, "realm=", new char[] { '"' }, new char[] { '"' });
        Nonce = RTCoreParser.GetFieldValue(header, "nonce=", new char[] { '"' }, new char[] { '"' });
        // Qop is read only when the header mentions it and otherwise stays null; its value ends at
        // a comma or quote.
        if (header.Contains("qop"))
            Qop = RTCoreParser.GetFieldValue(header, "qop=", new char[] { '"' }, new char[] { ',', '"' });
        RequestUri = uri;
    }
}
#region Buffers

/// <summary>
/// Keeps unread bytes of the stream in Buffer between BufferStart (first unread) and BufferEnd (end
/// of loaded data), with AvailableBytes as their difference.
/// </summary>
public class FrameBufferReader
{
    protected Stream BaseStream;
    protected byte[] Buffer;
    /// <summary>
    /// 20 MB cap on the buffer.
    /// </summary>
    protected const int MaxBufferLimit = 20971520;//20мб
    protected int BufferStart;
    protected const int ReadChunkSize = 102400;
    protected int BufferEnd;
    protected int AvailableBytes;
    protected int MinHeaderScanLength;
    /// <summary>
    /// Starting capacity of 256 KB; it grows by the requested amount whenever free space at the end
    /// runs short.
    /// </summary>
    protected int BufferCapacity = 262144;//256 * 1024;  
    public FrameBufferReader(Stream stream)
    {
        BaseStream = stream;
        Buffer = new byte[BufferCapacity];
        BufferStart = 0;
        BufferEnd = 0;
        AvailableBytes = 0;
    }
   
    /// <summary>
    /// Appends at most count bytes after BufferEnd and returns how many arrived; 0 from Stream.Read
    /// means end of stream.
    /// </summary>
    public int ReadFromStream(int count)
    {
        // resize the buffer to be sure we have space to load
        EnsureBufferSize(count);
        int chunkBytesRead = BaseStream.Read(Buffer, BufferEnd, count);
        BufferEnd += chunkBytesRead;
        AvailableBytes = BufferEnd - BufferStart;

        return chunkBytesRead;
    }

    public void EnsureBufferSize(int needBytes)
    {
        // Example: capacity 262144, BufferEnd 200000 and need 102400 leave 62144 free, so one pass
        // grows the buffer to 364544.
        while (BufferCapacity - BufferEnd < needBytes)
        {
            // The limit is checked before growing and with '>', so capacity can pass 20 MB by up
            // to one step before the next call throws.
            if (BufferCapacity > MaxBufferLimit)
                throw new IOException("Буффер кадров достиг " + BufferCapacity + " б (камера шлёт неверные данные)");
            Array.Resize(ref Buffer, BufferCapacity + needBytes);
            BufferCapacity += needBytes;
        }
    }

    /// <summary>
    /// Same growth rule and limit applied to the given size values and array instead of the fields.
    /// </summary>
    public void EnsureBufferSize(byte[] b, int bufSize, int charsCount, int needBytes)
    {
        while (bufSize - charsCount < needBytes)
        {
            if (bufSize > MaxBufferLimit)
                throw new IOException("Буффер кадров достиг " + bufSize + " б (камера шлёт неверные данные)");
            Array.Resize(ref b, bufSize + needBytes); bufSize += needBytes;
        }
    }
    /// <summary>
    /// The base reader has no message format and returns null.
    /// </summary>
    public virtual byte[] ReadNextPart()
    {
        return null;
    }

}

/// <summary>
/// Splits the stream into messages of CRLF-ended header lines, a blank line and a body whose length
/// comes from a Content-Length or DataLen header.
/// </summary>
public class MessageChunkedStream : FrameBufferReader
{
    private bool _messageReady;
    private string _contentType;
    private int _contentLength;
    public MessageChunkedStream(Stream stream)
        : base(stream)
    {
        // At least 15 unread bytes, one more than "Content-Length", are needed before a header
        // scan is tried.
        MinHeaderScanLength = "Content-Length".Length;
        _messageReady = false;
        _contentLength = -1;
        _contentType = string.Empty;
    }


    /// <summary>
    /// Scans from BufferStart for CRLF pairs and records the length and content type from each
    /// line, stopping at a blank line once a positive length is known.
    /// </summary>
    private bool CheckMessage()
    {
        bool messageReady = false;
        int index = BufferStart;
        int end = index;
        int checkPoint = index + 1;
        while (!messageReady && checkPoint < BufferEnd)
        {
            if (Buffer[index] == 13 && Buffer[checkPoint] == 10)
            {
                // The line runs from the previous line's start up to but not including the CR.
                string line = System.Text.Encoding.ASCII.GetString(Buffer, end, index - end);
                end = checkPoint + 1;
                line.ToLower();
                if (line.StartsWith("content-length", StringComparison.OrdinalIgnoreCase))
                {
                    // The first run of digits is taken, so "Content-Length: 1234" gives 1234.
                    Match m = Regex.Match(line, @"\d+");
                    if (m != Match.Empty)
                        _contentLength = Int32.Parse(m.Value);
                }
                if (line.StartsWith("DataLen", StringComparison.OrdinalIgnoreCase))
                {
                    Match m = Regex.Match(line, @"\d+");
                    if (m != Match.Empty)
                        _contentLength = Int32.Parse(m.Value);
                }
                if (line.StartsWith("content-type", StringComparison.OrdinalIgnoreCase))
                {
                    // Only the text between the first and second colon is kept as the content
                    // type.
                    string[] tempstringArray = line.Split(':');
                    if (tempstringArray.Length > 1)
                        _contentType = tempstringArray[1].Trim();
                }
                // A blank line ends the header only if a positive length was seen; otherwise
                // scanning goes on past it.
                messageReady = (line == "") && (_contentLength > 0);

            }
            index = checkPoint;
            checkPoint++;
        }
        // готово
        if (messageReady)
        {
            // checkPoint is one past the LF of the blank line, so BufferStart now points at the
            // first body byte.
            BufferStart = checkPoint;
            AvailableBytes = BufferEnd - BufferStart;
        }// неуспешная попытка определить длину
        else
        {
            // On failure BufferStart is left where it was, so the next call rescans the same
            // header from its start.
            _contentLength = -1;
        }
        return messageReady;
    }
    /// <summary>
    /// Returns the next message body, or null if the stream ends first. ContentLength and
    /// ContentType then describe that body until the next call.
    /// </summary>
    public override byte[] ReadNextPart()
    {
        //инициализация
        byte[] result = null;
        _contentLength = -1;
        _contentType = string.Empty;
        while (result == null)
        {
            // With a header parsed and the whole body loaded, the body is copied out and the
            // window moves past it.
            if (AvailableBytes >= _contentLength && _messageReady)
            {
                result = new byte[_contentLength];
                System.Buffer.BlockCopy(Buffer, BufferStart, result, 0, _contentLength);
                BufferStart += _contentLength;
                AvailableBytes = BufferEnd - BufferStart;
                _messageReady = false;
                return result;
            }
            // Header scanning is skipped while too few bytes are loaded to hold a length line.
            if (AvailableBytes > MinHeaderScanLength && !_messageReady)
            {
                _messageReady = CheckMessage();
            }
            if (!_messageReady || AvailableBytes < _contentLength)
            {
                // When less than one read chunk of space is left at the end, the unread bytes are
                // moved to the front. Example: capacity 262144, start 190000, end 200000 leaves
                // 62144 free, so 10000 bytes move to offset 0 and BufferEnd becomes 10000.
                if (BufferCapacity - BufferEnd < ReadChunkSize)
                {
                    if (AvailableBytes != 0 && BufferStart != 0)
                    {
                        if (AvailableBytes + BufferStart <= Buffer.Length)
                            System.Buffer.BlockCopy(Buffer, BufferStart, Buffer, 0, AvailableBytes);
                        else
                        {
                            // Thrown when the unread range would run past the array, so the copy
                            // is never attempted.
                            throw new Exception("Ошибка: " + AvailableBytes + " + " + BufferStart + " > " + Buffer.Length);
                        }
                    }
                    BufferStart = 0;
                    BufferEnd = AvailableBytes;
                }
                // End of stream before a full message returns null and drops any partial header or
                // body.
                if (ReadFromStream(ReadChunkSize) == 0)
                    return null;
            }
        }
        return result;
    }
    #region Properties
    /// <summary>
    /// -1 while no length is known: at the start of each ReadNextPart and after a scan that found
    /// no complete header.
    /// </summary>
    public int ContentLength
    {
        get { return _contentLength; }
    }

    public string ContentType
    {
        get { return _contentType; }
    }
    #endregion
}
#endregion
