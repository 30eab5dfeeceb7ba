using Basic.Deprecated.Logging;
using MideDor.DevCon.IPc.Basic.RTP.Core;

namespace MideDor.DevCon.IPc.Basic.RTP
{
    // абстрактный класс - абстракция RTP протокола, общая для TCP и UDP
    public abstract class RtspParserBase4 
    {
        // RTP трэки и пакеты для вытаскивания INFO
        public int VideoPayloadType = 96;
        /// <summary>
        /// Defaults hold until ParseSdp reads the actual payload types from the description.
        /// </summary>
        public int AudioPayloadType = 97;
        public int MetadataPayloadType = 69;
        public int DefaultStreamCount = 1;

        public bool KeepAliveEnabled = true;
        /// <summary>
        /// When set, track names are read from the description as "track" plus the text after
        /// "trac" up to 'k'.
        /// </summary>
        public bool ExtractTrackNames = true;

        /// <summary>
        /// Channel values stay strings as read; they hold client ports when the transport is not
        /// interleaved.
        /// </summary>
        public string InterleavedStartChannel = null;
        public string InterleavedEndChannel = null;
        public int PrimaryClientRtpPort = 0;
        public int PrimaryClientRtcpPort = 0;
        public int PrimaryServerRtpPort = 0;
        public int PrimaryServerRtcpPort = 0;
        public int SecondaryClientRtpPort = 0;
        public int SecondaryClientRtcpPort = 0;
        public int SecondaryServerRtpPort = 0;
        public int SecondaryServerRtcpPort = 0;
        public string VideoTrackUrl;
        public string AudioTrackUrl;
        public string MetadataTrackUrl;
        public string SecondInterleavedStart = null;
        public string SecondInterleavedEnd = null;
        public string ThirdInterleavedStart = null;
        public string ThirdInterleavedEnd = null;

        // Дополнительная информация о сессии
        public string SessionId;

        // Хранение информации об аудиокодеке
        public byte[] CodecHeader = null;

        public string ReservedText;

        // Тип потока
        public RtspStreamType RequestedStreamType;

        /*Тип потока по профилю. Является копией предыдущего значения, но 
          с поправкой, при которой он выставляется исходя из реальной информации о наличии аудио и метапотока 
        */
        public RtspStreamType ResultStreamType;

        // Структура, хранящая информацию о потоках Audio, Video, Metadata
        public SessionFlags StreamState;

        // Тайм-аут сессии
        public int TimeoutSeconds;

        public bool ReservedFlag;
        public int ReservedCounter;

        public DigestChallenge8 Challenge;
        public string StaticPayloadType;
        public string ContentBase;
        public string ScratchValueOne;
        public string VideoControlUrl = "";
        public string AudioControlUrl = "";
        public string MetadataControlUrl = "";
        public string ScratchValueTwo;
        public string ScratchValueThree;
        public bool ReservedEnabledA;
        public bool ReservedEnabledB;

        /// <summary>
        /// When on, ParseSdp requires a config value and fills ConfigBytes from it.
        /// </summary>
        public bool ConfigParsingEnabled = true;

        public string ReservedLabel;

        public abstract bool ParseSdp(string b, bool c);
        public abstract bool ParseSetupResponse(string b, bool c);
        public abstract bool ParseTransportPorts(string b, bool c);
        public abstract bool ValidateTransport(string b, bool c);
    }

}
