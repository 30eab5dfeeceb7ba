namespace MideDor.DevCon.SimpleIP.Basic.RTP.Core
{
    /// <summary>
    /// The authentication types.
    /// </summary>
    public enum AuthenticationType
    {
        /// <summary>
        /// The none.
        /// </summary>
        None = 0,
        /// <summary>
        /// The basic.
        /// </summary>
        Basic = 1,
        /// <summary>
        /// The digest none qop.
        /// </summary>
        DigestNoneQop = 2,
        /// <summary>
        /// The digest aut qop.
        /// </summary>
        DigestAuthQop = 3,
        /// <summary>
        /// The digest aut int qop.
        /// </summary>
        DigestAuthIntQop = 4
    }


    /// <summary>
    /// The stream types.
    /// </summary>
    public enum NetworkStreamType
    {
        /// <summary>
        /// The none.
        /// </summary>
        None = 0,
        /// <summary>
        /// The video only.
        /// </summary>
        VideoOnly = 1,
        /// <summary>
        /// The audio only.
        /// </summary>
        AudioOnly = 2,
        /// <summary>
        /// The metadata only
        /// </summary>
        MetadataOnly = 0x6,
        /// <summary>
        /// The video and audio.
        /// </summary>
        VideoAndAudio = 3,
        /// <summary>
        /// The video and metadata.
        /// </summary>
        VideoAndMetadata = 4,
        /// <summary>
        /// The video aand audio andmetadata.
        /// </summary>
        VideoaAndAudioAndMetadata = 5
    }

    /// <summary>
    /// Command types.
    /// </summary>
    public enum RtspCommandType
    {
        /// <summary>
        /// The none.
        /// </summary>
        None = 0,
        /// <summary>
        /// The describe.
        /// </summary>
        Describe = 1,
        /// <summary>
        /// The setup video.
        /// </summary>
        SetupVideo = 2,
        /// <summary>
        /// The setup audio.
        /// </summary>
        SetupAudio = 3,
        /// <summary>
        /// The setup metadata.
        /// </summary>
        SetupMetadata = 9,
        /// <summary>
        /// The play.
        /// </summary>
        Play = 4,
        /// <summary>
        /// The teardown.
        /// </summary>
        Teardown = 5,
        /// <summary>
        /// The init 1.
        /// </summary>
        Init1 = 6,
        /// <summary>
        /// The init 2.
        /// </summary>
        Init2 = 7,
        /// <summary>
        /// The options.
        /// </summary>
        Options = 8
    }

    /// <summary>
    /// The rtsP transport protocol.
    /// </summary>
    public enum RTSPtransportProtocol
    {
        /// <summary>
        /// The udp unicast.
        /// </summary>
        UdpUnicast = 0,

        /// <summary>
        /// The udp multicast.
        /// </summary>
        UdpMulticast = 1,

        /// <summary>
        /// The tcp.
        /// </summary>
        Tcp = 2,

        /// <summary>
        /// The http.
        /// </summary>
        Http = 3
    }
}
