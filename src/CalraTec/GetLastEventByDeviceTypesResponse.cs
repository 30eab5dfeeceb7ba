namespace CalraTec {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLastEventByDeviceTypesResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetLastEventByDeviceTypesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public LogData GetLastEventByDeviceTypesResult;
        
        public GetLastEventByDeviceTypesResponse() {
        }
        
        public GetLastEventByDeviceTypesResponse(LogData GetLastEventByDeviceTypesResult) {
            this.GetLastEventByDeviceTypesResult = GetLastEventByDeviceTypesResult;
        }
    }
}
