using System.CodeDom.Compiler;
using System.ServiceModel;

[GeneratedCode("System.ServiceModel", "4.0.0.0"), ServiceContract(Namespace="http://www.beltanosecurity.ru", ConfigurationName="ILMonitoringService")]
public interface IMonitoringService {
    [OperationContract(Action="http://www.beltanosecurity.ru/ILMonitoringService/Ping", ReplyAction="http://www.beltanosecurity.ru/ILMonitoringService/PingResponse")]
    void Ping();

    [OperationContract(Action="http://www.beltanosecurity.ru/ILMonitoringService/Ping", ReplyAction="http://www.beltanosecurity.ru/ILMonitoringService/PingResponse")]
    System.Threading.Tasks.Task PingAsync();
}
