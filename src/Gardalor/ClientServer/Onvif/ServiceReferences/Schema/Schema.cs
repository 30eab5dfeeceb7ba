using System.Xml.Serialization;

// The ONVIF schema types (http://www.onvif.org/ver10/schema) that the media, media2, analytics device and receiver
// services hand out, with the members those services set or read.
namespace Gardalor.ClientServer.Onvif.ServiceReferences.Schema
{
    [XmlType(Namespace = Ns.Schema)]
    public class DeviceEntity
    {
        [XmlAttribute] public string token { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class ConfigurationEntity
    {
        [XmlElement(Order = 0)] public string Name { get; set; }
        [XmlElement(Order = 1)] public int UseCount { get; set; }
        [XmlAttribute] public string token { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class VideoSource : DeviceEntity
    {
        [XmlElement(Order = 0)] public float Framerate { get; set; }
        [XmlElement(Order = 1)] public VideoResolution Resolution { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class AudioSource : DeviceEntity
    {
        [XmlElement(Order = 0)] public int Channels { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class Profile : INamedItem
    {
        [XmlElement(Order = 0)] public string Name { get; set; }
        string INamedItem.Title => Name;
        [XmlElement(Order = 1)] public VideoSourceConfiguration VideoSourceConfiguration { get; set; }
        [XmlElement(Order = 2)] public AudioSourceConfiguration AudioSourceConfiguration { get; set; }
        [XmlElement(Order = 3)] public VideoEncoderConfiguration VideoEncoderConfiguration { get; set; }
        [XmlElement(Order = 4)] public AudioEncoderConfiguration AudioEncoderConfiguration { get; set; }
        [XmlElement(Order = 5)] public MideDor.OnvifPtz.PTZConfiguration PTZConfiguration { get; set; }
        [XmlAttribute] public string token { get; set; }
        [XmlAttribute] public bool @fixed { get; set; }
        [XmlIgnore] public bool fixedSpecified { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class VideoSourceConfiguration : ConfigurationEntity
    {
        [XmlElement(Order = 0)] public string SourceToken { get; set; }
        [XmlElement(Order = 1)] public IntRectangle Bounds { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class AudioSourceConfiguration : ConfigurationEntity
    {
        [XmlElement(Order = 0)] public string SourceToken { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class VideoEncoderConfiguration : ConfigurationEntity
    {
        [XmlElement(Order = 0)] public VideoEncoding Encoding { get; set; }
        [XmlElement(Order = 1)] public VideoResolution Resolution { get; set; }
        [XmlElement(Order = 2)] public float Quality { get; set; }
        [XmlElement(Order = 3)] public VideoRateControl RateControl { get; set; }
        [XmlElement(Order = 4)] public Mpeg4Configuration MPEG4 { get; set; }
        [XmlElement(Order = 5)] public H264Configuration H264 { get; set; }
        [XmlElement(Order = 6)] public MulticastConfiguration Multicast { get; set; }
        [XmlElement(DataType = "duration", Order = 7)] public string SessionTimeout { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class AudioEncoderConfiguration : ConfigurationEntity
    {
        [XmlElement(Order = 0)] public AudioEncoding Encoding { get; set; }
        [XmlElement(Order = 1)] public int Bitrate { get; set; }
        [XmlElement(Order = 2)] public int SampleRate { get; set; }
        [XmlElement(Order = 3)] public MulticastConfiguration Multicast { get; set; }
        [XmlElement(DataType = "duration", Order = 4)] public string SessionTimeout { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class VideoEncoder2Configuration : ConfigurationEntity
    {
        [XmlElement(Order = 0)] public string Encoding { get; set; }
        [XmlElement(Order = 1)] public VideoResolution2 Resolution { get; set; }
        [XmlElement(Order = 2)] public VideoRateControl2 RateControl { get; set; }
        [XmlElement(Order = 3)] public float Quality { get; set; }
        [XmlAttribute] public int GovLength { get; set; }
        [XmlAttribute] public string Profile { get; set; }
        [XmlAttribute] public bool GuaranteedFrameRate { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class AudioEncoder2Configuration : ConfigurationEntity
    {
        [XmlElement(Order = 0)] public string Encoding { get; set; }
        [XmlElement(Order = 1)] public int Bitrate { get; set; }
        [XmlElement(Order = 2)] public int SampleRate { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class VideoAnalyticsConfiguration : ConfigurationEntity { }

    [XmlType(Namespace = Ns.Schema)]
    public class MetadataConfiguration : ConfigurationEntity { }

    [XmlType(Namespace = Ns.Schema)]
    public class AudioOutputConfiguration : ConfigurationEntity { }

    [XmlType(Namespace = Ns.Schema)]
    public class AudioDecoderConfiguration : ConfigurationEntity { }

    [XmlType(Namespace = Ns.Schema)]
    public class OSDConfiguration : DeviceEntity { }

    [XmlType(Namespace = Ns.Schema)]
    public class VideoResolution
    {
        [XmlElement(Order = 0)] public int Width { get; set; }
        [XmlElement(Order = 1)] public int Height { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class VideoResolution2
    {
        [XmlElement(Order = 0)] public int Width { get; set; }
        [XmlElement(Order = 1)] public int Height { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class VideoRateControl
    {
        [XmlElement(Order = 0)] public int FrameRateLimit { get; set; }
        [XmlElement(Order = 1)] public int EncodingInterval { get; set; }
        [XmlElement(Order = 2)] public int BitrateLimit { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class VideoRateControl2
    {
        [XmlElement(Order = 0)] public float FrameRateLimit { get; set; }
        [XmlElement(Order = 1)] public int BitrateLimit { get; set; }
        [XmlAttribute] public bool ConstantBitRate { get; set; }
        [XmlIgnore] public bool ConstantBitRateSpecified { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class H264Configuration
    {
        [XmlElement(Order = 0)] public int GovLength { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class Mpeg4Configuration
    {
        [XmlElement(Order = 0)] public int GovLength { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class MulticastConfiguration
    {
        [XmlElement(Order = 0)] public IPAddress Address { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class IPAddress
    {
        [XmlElement(DataType = "token", Order = 0)] public string IPv4Address { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class IntRectangle
    {
        [XmlAttribute] public int x { get; set; }
        [XmlAttribute] public int y { get; set; }
        [XmlAttribute] public int width { get; set; }
        [XmlAttribute] public int height { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class IntRange
    {
        [XmlElement(Order = 0)] public int Min { get; set; }
        [XmlElement(Order = 1)] public int Max { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class FloatRange
    {
        [XmlElement(Order = 0)] public float Min { get; set; }
        [XmlElement(Order = 1)] public float Max { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class IntRectangleRange
    {
        [XmlElement(Order = 0)] public IntRange XRange { get; set; }
        [XmlElement(Order = 1)] public IntRange YRange { get; set; }
        [XmlElement(Order = 2)] public IntRange WidthRange { get; set; }
        [XmlElement(Order = 3)] public IntRange HeightRange { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class VideoSourceConfigurationOptions
    {
        [XmlElement(Order = 0)] public IntRectangleRange BoundsRange { get; set; }
        [XmlElement("VideoSourceTokensAvailable", Order = 1)] public string[] VideoSourceTokensAvailable { get; set; }
        [XmlAttribute] public int MaximumNumberOfProfiles { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class AudioSourceConfigurationOptions
    {
        [XmlElement("InputTokensAvailable", Order = 0)] public string[] InputTokensAvailable { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class VideoEncoder2ConfigurationOptions
    {
        [XmlElement(Order = 0)] public string Encoding { get; set; }
        [XmlElement(Order = 1)] public FloatRange QualityRange { get; set; }
        [XmlElement("ResolutionsAvailable", Order = 2)] public VideoResolution2[] ResolutionsAvailable { get; set; }
        [XmlElement(Order = 3)] public IntRange BitrateRange { get; set; }
        [XmlAttribute] public int[] GovLengthRange { get; set; }
        [XmlAttribute] public float[] FrameRatesSupported { get; set; }
        [XmlAttribute] public string[] ProfilesSupported { get; set; }
        [XmlAttribute] public bool ConstantBitRateSupported { get; set; }
        [XmlAttribute] public bool GuaranteedFrameRateSupported { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class AudioEncoder2ConfigurationOptions
    {
        [XmlElement(Order = 0)] public string Encoding { get; set; }
        [XmlArray(Order = 1), XmlArrayItem("Items")] public int[] BitrateList { get; set; }
        [XmlArray(Order = 2), XmlArrayItem("Items")] public int[] SampleRateList { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class VideoEncoderConfigurationOptions
    {
        [XmlElement(Order = 0)] public IntRange QualityRange { get; set; }
        [XmlElement(Order = 1)] public VideoCodecOptions JPEG { get; set; }
        [XmlElement(Order = 2)] public VideoCodecOptions MPEG4 { get; set; }
        [XmlElement(Order = 3)] public VideoCodecOptions H264 { get; set; }
    }

    /// <summary>What the JPEG, MPEG-4 and H.264 options share and their callers read: the resolutions offered, the GOV-length
    /// range (MPEG-4 and H.264; the schema's order: before the frame rates) and the frame-rate range.</summary>
    [XmlType(Namespace = Ns.Schema)]
    public class VideoCodecOptions
    {
        [XmlElement("ResolutionsAvailable", Order = 0)] public VideoResolution[] ResolutionsAvailable { get; set; }
        [XmlElement(Order = 1)] public IntRange GovLengthRange { get; set; }
        [XmlElement(Order = 2)] public IntRange FrameRateRange { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class AudioEncoderConfigurationOptions { }

    [XmlType(Namespace = Ns.Schema)]
    public class MetadataConfigurationOptions { }

    [XmlType(Namespace = Ns.Schema)]
    public class AudioOutputConfigurationOptions { }

    [XmlType(Namespace = Ns.Schema)]
    public class AudioDecoderConfigurationOptions { }

    [XmlType(Namespace = Ns.Schema)]
    public class OSDConfigurationOptions { }

    [XmlType(Namespace = Ns.Schema)]
    public enum VideoEncoding { JPEG, MPEG4, H264 }

    [XmlType(Namespace = Ns.Schema)]
    public enum AudioEncoding { G711, G726, AAC }

    [XmlType(Namespace = Ns.Schema)]
    public class StreamSetup
    {
        [XmlElement(Order = 0)] public StreamType Stream { get; set; }
        [XmlElement(Order = 1)] public Transport Transport { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public enum StreamType
    {
        [XmlEnum("RTP-Unicast")] RTPUnicast,
        [XmlEnum("RTP-Multicast")] RTPMulticast
    }

    [XmlType(Namespace = Ns.Schema)]
    public class Transport
    {
        [XmlElement(Order = 0)] public TransportProtocol Protocol { get; set; }
        [XmlElement(Order = 1)] public Transport Tunnel { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public enum TransportProtocol { UDP, TCP, RTSP, HTTP }

    [XmlType(Namespace = Ns.Schema)]
    public class MediaUri
    {
        [XmlElement(DataType = "anyURI", Order = 0)] public string Uri { get; set; }
        [XmlElement(Order = 1)] public bool InvalidAfterConnect { get; set; }
        [XmlElement(Order = 2)] public bool InvalidAfterReboot { get; set; }
        [XmlElement(DataType = "duration", Order = 3)] public string Timeout { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class AnalyticsEngineControl : ConfigurationEntity
    {
        [XmlElement(Order = 0)] public string EngineToken { get; set; }
        [XmlElement(Order = 1)] public string EngineConfigToken { get; set; }
        [XmlElement("InputToken", Order = 2)] public string[] InputToken { get; set; }
        [XmlElement("ReceiverToken", Order = 3)] public string[] ReceiverToken { get; set; }
        [XmlElement(Order = 4)] public Config Subscription { get; set; }
        [XmlElement(Order = 5)] public ModeOfOperation Mode { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public enum ModeOfOperation { Idle, Active, Unknown }

    [XmlType(Namespace = Ns.Schema)]
    public class Config
    {
        [XmlAttribute] public string Name { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class AnalyticsEngine : ConfigurationEntity
    {
        [XmlElement(Order = 0)] public AnalyticsDeviceEngineConfiguration AnalyticsEngineConfiguration { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class AnalyticsDeviceEngineConfiguration
    {
        [XmlElement("EngineConfiguration", Order = 0)] public EngineConfiguration[] EngineConfiguration { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class EngineConfiguration
    {
        [XmlElement(Order = 0)] public VideoAnalyticsConfiguration VideoAnalyticsConfiguration { get; set; }
        [XmlElement(Order = 1)] public AnalyticsEngineInputInfo AnalyticsEngineInputInfo { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class AnalyticsEngineInputInfo
    {
        [XmlElement(Order = 0)] public Config InputInfo { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class AnalyticsEngineInput : ConfigurationEntity
    {
        [XmlElement(Order = 0)] public SourceIdentification SourceIdentification { get; set; }
        [XmlElement(Order = 1)] public VideoEncoderConfiguration VideoInput { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class SourceIdentification
    {
        [XmlElement(Order = 0)] public string Name { get; set; }
        [XmlElement("Token", Order = 1)] public string[] Token { get; set; }
    }

    [XmlType(Namespace = Ns.Schema)]
    public class AnalyticsStateInformation { }

    /// <summary>The ONVIF namespaces the service references name.</summary>
    internal static class Ns
    {
        public const string Schema = "http://www.onvif.org/ver10/schema";
    }
}
