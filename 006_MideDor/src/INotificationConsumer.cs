/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="http://docs.oasis-open.org/wsn/bw-2", ConfigurationName="Events.NotificationConsumer")]
public interface INotificationConsumer {
    
    /// <remarks/>
    [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://docs.oasis-open.org/wsn/bw-2/NotificationConsumer/Notify")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    void Notify(NotifyMessage request);
}
