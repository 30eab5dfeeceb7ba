namespace CalraTec {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.beltanosecurity.ru", ConfigurationName="ILSubnetworkSubscribeService")]
    public interface ILSubnetworkSubscribeService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.beltanosecurity.ru/ILSubnetworkSubscribeService/ProcessSubnetworkState" +
            "Changed", ReplyAction="http://www.beltanosecurity.ru/ILSubnetworkSubscribeService/ProcessSubnetworkState" +
            "ChangedResponse")]
        void ProcessSubnetworkStateChanged(System.Guid subnetworkId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.beltanosecurity.ru/ILSubnetworkSubscribeService/ProcessSubnetworkState" +
            "Changed", ReplyAction="http://www.beltanosecurity.ru/ILSubnetworkSubscribeService/ProcessSubnetworkState" +
            "ChangedResponse")]
        System.Threading.Tasks.Task ProcessSubnetworkStateChangedAsync(System.Guid subnetworkId);
    }
}
