[System.ServiceModel.ServiceContractAttribute(Namespace="http://docs.oasis-open.org/wsn/bw-2", ConfigurationName="Events.CreatePullPoint")]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public interface ICreatePullPointService {
    
    [System.ServiceModel.FaultContractAttribute(typeof(MideDor.OnvifEvents.UnableToCreatePullPointFaultType), Action="http://docs.oasis-open.org/wsn/bw-2/CreatePullPoint/CreatePullPointRequest", Name="UnableToCreatePullPointFault", Namespace="http://docs.oasis-open.org/wsn/b-2")]
    [System.ServiceModel.OperationContractAttribute(Action="http://docs.oasis-open.org/wsn/bw-2/CreatePullPoint/CreatePullPointRequest", ReplyAction="*")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    CreatePullPointResponseMessage CreatePullPoint(CreatePullPointRequest request);
}

public static class MediaProfileNames {
    
    public const string MainMediaProfile = "mcMediaProfile";
    
    public const string AltMediaProfile = "mcAltMediaProfile";
}
