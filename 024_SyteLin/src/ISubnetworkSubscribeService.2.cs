using System.CodeDom.Compiler;
using System.ServiceModel;

[GeneratedCode("System.ServiceModel", "4.0.0.0"), ServiceContract(Namespace = "http://www.beltanosecurity.ru", ConfigurationName = "ILSubnetworkSubscribeService")]
public interface ISubnetworkSubscribeService {
    [OperationContract(Action = "http://www.beltanosecurity.ru/ILSubnetworkSubscribeService/ProcessSubnetworkStateChanged", ReplyAction="http://www.beltanosecurity.ru/ILSubnetworkSubscribeService/ProcessSubnetworkStateChangedResponse")]
    void ProcessSubnetworkStateChanged(System.Guid subnetworkId);
}
