namespace CalraTec
{
    using System.Diagnostics;
    using System.ServiceModel;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeeGroupsFull", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
    public class GetAcsEmployeeGroupsFullRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
        public bool includeRemoved;
        
        public GetAcsEmployeeGroupsFullRequest() {
        }
        
        public GetAcsEmployeeGroupsFullRequest(bool includeRemoved) {
            this.includeRemoved = includeRemoved;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeeGroupsFullResponse", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
    public class GetAcsEmployeeGroupsFullResponse {
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
            "y.ACS.Employees")]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
        public CalraTec.AcsEmployeeGroup[] GetAcsEmployeeGroupsFullResult;
        
        public GetAcsEmployeeGroupsFullResponse() {
        }
        
        public GetAcsEmployeeGroupsFullResponse(CalraTec.AcsEmployeeGroup[] GetAcsEmployeeGroupsFullResult) {
            this.GetAcsEmployeeGroupsFullResult = GetAcsEmployeeGroupsFullResult;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeeGroups", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
    public class GetAcsEmployeeGroupsRequest {
        
        public GetAcsEmployeeGroupsRequest() {
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeeGroupsResponse", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
    public class GetAcsEmployeeGroupsResponse {
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
            "y.ACS.Employees")]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
        public CalraTec.AcsEmployeeGroup[] GetAcsEmployeeGroupsResult;
        
        public GetAcsEmployeeGroupsResponse() {
        }
        
        public GetAcsEmployeeGroupsResponse(CalraTec.AcsEmployeeGroup[] GetAcsEmployeeGroupsResult) {
            this.GetAcsEmployeeGroupsResult = GetAcsEmployeeGroupsResult;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetViolatorAcsEmployeeGroup", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
    public class GetViolatorAcsEmployeeGroupRequest {
        
        public GetViolatorAcsEmployeeGroupRequest() {
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetViolatorAcsEmployeeGroupResponse", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
    public class GetViolatorAcsEmployeeGroupResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public CalraTec.AcsEmployeeGroup GetViolatorAcsEmployeeGroupResult;
        
        public GetViolatorAcsEmployeeGroupResponse() {
        }
        
        public GetViolatorAcsEmployeeGroupResponse(CalraTec.AcsEmployeeGroup GetViolatorAcsEmployeeGroupResult) {
            this.GetViolatorAcsEmployeeGroupResult = GetViolatorAcsEmployeeGroupResult;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeeGroupsByTags", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
    public class GetAcsEmployeeGroupsByTagsRequest {
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute("guid", Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays", IsNullable=false)]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
        public string[] tagsIds;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=1)]
        public bool withoutTags;
        
        public GetAcsEmployeeGroupsByTagsRequest() {
        }
        
        public GetAcsEmployeeGroupsByTagsRequest(string[] tagsIds, bool withoutTags) {
            this.tagsIds = tagsIds;
            this.withoutTags = withoutTags;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeeGroupsByTagsResponse", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
    public class GetAcsEmployeeGroupsByTagsResponse {
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
            "y.ACS.Employees")]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
        public CalraTec.AcsEmployeeGroup[] GetAcsEmployeeGroupsByTagsResult;
        
        public GetAcsEmployeeGroupsByTagsResponse() {
        }
        
        public GetAcsEmployeeGroupsByTagsResponse(CalraTec.AcsEmployeeGroup[] GetAcsEmployeeGroupsByTagsResult) {
            this.GetAcsEmployeeGroupsByTagsResult = GetAcsEmployeeGroupsByTagsResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeeGroup", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
    public class GetAcsEmployeeGroupRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
        public string id;
        
        public GetAcsEmployeeGroupRequest() {
        }
        
        public GetAcsEmployeeGroupRequest(string id) {
            this.id = id;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeeGroupResponse", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
    public class GetAcsEmployeeGroupResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public CalraTec.AcsEmployeeGroup GetAcsEmployeeGroupResult;
        
        public GetAcsEmployeeGroupResponse() {
        }
        
        public GetAcsEmployeeGroupResponse(CalraTec.AcsEmployeeGroup GetAcsEmployeeGroupResult) {
            this.GetAcsEmployeeGroupResult = GetAcsEmployeeGroupResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetAcsEmployeeGroupsForReportParameters", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
    public class GetAcsEmployeeGroupsForReportParametersRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
        public string reportId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=1)]
        public bool isShowRemoved;
        
        public GetAcsEmployeeGroupsForReportParametersRequest() {
        }
        
        public GetAcsEmployeeGroupsForReportParametersRequest(string reportId, bool isShowRemoved) {
            this.reportId = reportId;
            this.isShowRemoved = isShowRemoved;
        }
    }
}
