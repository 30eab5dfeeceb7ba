/*
 * Finds out which output sound codec a TopSee device uses. It first gets a port from a CGI
 * request, falling back to 8091, then opens TCP to that port. Over the socket it sends an auth
 * message and a config request, reading one framed reply after each into the shared 3072-byte
 * buffer. Each frame is a four-byte marker, length bytes, then the payload. It then reads the
 * sample rate and encoding type from the config XML and builds a G.711 or AAC codec. Because
 * _buffer and _configChunk belong to the instance, calls on one instance must not overlap.
 */
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Data;
using Basic.Device.MediaStreaming.Codecs;
using Basic.Exceptions;
using Basic.Utils.Network;

public class TopSeeClient {

    /// <summary>
    /// Written before each outgoing frame. ReadMessage reads four bytes in its place and does not
    /// compare them.
    /// </summary>
    private static readonly byte[] MessageMarker=new byte[] { 0x58, 0x91, 0x58, 0x51 };

    private static readonly PayloadLengthReader LengthReader =new PayloadLengthReader();

    private const int DefaultPtzPort = 8091;
    private readonly ConnectionParameters _conParams;
    /// <summary>
    /// Points into _buffer, so it stays valid only until the next ReadMessage into that buffer.
    /// </summary>
    private ByteDataChunk _configChunk;
    /// <summary>
    /// The {0} and {1} placeholders take the login and password; they go in XML-escaped.
    /// </summary>
    private const string AuthMessageTemplate = "<?xml version=\"1.0\" encoding=\"GB2312\" ?>" +
                                                "<XML_TOPSEE>\n" +
                                                "<MESSAGE_HEADER\n" +
                                                "Msg_type=\"USER_AUTH_MESSAGE\"\n" +
                                                "Msg_code=\"CMD_USER_AUTH\"\n" +
                                                "Msg_flag=\"0\"\n" +
                                                "/><MESSAGE_BODY>\n" +
                                                "<USER_AUTH_PARAM\n" +
                                                "Username=\"{0}\"\n" +
                                                "Password=\"{1}\"/>\n" +
                                                "</MESSAGE_BODY>\n" +
                                                "</XML_TOPSEE>";        

    private const string ConfigRequestMessage = "<?xml version=\"1.0\" encoding=\"GB2312\" ?><XML_TOPSEE><MESSAGE_HEADER Msg_type=\"SYSTEM_CONFIG_GET_MESSAGE\" Msg_code=\"500\" Msg_flag=\"0\"/><MESSAGE_BODY/></XML_TOPSEE>";

    /// <summary>
    /// Its length is the largest payload ReadMessage accepts.
    /// </summary>
    private readonly byte[] _buffer = new byte[3072];

    private readonly CgiWebClient _requestSender = new CgiWebClient(false);

    public TopSeeClient(ConnectionParameters conParams) {
        _conParams = conParams;
    }


    /// <summary>
    /// A null reply logs an error and returns 8091. Any other reply is converted with 8091 passed
    /// as the default.
    /// </summary>
    public int GetPtzPort() {
        var request = new RequestSettings(_conParams, "/cgi-bin/getptzport.cgi");
        var webRequest = WebRequestFactory.CreateGetRequest(request);
        var ans = _requestSender.DownloadString(webRequest);
        if (ans == null) {
            Logger.LogError("Ошибка при определении порта для детекции движения", "9E951C61-C71A-4D81-832D-EAA89FA63655");
            return DefaultPtzPort;
        }

        return Basic.ConvertHelper.StringToInt(ans, DefaultPtzPort);
    }

