using System.ServiceModel;
using System.Xml.Serialization;
using Gardalor.ClientServer.Onvif.ServiceReferences.Schema;

// The messages and types of the ONVIF media2 contract (http://www.onvif.org/ver20/media/wsdl, IMedia2) that
// MediaService answers and that Reference.cs does not hold, with the members the service sets or reads.
namespace Gardalor.ClientServer.Onvif.ServiceReferences.Media2
{
    internal static class Media2Ns
    {
        public const string Wsdl = "http://www.onvif.org/ver20/media/wsdl";
    }

    [XmlType(Namespace = Media2Ns.Wsdl)]
    public class Capabilities2
    {
        [XmlElement(Order = 0)] public StreamingCapabilities1 StreamingCapabilities { get; set; }
    }

    [XmlType(TypeName = "StreamingCapabilities", Namespace = Media2Ns.Wsdl)]
    public class StreamingCapabilities1
    {
        [XmlAttribute] public bool RTSPStreaming { get; set; }
        [XmlIgnore] public bool RTSPStreamingSpecified { get; set; }
        [XmlAttribute] public bool RTPMulticast { get; set; }
        [XmlIgnore] public bool RTPMulticastSpecified { get; set; }
        [XmlAttribute] public bool RTP_RTSP_TCP { get; set; }
        [XmlIgnore] public bool RTP_RTSP_TCPSpecified { get; set; }
    }

    [XmlType(Namespace = Media2Ns.Wsdl)]
    public class MediaProfile : INamedItem
    {
        [XmlElement(Order = 0)] public string Name { get; set; }
        string INamedItem.Title => Name;
        [XmlElement(Order = 1)] public ConfigurationSet Configurations { get; set; }
        [XmlAttribute] public string token { get; set; }
        [XmlAttribute] public bool @fixed { get; set; }
        [XmlIgnore] public bool fixedSpecified { get; set; }
    }

    [XmlType(Namespace = Media2Ns.Wsdl)]
    public class ConfigurationSet
    {
        [XmlElement(Order = 0)] public VideoSourceConfiguration VideoSource { get; set; }
        [XmlElement(Order = 1)] public AudioSourceConfiguration AudioSource { get; set; }
        [XmlElement(Order = 2)] public VideoEncoder2Configuration VideoEncoder { get; set; }
        [XmlElement(Order = 3)] public AudioEncoder2Configuration AudioEncoder { get; set; }
    }

    [MessageContract(WrapperName = "GetProfiles", WrapperNamespace = Media2Ns.Wsdl, IsWrapped = true)]
    internal class GetProfilesRequest1
    {
        [MessageBodyMember(Namespace = Media2Ns.Wsdl, Order = 0)] public string Token;
        [MessageBodyMember(Namespace = Media2Ns.Wsdl, Order = 1), XmlElement("Type")] public string[] Type;
    }

    [MessageContract(WrapperName = "GetProfilesResponse", WrapperNamespace = Media2Ns.Wsdl, IsWrapped = true)]
    internal class GetProfilesResponse1
    {
        [MessageBodyMember(Namespace = Media2Ns.Wsdl, Order = 0), XmlElement("Profiles")] public MediaProfile[] Profiles;
    }

    [MessageContract(WrapperName = "GetStreamUri", WrapperNamespace = Media2Ns.Wsdl, IsWrapped = true)]
    internal class GetStreamUriRequest
    {
        [MessageBodyMember(Namespace = Media2Ns.Wsdl, Order = 0)] public string Protocol;
        [MessageBodyMember(Namespace = Media2Ns.Wsdl, Order = 1)] public string ProfileToken;
    }

    [MessageContract(WrapperName = "GetVideoSourceConfigurations", WrapperNamespace = Media2Ns.Wsdl, IsWrapped = true)]
    internal class GetVideoSourceConfigurationsRequest1
    {
        [MessageBodyMember(Namespace = Media2Ns.Wsdl, Order = 0)] public string ConfigurationToken;
        [MessageBodyMember(Namespace = Media2Ns.Wsdl, Order = 1)] public string ProfileToken;
    }

