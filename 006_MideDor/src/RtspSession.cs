using System;
using System.Linq;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;

/// <summary>
/// Базовый класс, описывающий структуру данных, необходимую для осуществления RTSP-сеанса.
/// Классы, реализующие интерфейс, могут по-своему реализовывать методы, вставляя в них
/// код обработки для конкретного формата видео
/// </summary>
public abstract class RtspParserBase4
{
    #region Data
    /// <summary>
    /// Channel numbers from an interleaved transport, or client ports when there is none, kept as
    /// text.
    /// </summary>
    public string RtpChannelText;
    public string RtcpChannelText;

    //UDP-порт для аутентификации
    public int ClientRtpPort, ClientRtcpPort;
    //Порт сервера для аутентификации
    public int ServerRtpPort, ServerRtcpPort;

    public int TransportClientRtpPort, TransportClientRtcpPort;
    public int TransportServerRtpPort, TransportServerRtcpPort;

    public string VideoTrackId;
    public string AudioTrackId;
    public string MetadataTrackId;

    public string TransportRtpChannel;
    public string TransportRtcpChannel;

    public string InterleavedRtpChannel;
    public string InterleavedRtcpChannel;

    public string SessionId;

    public byte[] AudioConfigBytes;

    public string ExtraHeaderValue;

    public RtspStreamType RequestedStreamType;
    public RtspStreamType StreamType;
    public StreamCapabilities Capabilities;

    public int SessionTimeout;
    public bool KeepAliveEnabled;
    public int RetryCount;
    public DigestChallenge5 Digest;

    public string VideoPayloadTypeText;
    public string ContentBaseUrl;
    public string ReservedText1;
    public string ReservedText2;
    public string ReservedText3;
    public bool ReservedFlag1;
    public bool ReservedFlag2;
    public string ReservedText4;

    /// <summary>
    /// These defaults stay when a track is absent from the description. The video value is always
    /// replaced on a successful parse.
    /// </summary>
    public int VideoPayloadType = 96;
    public int AudioPayloadType = 97;
    public int MetadataPayloadType = 69;

    public int DefaultStreamCount = 1;
          
    public bool ReservedEnabled = true;
    /// <summary>
    /// When true, the track id fields are built as "track" plus what follows it in the description.
    /// </summary>
    public bool IncludeTrackIds = true; //Сервер может попросить аутентификацию с track id. Если нет - то без track id
    /// <summary>
    /// Each control URL stays "" unless its control attribute contains "rtsp".
    /// </summary>
    public string VideoControlUrl = "";
    public string AudioControlUrl = "";
    public string MetadataControlUrl = "";
    /// <summary>
    /// When true, a video section without a config value makes ParseSessionDescription fail.
    /// </summary>
    public bool ParseConfigEnabled = true; //Многие серверы при аутентификации предоставляют config-string
    #endregion
    //Методы читают данные из ответа сервера и настраивают сессию
    #region Methods
    //Просматривает описание видеопотока из Sessiondescription
    public abstract bool ParseSessionDescription(String Message, bool TransportIsUdp);

    //Читает ответ сервера на аутентификацию vидеопотока
    public abstract bool ParseSetupResponse(string resp, bool TransportIsUdp);

    //Читает ответ сервера на аутентификацию аудиопотока
    public abstract bool ParseTransportPorts(string audioresp, bool TransportIsUdp);

    //Читает ответ сервера на аутентификацию метапотока
    public abstract bool ParseInterleavedChannels(string metadataresp, bool TransportIsUdp);

    #endregion
}

/// <summary>
/// Класс, описывающий структуру данных, необходимую для осуществления сеанса
/// в RTSP-варианте протокола Onvif
/// </summary>
public class DigestChallenge5
{
    #region Data
    public string Realm;
    public string Nonce;
    public string Method;
    public string Uri;
    public string Qop;
    /// <summary>
    /// The constructor does not set Response or ReservedDigestText1.
    /// </summary>
    public string ReservedDigestText1;
    public string Response;
    #endregion

    #region Constructor
    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="resp">Ответ от RTSP-сервера источника по методу, кроме SETUP</param>
    /// <param name="lmethod">Команда из RTSP-протокола</param>
    /// <param name="luri">Полный URI до потока</param>
    public DigestChallenge5(string resp, string lmethod, string luri)
    {
        // Realm and nonce are the text between the quotes after their keys.
        Realm = ConfigParser.ExtractValue(resp, @"realm=", new char[] { '\"' }, new char[] { '\"' });

        Nonce = ConfigParser.ExtractValue(resp, @"nonce=", new char[] { '\"' }, new char[] { '\"' });

        // If "qop" does not appear in the reply, Qop stays null.
        if (resp.Contains("qop"))
            Qop = ConfigParser.ExtractValue(resp, @"qop=", new char[] { '\"' }, new char[] { '\"', ',' });

        Method = lmethod;

        Uri = luri;
        
    }
    #endregion
}
