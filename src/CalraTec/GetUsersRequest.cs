namespace CalraTec {
    using SyteLin.RusGuard.DAL.Entities.Entity.Security;
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetUsers", WrapperNamespace="http://www.rusguardsecurity.ru", IsWrapped=true)]
    public partial class GetUsersRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=0)]
        public int pageNumber;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=1)]
        public int pageSize;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=2)]
        public UserSortedColumn sortedColumn;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.rusguardsecurity.ru", Order=3)]
        public SortOrder sortOrder;
        
        public GetUsersRequest() {
        }
        
        public GetUsersRequest(int pageNumber, int pageSize, UserSortedColumn sortedColumn, SortOrder sortOrder) {
            this.pageNumber = pageNumber;
            this.pageSize = pageSize;
            this.sortedColumn = sortedColumn;
            this.sortOrder = sortOrder;
        }
    }
}