    [MessageContract(WrapperName = "GetVideoSourceConfigurationsResponse", WrapperNamespace = Media2Ns.Wsdl, IsWrapped = true)]
    internal class GetVideoSourceConfigurationsResponse1
    {
        [MessageBodyMember(Namespace = Media2Ns.Wsdl, Order = 0), XmlElement("Configurations")] public VideoSourceConfiguration[] Configurations;

        public GetVideoSourceConfigurationsResponse1(VideoSourceConfiguration[] Configurations)
        {
            this.Configurations = Configurations;
        }
    }

    [MessageContract(WrapperName = "GetVideoEncoderConfigurations", WrapperNamespace = Media2Ns.Wsdl, IsWrapped = true)]
    internal class GetVideoEncoderConfigurationsRequest1
    {
        [MessageBodyMember(Namespace = Media2Ns.Wsdl, Order = 0)] public string ConfigurationToken;
        [MessageBodyMember(Namespace = Media2Ns.Wsdl, Order = 1)] public string ProfileToken;
    }

    [MessageContract(WrapperName = "GetVideoEncoderConfigurationsResponse", WrapperNamespace = Media2Ns.Wsdl, IsWrapped = true)]
    internal class GetVideoEncoderConfigurationsResponse1
    {
        [MessageBodyMember(Namespace = Media2Ns.Wsdl, Order = 0), XmlElement("Configurations")] public VideoEncoder2Configuration[] Configurations;

        public GetVideoEncoderConfigurationsResponse1(VideoEncoder2Configuration[] Configurations)
        {
            this.Configurations = Configurations;
        }
    }

    [MessageContract(WrapperName = "GetAudioSourceConfigurations", WrapperNamespace = Media2Ns.Wsdl, IsWrapped = true)]
    internal class GetAudioSourceConfigurationsRequest1
    {
        [MessageBodyMember(Namespace = Media2Ns.Wsdl, Order = 0)] public string ConfigurationToken;
        [MessageBodyMember(Namespace = Media2Ns.Wsdl, Order = 1)] public string ProfileToken;
    }

    [MessageContract(WrapperName = "GetAudioEncoderConfigurations", WrapperNamespace = Media2Ns.Wsdl, IsWrapped = true)]
    internal class GetAudioEncoderConfigurationsRequest1
    {
        [MessageBodyMember(Namespace = Media2Ns.Wsdl, Order = 0)] public string ConfigurationToken;
        [MessageBodyMember(Namespace = Media2Ns.Wsdl, Order = 1)] public string ProfileToken;
    }

    [MessageContract(WrapperName = "GetVideoEncoderConfigurationOptions", WrapperNamespace = Media2Ns.Wsdl, IsWrapped = true)]
    internal class GetVideoEncoderConfigurationOptionsRequest
    {
        [MessageBodyMember(Namespace = Media2Ns.Wsdl, Order = 0)] public string ConfigurationToken;
        [MessageBodyMember(Namespace = Media2Ns.Wsdl, Order = 1)] public string ProfileToken;
    }

    [MessageContract(WrapperName = "GetAudioEncoderConfigurationOptions", WrapperNamespace = Media2Ns.Wsdl, IsWrapped = true)]
    internal class GetAudioEncoderConfigurationOptionsRequest
    {
        [MessageBodyMember(Namespace = Media2Ns.Wsdl, Order = 0)] public string ConfigurationToken;
        [MessageBodyMember(Namespace = Media2Ns.Wsdl, Order = 1)] public string ProfileToken;
    }

