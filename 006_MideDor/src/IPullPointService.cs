using System;
using System.ServiceModel;
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://docs.oasis-open.org/wsn/bw-2", ConfigurationName="Events.PullPoint")]
public interface IPullPointService
{
    
    // CODEGEN: Generating message contract since the operation GetMessages is neither RPC nor document wrapped.
    [System.ServiceModel.OperationContractAttribute(Action="http://docs.oasis-open.org/wsn/bw-2/PullPoint/GetMessagesRequest", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.FaultContractAttribute(typeof(MideDor.OnvifEvents.ResourceUnknownFaultType), Action="http://docs.oasis-open.org/wsn/bw-2/PullPoint/GetMessagesRequest", Name="ResourceUnknownFault", Namespace="http://docs.oasis-open.org/wsrf/r-2")]
    [System.ServiceModel.FaultContractAttribute(typeof(MideDor.OnvifEvents.UnableToGetMessagesFaultType), Action="http://docs.oasis-open.org/wsn/bw-2/PullPoint/GetMessagesRequest", Name="UnableToGetMessagesFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
    GetMessagesResponseWrapper GetMessages(GetMessagesRequestWrapper request);
    
    // CODEGEN: Generating message contract since the operation DestroyPullPoint is neither RPC nor document wrapped.
    [System.ServiceModel.OperationContractAttribute(Action="http://docs.oasis-open.org/wsn/bw-2/PullPoint/DestroyPullPointRequest", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.FaultContractAttribute(typeof(MideDor.OnvifEvents.ResourceUnknownFaultType), Action="http://docs.oasis-open.org/wsn/bw-2/PullPoint/DestroyPullPointRequest", Name="ResourceUnknownFault", Namespace="http://docs.oasis-open.org/wsrf/r-2")]
    [System.ServiceModel.FaultContractAttribute(typeof(MideDor.OnvifEvents.UnableToDestroyPullPointFaultType), Action="http://docs.oasis-open.org/wsn/bw-2/PullPoint/DestroyPullPointRequest", Name="UnableToDestroyPullPointFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
    DestroyPullPointResponseWrapper DestroyPullPoint(DestroyPullPointRequestWrapper request);
    
    // CODEGEN: Generating message contract since the operation Notify is neither RPC nor document wrapped.
    [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://docs.oasis-open.org/wsn/bw-2/PullPoint/Notify")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    void Notify(NotifyMessage request);
}