    public OutputSoundCodec CreateOutputSoundCodec() {
        OutputSoundCodec result;
        var ipToConnect = AddressParser.GetAddressPart(_conParams.Address, AddressPart.IpAddress, _conParams.Address);
        var port = GetPtzPort();

        var tcpClient = SocketFactory.CreateClient( _conParams.IsNarrow, _conParams.IsIpv6Enabled);
        try {
            tcpClient.Connect(ipToConnect, port);
            var stream = tcpClient.GetStream();
            //auth
            SendMessage(stream, string.Format(AuthMessageTemplate, System.Security.SecurityElement.Escape(_conParams.Login), System.Security.SecurityElement.Escape(_conParams.Password)));
            // The auth reply is read only to consume it from the stream; the next read overwrites
            // it in the buffer.
            ReadMessage(stream, _buffer);

            //request config
            SendMessage(stream, ConfigRequestMessage);
            _configChunk=ReadMessage(stream, _buffer);
        } finally {
            // The socket is released before parsing, which then works only on the bytes already in
            // the buffer.
            SocketCloser.ReleaseClient(tcpClient);
        }
        
        var configXml = Encoding.UTF8.GetString(_configChunk.Buffer, _configChunk.BeginOffset,
                                          _configChunk.Length);
        // Singleline lets ".*?" span newlines. The first SampleRate followed by an EncodeType
        // wins; for example, SampleRate="8000" then EncodeType="G.711" gives 8000 and "G.711".
        var audioMatch = Regex.Match(configXml, "SampleRate=\"(?<sampleRate>\\d+)\".*?EncodeType=\"(?<codec>.*?)\"",
                                 RegexOptions.Singleline);
        if (!audioMatch.Success) {
            throw new UnsupportedException(("Неподдерживаемый кодек для передачи звука"));
        }
        int sampleRate = int.Parse(audioMatch.Groups["sampleRate"].Value);
        // Upper-casing lets "aac" or "g.711" match the cases below. Any other value throws.
        switch (audioMatch.Groups["codec"].Value.ToUpper()) {
            case "G.711":
                result=new G711UOutputSoundCodec(
                                                  sampleRate,
                                                  1024);
                break;
            case "AAC":
                // ".*" is greedy, so this takes the last BitRate after the first "Audio" in the
                // document, not the nearest one.
                var bitrateMatch = Regex.Match(configXml, @"Audio.*BitRate=\""(?<bitrate>\d+)\""",
                                         RegexOptions.Singleline);
                if (!bitrateMatch.Success) {
                    throw new ParsingException(("Не удалось распарсить значение битрейта для кодека AAC"));
                }

                int aacBitrate = int.Parse(bitrateMatch.Groups["bitrate"].Value);
                result=new AACOutputSoundCodec(aacBitrate,sampleRate, 1,512);
                break;
            default:
                throw new UnsupportedCodecException(("Неподдерживаемый кодек для передачи звука"));
        }

        return result;
    }

    public static void SendMessage(NetworkStream stream, string message) {
        SendMessage(stream, Encoding.UTF8.GetBytes(message));
    }

    public static void SendMessage(NetworkStream stream, byte[] data) {
        // The length bytes cover only the payload, since they are computed before concatenation.
        // The marker is written separately, ahead of both.
        byte[] lengthBytes=LengthReader.GetLengthBytes(data.Length);
        data = ByteArrayJoiner.Concat2(lengthBytes, data);
        stream.Write(MessageMarker, 0, MessageMarker.Length);
        stream.Write(data, 0, data.Length);
    }

    /// <summary>
    /// Each read starts at the start of the buffer. The marker is read first and then overwritten
    /// by the length bytes, which are decoded from offset 0. The payload then overwrites both. A
    /// negative length, or one longer than the buffer, throws before the payload is read.
    /// </summary>
    public static ByteDataChunk ReadMessage(Stream stream, byte[] buffer) {
        StreamExtensions.ReadFully(stream, buffer, 4);
        StreamExtensions.ReadFully(stream, buffer, 4);

        int payloadLength=LengthReader.ReadLength(buffer, 0);
        if (payloadLength < 0 || payloadLength > buffer.Length) {
            throw new InvalidDataException(string.Format("Недопустимая длина сообщения: {0}", payloadLength));
        }

        StreamExtensions.ReadFully(stream, buffer, payloadLength);
        return new ByteDataChunk(buffer, 0, payloadLength);
    }
}
