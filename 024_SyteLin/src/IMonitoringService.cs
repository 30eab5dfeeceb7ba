using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

[ServiceContract(
     Namespace = "http://www.rusguardsecurity.ru",
     ConfigurationName = "ILMonitoringService")]
[GeneratedCode("System.ServiceModel", "4.0.0.0")]
public interface IMonitoringService
{

    [OperationContract(
        Action = "http://www.rusguardsecurity.ru/ILMonitoringService/Ping", 
        ReplyAction = "http://www.rusguardsecurity.ru/ILMonitoringService/PingResponse")]
    void Ping();
}