    // Messages and types of operations the service refuses.
    // CreateProfile/AddConfiguration: the members 006's OnvifProfileConfigurator (through Media2Client) sends and reads.
    [MessageContract(WrapperName = "CreateProfile", WrapperNamespace = Media2Ns.Wsdl, IsWrapped = true)] internal class CreateProfileRequest
    {
        [MessageBodyMember(Namespace = Media2Ns.Wsdl, Order = 0)] public string Name;
        [MessageBodyMember(Namespace = Media2Ns.Wsdl, Order = 1), XmlElement("Configuration")] public ConfigurationRef[] Configuration;
    }
    [MessageContract(WrapperName = "CreateProfileResponse", WrapperNamespace = Media2Ns.Wsdl, IsWrapped = true)] internal class CreateProfileResponse
    {
        [MessageBodyMember(Namespace = Media2Ns.Wsdl, Order = 0)] public string Token;
    }
    [MessageContract(WrapperName = "AddConfiguration", WrapperNamespace = Media2Ns.Wsdl, IsWrapped = true)] internal class AddConfigurationRequest
    {
        [MessageBodyMember(Namespace = Media2Ns.Wsdl, Order = 0)] public string ProfileToken;
        [MessageBodyMember(Namespace = Media2Ns.Wsdl, Order = 1)] public string Name;
        [MessageBodyMember(Namespace = Media2Ns.Wsdl, Order = 2), XmlElement("Configuration")] public ConfigurationRef[] Configuration;
    }
    /// <summary>A configuration a profile takes: its type (VideoSource, VideoEncoder, ...) and token.</summary>
    [XmlType(Namespace = Media2Ns.Wsdl)] public class ConfigurationRef
    {
        [XmlElement(Order = 0)] public string Type { get; set; }
        [XmlElement(Order = 1)] public string Token { get; set; }
    }
    [MessageContract(WrapperName = "AddConfigurationResponse", WrapperNamespace = Media2Ns.Wsdl, IsWrapped = true)] internal class AddConfigurationResponse { }
    [MessageContract(WrapperName = "RemoveConfiguration", WrapperNamespace = Media2Ns.Wsdl, IsWrapped = true)] internal class RemoveConfigurationRequest { }
    [MessageContract(WrapperName = "RemoveConfigurationResponse", WrapperNamespace = Media2Ns.Wsdl, IsWrapped = true)] internal class RemoveConfigurationResponse { }
    [MessageContract(WrapperName = "GetAnalyticsConfigurations", WrapperNamespace = Media2Ns.Wsdl, IsWrapped = true)] internal class GetAnalyticsConfigurationsRequest { }
    [MessageContract(WrapperName = "GetMetadataConfigurations", WrapperNamespace = Media2Ns.Wsdl, IsWrapped = true)] internal class GetMetadataConfigurationsRequest1 { }
    [MessageContract(WrapperName = "GetAudioOutputConfigurations", WrapperNamespace = Media2Ns.Wsdl, IsWrapped = true)] internal class GetAudioOutputConfigurationsRequest1 { }
    [MessageContract(WrapperName = "GetAudioDecoderConfigurations", WrapperNamespace = Media2Ns.Wsdl, IsWrapped = true)] internal class GetAudioDecoderConfigurationsRequest1 { }
    [MessageContract(WrapperName = "GetAudioDecoderConfigurationOptions", WrapperNamespace = Media2Ns.Wsdl, IsWrapped = true)] internal class GetAudioDecoderConfigurationOptionsRequest { }
    [MessageContract(WrapperName = "GetSnapshotUri", WrapperNamespace = Media2Ns.Wsdl, IsWrapped = true)] internal class GetSnapshotUriRequest { }
    [MessageContract(WrapperName = "GetVideoSourceModes", WrapperNamespace = Media2Ns.Wsdl, IsWrapped = true)] internal class GetVideoSourceModesRequest1 { }
    [MessageContract(WrapperName = "GetMasksResponse", WrapperNamespace = Media2Ns.Wsdl, IsWrapped = true)] internal class GetMasksResponse { }
    [XmlType(Namespace = Media2Ns.Wsdl)] public class EncoderInstanceInfo { }
    [XmlType(TypeName = "VideoSourceMode", Namespace = Media2Ns.Wsdl)] public class VideoSourceMode1 { }
    [XmlType(Namespace = Schema.Ns.Schema)] public class Mask { }
    [XmlType(Namespace = Schema.Ns.Schema)] public class MaskOptions { }
}
