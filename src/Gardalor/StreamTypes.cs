namespace Gardalor
{
    /// <summary>
    /// Which of a channel's streams a sub-stream is: the main one (also named MainStream, Primary), the extra
    /// ones, the MJPEG one, the extended one, the sub one; the decoders' full, HD, high and low ones.
    /// </summary>
    public enum StreamTypes
    {
        Undefined = 0,
        Main = 1,
        MainStream = Main,
        Primary = Main,
        // The base stream (the camera's stream 0), as 006's CameraConfigurator names the main one.
        Base = Main,
        Extra = 2,
        AltStream = Extra,
        Extra2 = 3,
        Extra3 = 4,
        Mjpeg = 5,
        Extended = 6,
        // The sub (secondary) stream the drivers test for is the channel's alternative stream.
        Sub = Extra,
        Full = 8,
        Hd = 9,
        High = 10,
        Low = 11,
        // The multicast streams: the main one (sent on the multicast port) and the alternative one (on the next port).
        Constant = Main,
        // 006's HTTP cameras ask the first image path (/image1) for it.
        Multicast = Main,
        VideoAudio = Extra,
        // The gateway's names (098): its default stream is the main one; the alternative one is asked for as the
        // secondary (its HLS, which maps it to the channel's Sub stream) or as the alternative.
        Default = Main,
        Secondary = Sub,
        Alternative = Extra,
        AlternativeStream = Extra,
        // The configuration's REST names: the alternative stream, the second and third alternative ones.
        Alt = Extra,
        SecondAlt = Extra2,
        Sec = Extra2,
        ThirdAlt = Extra3,
        Third = Extra3,
        ST_MAIN = Main,
        ST_ALTERNATIVE = Extra,
        ST_SECOND_ALTERNATIVE = Extra2,
        ST_THIRD_ALTERNATIVE = Extra3,
        // The metadata and event streams 065's VideoStreamCatalog asks a device type about (values of their own).
        Metadata = 12,
        Event = 13,
        // 006's generic RTSP stream (AddressRtspFrameProvider) takes the alternative (more compressed) stream's address so.
        Compressed = Extra,
    }
}
