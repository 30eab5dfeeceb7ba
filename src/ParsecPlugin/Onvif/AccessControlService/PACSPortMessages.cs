using System.ServiceModel;
using System.Xml.Serialization;

// The ONVIF access-control service's data and message types PACSPort (PACSPort.cs) names and no file holds, and its
// client (PACSPortClient, which AccessControlClient creates): the access points' and areas' info (token and name), the
// list requests (limit, start reference) and their replies.
namespace ParsecPlugin.Onvif.AccessControlService
{
    internal static class PacsNs
    {
        public const string Wsdl = "http://www.onvif.org/ver10/accesscontrol/wsdl";
        public const string Pacs = "http://www.onvif.org/ver10/pacs";
    }

    [XmlInclude(typeof(AccessPointInfo)), XmlInclude(typeof(AreaInfo))]
    [XmlType(Namespace = PacsNs.Pacs)]
    public class DataEntity
    {
        [XmlAttribute("token")] public string token { get; set; }
    }

    [XmlInclude(typeof(AccessPoint))]
    [XmlType(Namespace = PacsNs.Wsdl)]
    public class AccessPointInfo : DataEntity
    {
        [XmlElement(Order = 0)] public string Name { get; set; }
        [XmlElement(Order = 1)] public string Description { get; set; }
    }

    [XmlType(Namespace = PacsNs.Wsdl)]
    public class AccessPoint : AccessPointInfo
    {
    }

    [XmlInclude(typeof(Area))]
    [XmlType(Namespace = PacsNs.Wsdl)]
    public class AreaInfo : DataEntity
    {
        [XmlElement(Order = 0)] public string Name { get; set; }
        [XmlElement(Order = 1)] public string Description { get; set; }
    }

    [XmlType(Namespace = PacsNs.Wsdl)]
    public class Area : AreaInfo
    {
    }

    [XmlType(Namespace = PacsNs.Wsdl)]
    public class AccessPointState
    {
        [XmlElement(Order = 0)] public bool Enabled { get; set; }
    }

    [XmlType(Namespace = PacsNs.Wsdl)]
    public class ServiceCapabilities
    {
        [XmlAttribute] public int MaxLimit { get; set; }
    }

    [MessageContract(WrapperName = "GetAccessPointInfo", WrapperNamespace = PacsNs.Wsdl, IsWrapped = true)]
    public class GetAccessPointInfoRequest
    {
        [MessageBodyMember(Namespace = PacsNs.Wsdl, Order = 0), XmlElement("Token")] public string[] Token;
        public GetAccessPointInfoRequest() { }
        public GetAccessPointInfoRequest(string[] Token) { this.Token = Token; }
    }

    [MessageContract(WrapperName = "GetAccessPointInfoResponse", WrapperNamespace = PacsNs.Wsdl, IsWrapped = true)]
    public class GetAccessPointInfoResponse
    {
        [MessageBodyMember(Namespace = PacsNs.Wsdl, Order = 0), XmlElement("AccessPointInfo")] public AccessPointInfo[] AccessPointInfo;
    }

    [MessageContract(WrapperName = "GetAccessPointInfoList", WrapperNamespace = PacsNs.Wsdl, IsWrapped = true)]
    public class GetAccessPointInfoListRequest
    {
        [MessageBodyMember(Namespace = PacsNs.Wsdl, Order = 0)] public int Limit;
        [MessageBodyMember(Namespace = PacsNs.Wsdl, Order = 1)] public string StartReference;
        public GetAccessPointInfoListRequest() { }
        public GetAccessPointInfoListRequest(int Limit, string StartReference) { this.Limit = Limit; this.StartReference = StartReference; }
    }

    [MessageContract(WrapperName = "GetAccessPointInfoListResponse", WrapperNamespace = PacsNs.Wsdl, IsWrapped = true)]
    public class GetAccessPointInfoListResponse
    {
        [MessageBodyMember(Namespace = PacsNs.Wsdl, Order = 0)] public string NextStartReference;
        [MessageBodyMember(Namespace = PacsNs.Wsdl, Order = 1), XmlElement("AccessPointInfo")] public AccessPointInfo[] AccessPointInfo;
    }

    [MessageContract(WrapperName = "GetAccessPoints", WrapperNamespace = PacsNs.Wsdl, IsWrapped = true)]
    public class GetAccessPointsRequest
    {
        [MessageBodyMember(Namespace = PacsNs.Wsdl, Order = 0), XmlElement("Token")] public string[] Token;
    }

    [MessageContract(WrapperName = "GetAccessPointsResponse", WrapperNamespace = PacsNs.Wsdl, IsWrapped = true)]
    public class GetAccessPointsResponse
    {
        [MessageBodyMember(Namespace = PacsNs.Wsdl, Order = 0), XmlElement("AccessPoint")] public AccessPoint[] AccessPoint;
    }

    [MessageContract(WrapperName = "GetAccessPointList", WrapperNamespace = PacsNs.Wsdl, IsWrapped = true)]
    public class GetAccessPointListRequest
    {
        [MessageBodyMember(Namespace = PacsNs.Wsdl, Order = 0)] public int Limit;
        [MessageBodyMember(Namespace = PacsNs.Wsdl, Order = 1)] public string StartReference;
    }

