namespace MideDor.DevCon.Acumen.Basic.RTP.Core
{
    /// <summary>
    /// Тип авторизации, используемый в командах RTSP.
    /// </summary>
    public enum AuthenticationType
    {
        /// <summary>
        /// Нет авторизации.
        /// </summary>
        None,

        /// <summary>
        /// Basic.
        /// </summary>
        Basic,

        /// <summary>
        /// Digest с quality of protection.
        /// </summary>
        DigestWithQop,

        /// <summary>
        /// Digest без quality of protection.
        /// </summary>
        DigestWithoutQop,
    }

    /// <summary>
    /// Транспортный протокол для потока RTSP.
    /// </summary>
    public enum RTSPtransportProtocol
    {
        /// <summary>
        /// RTP over UDP Unicast (TCP only, четные порты).
        /// </summary>
        UdpUnicast,

        /// <summary>
        /// RTP over UDP Multicast (TCP only).
        /// </summary>
        UdpMulticast,

        /// <summary>
        /// RTP over TCP.
        /// </summary>
        Tcp,

        /// <summary>
        /// RTP over HTTP (TCP only).
        /// </summary>
        Http,
    }

    /// <summary>
    /// Values are explicit where the order breaks. SetupMetadata is 9 and Play is reset to 4, so
    /// Teardown=5, Init1=6, Init2=7 and Options=8. These match the CNB RtspCommandType codes; keep
    /// them if casting between the two.
    /// </summary>
    public enum RtspCommandType
    {
        None,
        Describe,
        SetupVideo,
        SetupAudio,
        SetupMetadata = 9,
        Play = 4,
        Teardown,
        Init1,
        Init2,
        Options
    }

    /// <summary>
    /// VideoAndAudio resets to 3, so VideoAndMetadata=4 and VideoaAndAudioAndMetadata=5, while
    /// MetadataOnly is 6. Renumbering breaks any cast from stored integers.
    /// </summary>
    public enum RtspStreamType
    {
        None,
        VideoOnly,
        AudioOnly,
        MetadataOnly = 6,
        VideoAndAudio = 3,
        VideoAndMetadata,
        VideoaAndAudioAndMetadata
    }
}
