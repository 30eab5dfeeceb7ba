/*
 * Declares a WCF service contract whose four operations each send a SOAP request under the replay
 * WSDL namespace, serialize it with XmlSerializer and accept declared faults. ReplyAction "*" lets
 * any reply action match.
 */
using System.CodeDom.Compiler;
using System.ServiceModel;

/// <summary>
/// ConfigurationName is the key an endpoint in application configuration must use to bind to this
/// contract.
/// </summary>
[ServiceContract(Namespace="http://www.onvif.org/ver10/replay/wsdl", ConfigurationName="OnvifReplay.ReplayPort", Name="ReplayPort"), GeneratedCode("System.ServiceModel", "4.0.0.0")]
public interface IReplayPort
{
    [XmlSerializerFormat(SupportFaults=true), OperationContract(Action="http://www.onvif.org/ver10/replay/wsdl/GetServiceCapabilities", ReplyAction="*", Name="GetServiceCapabilities")]
    [return: MessageParameter(Name="Capabilities")]
    MideDor.OnvifReplay.Capabilities GetServiceCapabilities();

    /// <summary>
    /// Request and reply go through wrapper message classes rather than plain parameters.
    /// </summary>
    [OperationContract(Action="http://www.onvif.org/ver10/replay/wsdl/GetReplayUri", ReplyAction="*", Name="GetReplayUri"), XmlSerializerFormat(SupportFaults=true)]
    [return: MessageParameter(Name="Uri")]
    GetReplayUriResponse GetReplayUri(GetReplayUriRequest request);

    [OperationContract(Action="http://www.onvif.org/ver10/replay/wsdl/GetReplayConfiguration", ReplyAction="*", Name="GetReplayConfiguration"), XmlSerializerFormat(SupportFaults=true)]
    [return: MessageParameter(Name="Configuration")]
    MideDor.OnvifReplay.ReplayConfiguration GetReplayConfiguration();

    /// <summary>
    /// Takes the same configuration type that GetReplayConfiguration returns, and returns nothing.
    /// </summary>
    [OperationContract(Action="http://www.onvif.org/ver10/replay/wsdl/SetReplayConfiguration", ReplyAction="*", Name="SetReplayConfiguration"), XmlSerializerFormat(SupportFaults=true)]
    void SetReplayConfiguration(MideDor.OnvifReplay.ReplayConfiguration Configuration);
}