    [MessageContract(WrapperName = "GetAccessPointListResponse", WrapperNamespace = PacsNs.Wsdl, IsWrapped = true)]
    public class GetAccessPointListResponse
    {
        [MessageBodyMember(Namespace = PacsNs.Wsdl, Order = 0)] public string NextStartReference;
        [MessageBodyMember(Namespace = PacsNs.Wsdl, Order = 1), XmlElement("AccessPoint")] public AccessPoint[] AccessPoint;
    }

    [MessageContract(WrapperName = "GetAreaInfo", WrapperNamespace = PacsNs.Wsdl, IsWrapped = true)]
    public class GetAreaInfoRequest
    {
        [MessageBodyMember(Namespace = PacsNs.Wsdl, Order = 0), XmlElement("Token")] public string[] Token;
    }

    [MessageContract(WrapperName = "GetAreaInfoResponse", WrapperNamespace = PacsNs.Wsdl, IsWrapped = true)]
    public class GetAreaInfoResponse
    {
        [MessageBodyMember(Namespace = PacsNs.Wsdl, Order = 0), XmlElement("AreaInfo")] public AreaInfo[] AreaInfo;
    }

    [MessageContract(WrapperName = "GetAreaInfoList", WrapperNamespace = PacsNs.Wsdl, IsWrapped = true)]
    public class GetAreaInfoListRequest
    {
        [MessageBodyMember(Namespace = PacsNs.Wsdl, Order = 0)] public int Limit;
        [MessageBodyMember(Namespace = PacsNs.Wsdl, Order = 1)] public string StartReference;
    }

    [MessageContract(WrapperName = "GetAreaInfoListResponse", WrapperNamespace = PacsNs.Wsdl, IsWrapped = true)]
    public class GetAreaInfoListResponse
    {
        [MessageBodyMember(Namespace = PacsNs.Wsdl, Order = 0)] public string NextStartReference;
        [MessageBodyMember(Namespace = PacsNs.Wsdl, Order = 1), XmlElement("AreaInfo")] public AreaInfo[] AreaInfo;
    }

    [MessageContract(WrapperName = "GetAreas", WrapperNamespace = PacsNs.Wsdl, IsWrapped = true)]
    public class GetAreasRequest
    {
        [MessageBodyMember(Namespace = PacsNs.Wsdl, Order = 0), XmlElement("Token")] public string[] Token;
    }

    [MessageContract(WrapperName = "GetAreasResponse", WrapperNamespace = PacsNs.Wsdl, IsWrapped = true)]
    public class GetAreasResponse
    {
        [MessageBodyMember(Namespace = PacsNs.Wsdl, Order = 0), XmlElement("Area")] public Area[] Area;
    }

    [MessageContract(WrapperName = "GetAreaList", WrapperNamespace = PacsNs.Wsdl, IsWrapped = true)]
    public class GetAreaListRequest
    {
        [MessageBodyMember(Namespace = PacsNs.Wsdl, Order = 0)] public int Limit;
        [MessageBodyMember(Namespace = PacsNs.Wsdl, Order = 1)] public string StartReference;
    }

    [MessageContract(WrapperName = "GetAreaListResponse", WrapperNamespace = PacsNs.Wsdl, IsWrapped = true)]
    public class GetAreaListResponse
    {
        [MessageBodyMember(Namespace = PacsNs.Wsdl, Order = 0)] public string NextStartReference;
        [MessageBodyMember(Namespace = PacsNs.Wsdl, Order = 1), XmlElement("Area")] public Area[] Area;
    }

    [MessageContract(WrapperName = "Feedback", WrapperNamespace = PacsNs.Wsdl, IsWrapped = true)]
    public class FeedbackRequest
    {
        [MessageBodyMember(Namespace = PacsNs.Wsdl, Order = 0)] public string AccessPointToken;
        [MessageBodyMember(Namespace = PacsNs.Wsdl, Order = 1)] public string FeedbackType;
        [MessageBodyMember(Namespace = PacsNs.Wsdl, Order = 2)] public string TextMessage;
    }

    [MessageContract(WrapperName = "FeedbackResponse", WrapperNamespace = PacsNs.Wsdl, IsWrapped = true)]
    public class FeedbackResponse
    {
    }

    /// <summary>The access-control service's client: the operations AccessControlClient calls.</summary>
    internal class PACSPortClient : ClientBase<PACSPort>
    {
        public PACSPortClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public System.Threading.Tasks.Task<GetAccessPointInfoListResponse> GetAccessPointInfoListAsync(GetAccessPointInfoListRequest request)
        {
            return System.Threading.Tasks.Task.Run(() => Channel.GetAccessPointInfoList(request)); // Mono's WCF runs a Task operation as a synchronous one
        }

        public System.Threading.Tasks.Task ExternalAuthorizationAsync(string AccessPointToken, string CredentialToken, string Reason, Decision Decision)
        {
            return System.Threading.Tasks.Task.Run(() => Channel.ExternalAuthorization(AccessPointToken, CredentialToken, Reason, Decision));
        }
    }
}
