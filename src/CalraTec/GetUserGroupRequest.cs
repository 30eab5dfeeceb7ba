namespace CalraTec {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetUserGroup", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetUserGroupRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public string id;
        
        public GetUserGroupRequest() {
        }
        
        public GetUserGroupRequest(string id) {
            this.id = id;
        }
    }
}
