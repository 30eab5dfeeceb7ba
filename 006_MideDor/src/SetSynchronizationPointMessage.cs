[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ServiceModel.MessageContractAttribute(WrapperName="SetSynchronizationPoint", WrapperNamespace="http://www.onvif.org/ver10/events/wsdl", IsWrapped=true)]
public class SetSynchronizationPointMessage {
    
    public SetSynchronizationPointMessage() {
    }
}
