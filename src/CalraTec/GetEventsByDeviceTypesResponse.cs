namespace CalraTec {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetEventsByDeviceTypesResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetEventsByDeviceTypesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public LogData GetEventsByDeviceTypesResult;
        
        public GetEventsByDeviceTypesResponse() {
        }
        
        public GetEventsByDeviceTypesResponse(LogData GetEventsByDeviceTypesResult) {
            this.GetEventsByDeviceTypesResult = GetEventsByDeviceTypesResult;
        }
    }
}
