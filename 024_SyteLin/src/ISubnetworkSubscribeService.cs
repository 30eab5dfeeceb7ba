using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

[ServiceContract(
     Namespace = "http://www.rusguardsecurity.ru", 
     ConfigurationName = "ILSubnetworkSubscribeService")]
[GeneratedCode("System.ServiceModel", "4.0.0.0")]
public interface ISubnetworkSubscribeService
{

    [OperationContract(
        Action = "http://www.rusguardsecurity.ru/ILSubnetworkSubscribeService/ProcessSubnetworkStateChanged", 
        ReplyAction = "http://www.rusguardsecurity.ru/ILSubnetworkSubscribeService/ProcessSubnetworkStateChangedResponse")]
    void ProcessSubnetworkStateChanged(Guid subnetworkId);
}
