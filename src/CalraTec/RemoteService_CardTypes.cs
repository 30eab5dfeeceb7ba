namespace CalraTec
{
    using System.Diagnostics;
    using System.ServiceModel;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetCardTypes", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
    public class GetCardTypesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
        public int pageNumber;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=1)]
        public int pageSize;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=2)]
        public CalraTec.CardTypeSortedColumn sortedColumn;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=3)]
        public CalraTec.SortOrder sortOrder;
        
        public GetCardTypesRequest() {
        }
        
        public GetCardTypesRequest(int pageNumber, int pageSize, CalraTec.CardTypeSortedColumn sortedColumn, CalraTec.SortOrder sortOrder) {
            this.pageNumber = pageNumber;
            this.pageSize = pageSize;
            this.sortedColumn = sortedColumn;
            this.sortOrder = sortOrder;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetCardTypesResponse", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
    public class GetCardTypesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public CalraTec.CardTypesInfoData GetCardTypesResult;
        
        public GetCardTypesResponse() {
        }
        
        public GetCardTypesResponse(CalraTec.CardTypesInfoData GetCardTypesResult) {
            this.GetCardTypesResult = GetCardTypesResult;
        }
    }
}
