using System.ServiceModel;

[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
public class LSubnetworkSubscribeServiceClient
		: System.ServiceModel.ClientBase<ISubnetworkSubscribeService>, ISubnetworkSubscribeService {

	public LSubnetworkSubscribeServiceClient() {
	}

	public LSubnetworkSubscribeServiceClient(string endpointConfigurationName) : base(endpointConfigurationName) {}

	public LSubnetworkSubscribeServiceClient(string endpointConfigurationName, string remoteAddress) : base(endpointConfigurationName, remoteAddress) {}

	public LSubnetworkSubscribeServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : base(endpointConfigurationName, remoteAddress) {}
	
	public LSubnetworkSubscribeServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : base(binding, remoteAddress)
	{}

	public void ProcessSubnetworkStateChanged(System.Guid subnetworkId) {
		Channel.ProcessSubnetworkStateChanged(subnetworkId);
	}
}
