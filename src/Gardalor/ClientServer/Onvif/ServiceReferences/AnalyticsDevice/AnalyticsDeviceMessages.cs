using System.ServiceModel;
using System.Xml.Serialization;
using Gardalor.ClientServer.Onvif.ServiceReferences.Schema;

// The messages of the ONVIF analytics device contract (IAnalyticsDevicePort,
// http://www.onvif.org/ver10/analyticsdevice/wsdl) that AnalyticsDeviceService answers, with the members it sets or reads.
namespace Gardalor.ClientServer.Onvif.ServiceReferences.AnalyticsDevice
{
    internal static class AnalyticsDeviceNs
    {
        public const string Wsdl = "http://www.onvif.org/ver10/analyticsdevice/wsdl";
    }

    [XmlType(Namespace = AnalyticsDeviceNs.Wsdl)] public class Capabilities { }

    [MessageContract(WrapperName = "GetAnalyticsEngineControls", WrapperNamespace = AnalyticsDeviceNs.Wsdl, IsWrapped = true)] internal class GetAnalyticsEngineControlsRequest { }

    [MessageContract(WrapperName = "GetAnalyticsEngineControlsResponse", WrapperNamespace = AnalyticsDeviceNs.Wsdl, IsWrapped = true)]
    internal class GetAnalyticsEngineControlsResponse
    {
        [MessageBodyMember(Namespace = AnalyticsDeviceNs.Wsdl, Order = 0), XmlElement("AnalyticsEngineControls")] public AnalyticsEngineControl[] AnalyticsEngineControls;

        public GetAnalyticsEngineControlsResponse(AnalyticsEngineControl[] AnalyticsEngineControls)
        {
            this.AnalyticsEngineControls = AnalyticsEngineControls;
        }
    }

    [MessageContract(WrapperName = "GetAnalyticsEngines", WrapperNamespace = AnalyticsDeviceNs.Wsdl, IsWrapped = true)] internal class GetAnalyticsEnginesRequest { }

    [MessageContract(WrapperName = "GetAnalyticsEnginesResponse", WrapperNamespace = AnalyticsDeviceNs.Wsdl, IsWrapped = true)]
    internal class GetAnalyticsEnginesResponse
    {
        [MessageBodyMember(Namespace = AnalyticsDeviceNs.Wsdl, Order = 0), XmlElement("Configuration")] public AnalyticsEngine[] Configuration;

        public GetAnalyticsEnginesResponse(AnalyticsEngine[] Configuration)
        {
            this.Configuration = Configuration;
        }
    }

    [MessageContract(WrapperName = "GetAnalyticsEngineInputs", WrapperNamespace = AnalyticsDeviceNs.Wsdl, IsWrapped = true)] internal class GetAnalyticsEngineInputsRequest { }

    [MessageContract(WrapperName = "GetAnalyticsEngineInputsResponse", WrapperNamespace = AnalyticsDeviceNs.Wsdl, IsWrapped = true)]
    internal class GetAnalyticsEngineInputsResponse
    {
        [MessageBodyMember(Namespace = AnalyticsDeviceNs.Wsdl, Order = 0), XmlElement("Configuration")] public AnalyticsEngineInput[] Configuration;

        public GetAnalyticsEngineInputsResponse(AnalyticsEngineInput[] Configuration)
        {
            this.Configuration = Configuration;
        }
    }

    [MessageContract(WrapperName = "GetAnalyticsDeviceStreamUri", WrapperNamespace = AnalyticsDeviceNs.Wsdl, IsWrapped = true)]
    internal class GetAnalyticsDeviceStreamUriRequest
    {
        [MessageBodyMember(Namespace = AnalyticsDeviceNs.Wsdl, Order = 0)] public StreamSetup StreamSetup;
        [MessageBodyMember(Namespace = AnalyticsDeviceNs.Wsdl, Order = 1)] public string AnalyticsEngineControlToken;
    }

    [MessageContract(WrapperName = "GetAnalyticsDeviceStreamUriResponse", WrapperNamespace = AnalyticsDeviceNs.Wsdl, IsWrapped = true)]
    internal class GetAnalyticsDeviceStreamUriResponse
    {
        [MessageBodyMember(Namespace = AnalyticsDeviceNs.Wsdl, Order = 0), XmlElement(DataType = "anyURI")] public string Uri;

        public GetAnalyticsDeviceStreamUriResponse(string Uri)
        {
            this.Uri = Uri;
        }
    }

    // Messages of operations the service refuses.
    [MessageContract(WrapperName = "CreateAnalyticsEngineControl", WrapperNamespace = AnalyticsDeviceNs.Wsdl, IsWrapped = true)] internal class CreateAnalyticsEngineControlRequest { }
    [MessageContract(WrapperName = "CreateAnalyticsEngineControlResponse", WrapperNamespace = AnalyticsDeviceNs.Wsdl, IsWrapped = true)] internal class CreateAnalyticsEngineControlResponse { }
    [MessageContract(WrapperName = "CreateAnalyticsEngineInputs", WrapperNamespace = AnalyticsDeviceNs.Wsdl, IsWrapped = true)] internal class CreateAnalyticsEngineInputsRequest { }
    [MessageContract(WrapperName = "CreateAnalyticsEngineInputsResponse", WrapperNamespace = AnalyticsDeviceNs.Wsdl, IsWrapped = true)] internal class CreateAnalyticsEngineInputsResponse { }
    [MessageContract(WrapperName = "DeleteAnalyticsEngineInputs", WrapperNamespace = AnalyticsDeviceNs.Wsdl, IsWrapped = true)] internal class DeleteAnalyticsEngineInputsRequest { }
    [MessageContract(WrapperName = "DeleteAnalyticsEngineInputsResponse", WrapperNamespace = AnalyticsDeviceNs.Wsdl, IsWrapped = true)] internal class DeleteAnalyticsEngineInputsResponse { }
}
