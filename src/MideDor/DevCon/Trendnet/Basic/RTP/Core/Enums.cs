namespace MideDor.DevCon.Trendnet.Basic.RTP.Core
{
    /// <summary>
    /// Command types.
    /// </summary>
    public enum RtspCommandType
    {
        /// <summary>
        /// The describe.
        /// </summary>
        Describe = 0,
        /// <summary>
        /// The setup video.
        /// </summary>
        SetupVideo = 1,
        /// <summary>
        /// The setup audio.
        /// </summary>
        SetupAudio = 2,
        /// <summary>
        /// The play.
        /// </summary>
        Play = 3,
        /// <summary>
        /// The teardown.
        /// </summary>
        Teardown = 4,
        /// <summary>
        /// The init 1.
        /// </summary>
        Init1 = 5,
        /// <summary>
        /// The init 2.
        /// </summary>
        Init2 = 6,
        /// <summary>
        /// The none.
        /// </summary>
        None = 10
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

    /// <summary>
    /// The stream types.
    /// </summary>
    public enum RtspStreamType
    {
        /// <summary>
        /// The video only.
        /// </summary>
        VideoOnly,
        /// <summary>
        /// The audio only.
        /// </summary>
        AudioOnly,
        /// <summary>
        /// The video and audio.
        /// </summary>
        VideoAndAudio,
        /// <summary>
        /// The none.
        /// </summary>
        None
    }
}
