namespace CalraTec {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetFilteredEventsResponse", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetFilteredEventsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public LogData GetFilteredEventsResult;
        
        public GetFilteredEventsResponse() {
        }
        
        public GetFilteredEventsResponse(LogData GetFilteredEventsResult) {
            this.GetFilteredEventsResult = GetFilteredEventsResult;
        }
    }
}
