namespace Gardalor.Config
{
    /// <summary>
    /// Coding format of a video stream. Names that differ only in spelling (MJPEG, MJpeg, Mjpeg) stand for
    /// one format. 006's plug-ins fix 1 to 4 by raw casts (README); the other names take
    /// the free numbers after them.
    /// </summary>
    public enum VideoStreamFormats
    {
        None = 0,
        Undefined = 5,
        // 006 CgiDeviceClient's name of an encoding it does not know.
        Unknown = Undefined,
        Invalid,
        Unsupported,
        Default,
        H264 = 3,
        H265 = 4,
        HEVC = H265,
        MJPEG = 1,
        MJpeg = MJPEG,
        Mjpeg = MJPEG,
        JPEG = 9,
        Jpeg = JPEG,
        Jpeg2000,
        MPEG4 = 2,
        Mpeg4 = MPEG4,
        Mp4 = MPEG4,
        Mpeg2 = 11,
        MpegPS,
        MP4,
        MxPEG,
        RFC5109,
        // The gateway's name of a camera's JPEG pictures stream (098).
        JPEG_Mjpeg = MJPEG,
        // The RTSP spellings of the codecs (006 DeviceRecordingClient).
        H264Rtsp = H264,
        H265Rtsp = H265,
        // The formats the plug-ins of 006's top level (G to O) name beside the codecs; nothing fixes their
        // numbers (40 to 49, clear of the codecs').
        /// <summary>A format of the device's own, told apart by the stream's content types (006 MacroscopPlugin28).</summary>
        Custom = 40,
        /// <summary>The sample reader's (006 MacroscopPlugin8) timestamped-folder format: each file one picture.</summary>
        VPU,
        /// <summary>JPEG pictures and MPEG-4 from one device (006 _6e9ol9htrkza.cs, Sanetron); nothing fixes its number.</summary>
        JPEGMpeg4 = 50,
        /// <summary>H.264 from an ATSP source (006 DeviceCapabilitiesProvider.2.cs tells it from plain H.264: its streams
        /// are asked on the pull-point connection too); nothing fixes its number.</summary>
        H264_30fromAtsp,
        /// <summary>MPEG-4 as the ISO standard's stream, told apart from MPEG4 (006 OnvifPlugin.cs registers both); nothing
        /// fixes its number.</summary>
        MPEG4_ISO,
        /// <summary>An MPEG-2 transport stream (006 PelcoPlugin's and ThreeDEyesPlugin.2's media streams); nothing fixes its
        /// number.</summary>
        Mpeg2TransportStream,
        /// <summary>Field-interlaced JPEG pictures, told apart from plain JPEG (006 AxisDevicePlugin registers both, this one
        /// for the P series' extra stream only); nothing fixes its number.</summary>
        JPEG_field_interlaced,
        /// <summary>The camera's RTP stream as it comes, whatever its codec (006 MelnonexPlugin registers it beside H.264 for its
        /// two series); nothing fixes its number.</summary>
        RawRtp,
        /// <summary>The camera's stream over HTTP (006 PolyvisionPlugin registers it for the PVC type beside its transport
        /// stream and RTP); nothing fixes its number.</summary>
        Http,
        /// <summary>H.264 at any resolution the camera gives (006 GnsPlugin registers it for its C series beside H.264 and MJPEG);
        /// nothing fixes its number.</summary>
        H264_AnyResolution,
        /// <summary>Zlib-packed JPEG pictures and a VCI H.264 stream (006 CamTechPlugin.cs registers them); named by the CamTech
        /// registration, nothing decodes them specially.</summary>
        MJpeg_zlib,
        VCIH264,
        /// <summary>The BELRAVIO types' formats (006 CameraDevicePlugin.cs): the ONVIF stream, the vendor's "Veldedor" (ISAPI
        /// channel over RTSP) stream and the two together; nothing fixes their numbers.</summary>
        Onvif,
        Veldedor,
        OnvifPlusVeldedor,
        /// <summary>The "Smart MPEG" format 006's older GeoVision plug-in (GeoVisionPlugin.cs) registers for its ONVIF PTZ type beside
        /// H.264 and MJPEG; nothing decodes it specially or fixes its number.</summary>
        SmartMPEG,
        /// <summary>The GarvoLix types' (006 CameraDevicePlugin3.cs) fast H.265 beside H.264 and H.265; nothing decodes it
        /// specially or fixes its number.</summary>
        H265_FAST,
    }
}
