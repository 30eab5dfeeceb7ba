namespace Basic.Protocols.RtspRtp.Rtsp
{
    /// <summary>The RTSP request a response answers.</summary>
    public enum RtspCommandType
    {
        None,
        Describe,
        SetupVideo,
        SetupAudio,
        Play,
        Teardown,
        Init1,
        Init2,
        Options,
        SetupMetadata,
        // 006 RtspKeepAliveSession's GET_PARAMETER requests (the MicroDigital AH recorder's keep-alive commands).
        GetParameter,
    }

    /// <summary>
    /// The authorization an RTSP server asks for; Unknown (None, 0: no authorization sent) until its first 401
    /// answer says which.
    /// </summary>
    public enum AuthenticationType
    {
        Unknown,
        None = Unknown,
        NoAuth = None,
        Inactive,
        Basic,
        Digest,
        DigestNoneQop = Digest,
        DigestAuthQop,
        DigestQopAuth = DigestAuthQop,
        Digest_Qop_Auth = DigestAuthQop,
        DigestAuthIntQop,
    }

    /// <summary>The media an RTSP session carries.</summary>
    public enum NetworkStreamType
    {
        None,
        Nothing = None,
        VideoOnly,
        AudioOnly,
        VideoAndAudio,
        MetadataOnly,
        VideoAndMetadata,
        VideoAndAudioAndMetadata,
        AudioOutput,
        // 006 ChannelRtspSource's GetNetworkStreamType: the RTSP-over-TCP (interleaved) transport it names.
        TCPInterleaved,
    }

    /// <summary>The transport an RTSP session's media come over.</summary>
    public enum ConnectionType
    {
        Tcp,
        Udp,
        Http,
        Https,
        // 006's generic RTSP stream (AddressRtspFrameProvider) names them so.
        HTTP = Http, TCP = Tcp, UDP = Udp,
    }

    /// <summary>Which RTSP transports are tried, and in which order.</summary>
    public enum RtspProtocolConnectionOrder
    {
        FirstTCPThenHTTP,
        FirstHTTPThenTCP,
        OnlyTCP,
        OnlyHTTP,
    }
}
