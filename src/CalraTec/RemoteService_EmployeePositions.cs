namespace CalraTec
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using SyteLin.RusGuard.DAL.Entities.Entity.ACS;
    using System.ServiceModel;
    using System.Xml.Serialization;


    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="GetEmployeePosition", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
    public class GetEmployeePositionRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
        public string id;
        
        public GetEmployeePositionRequest() {
        }
        
        public GetEmployeePositionRequest(string id) {
            this.id = id;
        }
    }
    
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="GetEmployeePositionResponse", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
    public class GetEmployeePositionResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public CalraTec.LEmployeePositionInfo GetEmployeePositionResult;
        
        public GetEmployeePositionResponse() {
        }
        
        public GetEmployeePositionResponse(CalraTec.LEmployeePositionInfo GetEmployeePositionResult) {
            this.GetEmployeePositionResult = GetEmployeePositionResult;
        }
    }
    
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="GetEmployeePositions", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
    public class GetEmployeePositionsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
        public int pageNumber;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=1)]
        public int pageSize;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=2)]
        public EmployeePositionSortedColumn sortedColumn;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=3)]
        public SortOrder sortOrder;
        
        public GetEmployeePositionsRequest() {
        }
        
        public GetEmployeePositionsRequest(int pageNumber, int pageSize, EmployeePositionSortedColumn sortedColumn, SortOrder sortOrder) {
            this.pageNumber = pageNumber;
            this.pageSize = pageSize;
            this.sortedColumn = sortedColumn;
            this.sortOrder = sortOrder;
        }
    }
    
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="GetEmployeePositionsResponse", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
    public class GetEmployeePositionsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public CalraTec.LEmployeePositionsData GetEmployeePositionsResult;
        
        public GetEmployeePositionsResponse() {
        }
        
        public GetEmployeePositionsResponse(CalraTec.LEmployeePositionsData GetEmployeePositionsResult) {
            this.GetEmployeePositionsResult = GetEmployeePositionsResult;
        }
    }
    
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="GetEmployeePositionsForIncident", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
    public class GetEmployeePositionsForIncidentRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
        public int pageNumber;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=1)]
        public int pageSize;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=2)]
        public EmployeePositionSortedColumn sortedColumn;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=3)]
        public SortOrder sortOrder;
        
        public GetEmployeePositionsForIncidentRequest() {
        }
        
        public GetEmployeePositionsForIncidentRequest(int pageNumber, int pageSize, EmployeePositionSortedColumn sortedColumn, SortOrder sortOrder) {
            this.pageNumber = pageNumber;
            this.pageSize = pageSize;
            this.sortedColumn = sortedColumn;
            this.sortOrder = sortOrder;
        }
    }
    
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [DebuggerStepThroughAttribute()]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName="GetEmployeePositionsForIncidentResponse", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
    public class GetEmployeePositionsForIncidentResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public CalraTec.LEmployeePositionsData GetEmployeePositionsForIncidentResult;
        
        public GetEmployeePositionsForIncidentResponse() {
        }
        
        public GetEmployeePositionsForIncidentResponse(CalraTec.LEmployeePositionsData GetEmployeePositionsForIncidentResult) {
            this.GetEmployeePositionsForIncidentResult = GetEmployeePositionsForIncidentResult;
        }
    }
}
