using System.ServiceModel;
using System.Xml.Serialization;

// The messages of the ONVIF media contract (http://www.onvif.org/ver10/media/wsdl, IMedia) that OnvifMediaService
// answers, with the members it sets.
namespace Gardalor.ClientServer.Onvif.ServiceReferences.Media
{
    internal static class MediaNs
    {
        public const string Wsdl = "http://www.onvif.org/ver10/media/wsdl";
    }

    [XmlType(Namespace = MediaNs.Wsdl)]
    public class Capabilities { }

    [MessageContract(WrapperName = "GetVideoSources", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetVideoSourcesRequest { }

    [MessageContract(WrapperName = "GetVideoSourcesResponse", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)]
    internal class GetVideoSourcesResponse
    {
        [MessageBodyMember(Namespace = MediaNs.Wsdl, Order = 0), XmlElement("VideoSources")] public Schema.VideoSource[] VideoSources;
    }

    [MessageContract(WrapperName = "GetAudioSources", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetAudioSourcesRequest { }

    [MessageContract(WrapperName = "GetAudioSourcesResponse", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)]
    internal class GetAudioSourcesResponse
    {
        [MessageBodyMember(Namespace = MediaNs.Wsdl, Order = 0), XmlElement("AudioSources")] public Schema.AudioSource[] AudioSources;
    }

    [MessageContract(WrapperName = "GetAudioOutputs", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetAudioOutputsRequest { }
    [MessageContract(WrapperName = "GetAudioOutputsResponse", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetAudioOutputsResponse { }
    [MessageContract(WrapperName = "GetProfiles", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetProfilesRequest { }

    [MessageContract(WrapperName = "GetProfilesResponse", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)]
    internal class GetProfilesResponse
    {
        [MessageBodyMember(Namespace = MediaNs.Wsdl, Order = 0), XmlElement("Profiles")] public Schema.Profile[] Profiles;
    }

    [MessageContract(WrapperName = "GetVideoSourceConfigurations", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetVideoSourceConfigurationsRequest { }
    [MessageContract(WrapperName = "GetVideoSourceConfigurationsResponse", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetVideoSourceConfigurationsResponse
    {
        [MessageBodyMember(Namespace = MediaNs.Wsdl, Order = 0), XmlElement("Configurations")] public Schema.VideoSourceConfiguration[] Configurations;
    }
    [MessageContract(WrapperName = "GetVideoEncoderConfigurations", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetVideoEncoderConfigurationsRequest { }
    [MessageContract(WrapperName = "GetVideoEncoderConfigurationsResponse", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetVideoEncoderConfigurationsResponse
    {
        [MessageBodyMember(Namespace = MediaNs.Wsdl, Order = 0), XmlElement("Configurations")] public Schema.VideoEncoderConfiguration[] Configurations;
    }
    [MessageContract(WrapperName = "GetAudioSourceConfigurations", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetAudioSourceConfigurationsRequest { }
    [MessageContract(WrapperName = "GetAudioSourceConfigurationsResponse", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetAudioSourceConfigurationsResponse
    {
        [MessageBodyMember(Namespace = MediaNs.Wsdl, Order = 0), XmlElement("Configurations")] public Schema.AudioSourceConfiguration[] Configurations;
    }
    [MessageContract(WrapperName = "GetAudioEncoderConfigurations", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetAudioEncoderConfigurationsRequest { }
    [MessageContract(WrapperName = "GetAudioEncoderConfigurationsResponse", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetAudioEncoderConfigurationsResponse { }
    [MessageContract(WrapperName = "GetVideoAnalyticsConfigurations", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetVideoAnalyticsConfigurationsRequest { }
    [MessageContract(WrapperName = "GetVideoAnalyticsConfigurationsResponse", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetVideoAnalyticsConfigurationsResponse { }
    [MessageContract(WrapperName = "GetMetadataConfigurations", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetMetadataConfigurationsRequest { }
    [MessageContract(WrapperName = "GetMetadataConfigurationsResponse", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetMetadataConfigurationsResponse { }
    [MessageContract(WrapperName = "GetAudioOutputConfigurations", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetAudioOutputConfigurationsRequest { }
    [MessageContract(WrapperName = "GetAudioOutputConfigurationsResponse", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetAudioOutputConfigurationsResponse { }
    [MessageContract(WrapperName = "GetAudioDecoderConfigurations", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetAudioDecoderConfigurationsRequest { }
    [MessageContract(WrapperName = "GetAudioDecoderConfigurationsResponse", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetAudioDecoderConfigurationsResponse { }
    [MessageContract(WrapperName = "GetCompatibleVideoEncoderConfigurations", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetCompatibleVideoEncoderConfigurationsRequest { }
    [MessageContract(WrapperName = "GetCompatibleVideoEncoderConfigurationsResponse", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetCompatibleVideoEncoderConfigurationsResponse { }
    [MessageContract(WrapperName = "GetCompatibleVideoSourceConfigurations", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetCompatibleVideoSourceConfigurationsRequest { }
    [MessageContract(WrapperName = "GetCompatibleVideoSourceConfigurationsResponse", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetCompatibleVideoSourceConfigurationsResponse { }
    [MessageContract(WrapperName = "GetCompatibleAudioEncoderConfigurations", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetCompatibleAudioEncoderConfigurationsRequest
    {
        [MessageBodyMember(Namespace = MediaNs.Wsdl, Order = 0)] public string ProfileToken;
    }
    [MessageContract(WrapperName = "GetCompatibleAudioEncoderConfigurationsResponse", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetCompatibleAudioEncoderConfigurationsResponse
    {
        [MessageBodyMember(Namespace = MediaNs.Wsdl, Order = 0), XmlElement("Configurations")] public Schema.AudioEncoderConfiguration[] Configurations;
    }
    [MessageContract(WrapperName = "GetCompatibleAudioSourceConfigurations", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetCompatibleAudioSourceConfigurationsRequest { }
    [MessageContract(WrapperName = "GetCompatibleAudioSourceConfigurationsResponse", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetCompatibleAudioSourceConfigurationsResponse { }
    [MessageContract(WrapperName = "GetCompatibleVideoAnalyticsConfigurations", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetCompatibleVideoAnalyticsConfigurationsRequest { }
    [MessageContract(WrapperName = "GetCompatibleVideoAnalyticsConfigurationsResponse", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetCompatibleVideoAnalyticsConfigurationsResponse { }
    [MessageContract(WrapperName = "GetCompatibleMetadataConfigurations", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetCompatibleMetadataConfigurationsRequest { }
    [MessageContract(WrapperName = "GetCompatibleMetadataConfigurationsResponse", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetCompatibleMetadataConfigurationsResponse { }
    [MessageContract(WrapperName = "GetCompatibleAudioOutputConfigurations", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetCompatibleAudioOutputConfigurationsRequest { }
    [MessageContract(WrapperName = "GetCompatibleAudioOutputConfigurationsResponse", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetCompatibleAudioOutputConfigurationsResponse { }
    [MessageContract(WrapperName = "GetCompatibleAudioDecoderConfigurations", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetCompatibleAudioDecoderConfigurationsRequest { }
    [MessageContract(WrapperName = "GetCompatibleAudioDecoderConfigurationsResponse", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetCompatibleAudioDecoderConfigurationsResponse { }
    [MessageContract(WrapperName = "GetVideoSourceModes", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetVideoSourceModesRequest { }
    [MessageContract(WrapperName = "GetVideoSourceModesResponse", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetVideoSourceModesResponse { }
    [MessageContract(WrapperName = "GetOSDs", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetOSDsRequest { }
    [MessageContract(WrapperName = "GetOSDsResponse", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetOSDsResponse { }
    [MessageContract(WrapperName = "GetOSD", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetOSDRequest { }
    [MessageContract(WrapperName = "GetOSDResponse", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetOSDResponse { }
    [MessageContract(WrapperName = "GetOSDOptions", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetOSDOptionsRequest { }
    [MessageContract(WrapperName = "GetOSDOptionsResponse", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class GetOSDOptionsResponse { }
    [MessageContract(WrapperName = "SetOSD", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class SetOSDRequest { }
    [MessageContract(WrapperName = "SetOSDResponse", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class SetOSDResponse { }
    [MessageContract(WrapperName = "CreateOSD", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class CreateOSDRequest { }
    [MessageContract(WrapperName = "CreateOSDResponse", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class CreateOSDResponse { }
    [MessageContract(WrapperName = "DeleteOSD", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class DeleteOSDRequest { }
    [MessageContract(WrapperName = "DeleteOSDResponse", WrapperNamespace = MediaNs.Wsdl, IsWrapped = true)] internal class DeleteOSDResponse { }
}
