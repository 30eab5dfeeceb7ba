[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://www.onvif.org/ver10/replay/wsdl", ConfigurationName="OnvifReplay.ReplayPort", Name="ReplayPort")]
public interface IReplayPort {
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/replay/wsdl/GetServiceCapabilities", ReplyAction="*", Name="GetServiceCapabilities")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [return: System.ServiceModel.MessageParameterAttribute(Name="Capabilities")]
    MideDor.OnvifReplay.Capabilities GetServiceCapabilities();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/replay/wsdl/GetReplayUri", ReplyAction="*", Name="GetReplayUri")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [return: System.ServiceModel.MessageParameterAttribute(Name="Uri")]
    GetReplayUriResponse GetReplayUri(GetReplayUriRequest request);
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/replay/wsdl/GetReplayConfiguration", ReplyAction="*", Name="GetReplayConfiguration")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [return: System.ServiceModel.MessageParameterAttribute(Name="Configuration")]
    MideDor.OnvifReplay.ReplayConfiguration GetReplayConfiguration();
    
    [System.ServiceModel.OperationContractAttribute(Action="http://www.onvif.org/ver10/replay/wsdl/SetReplayConfiguration", ReplyAction="*", Name="SetReplayConfiguration")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    void SetReplayConfiguration(MideDor.OnvifReplay.ReplayConfiguration Configuration);
}
