namespace MideDor.DevCon.CNB.Basic.RTP.Core
{
    /// <summary>
    /// Разбор ответа описания потока
    /// </summary>
    public abstract class RtspSessionState
    {
        /// <summary>
        /// Shared state for one stream setup; the defaults below hold until a reply is parsed.
        /// </summary>
        public int VideoPayloadNumber = 96;
        /// <summary>
        /// Payload number used for audio until the description gives one.
        /// </summary>
        public int AudioPayloadType = 97;
        public int AudioChannelCount = 1;
        public bool AllowTcpInterleaving = true;
        public bool UseTrackNames = true;    
        public string VideoControlUrl = "";
        public string AudioControlUrl = "";
        /// <summary>
        /// When true, a description without a config field is rejected.
        /// </summary>
        public bool HasAudioConfig = true;
        /// <summary>
        /// Stays null until a setup reply is parsed; the channel or port is kept as text.
        /// </summary>
        public string RtpChannel = null;    //Если по RTP/AVP/TCP
        public string RtcpChannel = null;
        public int ClientRtpPort = 0;   //клиентский порт rtp
        public int ClientRtcpPort = 0;   //клиентский порт rtcp
        public int ServerRtpPort = 0;   //сервер отдающий rtp стриим
        public int ServerRtcpPort = 0;   //сервер отдающий rtcp стриим
        public string VideoTrackUrl; //Трэк на запуск стриама для видео
        public string AudioTrackUrl; //Трэк на запуск стриама для аудио
        public string TransportRtpChannel = null; //Если по RTP/AVP/TCP
        public string TransportRtcpChannel = null;
        public int SetupClientRtpPort = 0; //клиенты rtp передает стриим для аудио
        public int SetupClientRtcpPort = 0; //клиенты rtcp передает стриим для аудио
        public int SetupServerRtpPort = 0; //сервер отдающий rtp стриим для аудио
        public int SetupServerRtcpPort = 0; //сервер отдающий rtcp стриим для аудио
        public string SessionId; //Сессия клиента
        public byte[] AudioCodecConfig = null; //Данные для конструктора аудио декодера
        public string RequestUri;
        public RtspStreamType RequestedStreamType;    //Тип стрима
        public RtspStreamType NegotiatedStreamType;     //Найденный тип стрима
        /// <summary>
        /// Defaults to 0; the setup parser sets 15 when the reply gives none.
        /// </summary>
        public int SessionTimeout = 0;   //Таймаут через который будем посылать pingи
        public bool UseAuthentication = false;
        public int CSeq = 0;
        public DigestChallenge6 Challenge;  //Данные для аутенфикации
        /// <summary>
        /// Kept as text, apart from the numeric payload number.
        /// </summary>
        public string VideoPayloadType;    //Номер видео потока
        public string ContentBase;
        // The query part of the request path ("?ch=1" or ""), set by the RTSP client before DESCRIBE.
        public string QueryString;
        // Whether the DESCRIBE answer gave a Content-Base; the client builds one from the path otherwise.
        public bool HasContentBase { get { return !string.IsNullOrEmpty(ContentBase); } }
        public string AuthorizationMessage;  //Авторизационное сообщение
        public string Location;
        public string Accept;
        public bool IsConnected = false;
        public bool IsPlaying = false;
        public string Language;

        //Абстрактные методы таковы что-бы парсить RTSP данные разных камер (от разных производителей)
        public abstract bool ParseSdp(string response, bool flag);
        public abstract bool ParseSetupResponse(string response, bool flag);
        public abstract bool ParseTransport(string response, bool flag);
    }
}
