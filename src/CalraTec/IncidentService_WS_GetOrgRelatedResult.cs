namespace CalraTec
{
    using System.Diagnostics;
    using System.ServiceModel;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetOrganizationAssignmentsForEmployeeResponse", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
    public class GetOrganizationAssignmentsForEmployeeResponse {
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
            "y.IncidentDictionaries")]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
        public CalraTec.Employee2OrganizationAssignmentFull[] GetOrganizationAssignmentsForEmployeeResult;
        
        public GetOrganizationAssignmentsForEmployeeResponse() {
        }
        
        public GetOrganizationAssignmentsForEmployeeResponse(CalraTec.Employee2OrganizationAssignmentFull[] GetOrganizationAssignmentsForEmployeeResult) {
            this.GetOrganizationAssignmentsForEmployeeResult = GetOrganizationAssignmentsForEmployeeResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployees", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
    public class GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployeesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
        public string vehicleId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=1)]
        public bool includeRemovedEmployees;
        
        public GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployeesRequest() {
        }
        
        public GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployeesRequest(string vehicleId, bool includeRemovedEmployees) {
            this.vehicleId = vehicleId;
            this.includeRemovedEmployees = includeRemovedEmployees;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployeesResponse", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
    public class GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployeesResponse {
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
            "y.IncidentDictionaries")]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
        public CalraTec.Employee2OrganizationAssignmentFull[] GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployeesResult;
        
        public GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployeesResponse() {
        }
        
        public GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployeesResponse(CalraTec.Employee2OrganizationAssignmentFull[] GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployeesResult) {
            this.GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployeesResult = GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployeesResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetOrganizationForVehicle", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
    public class GetOrganizationForVehicleRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
        public string vehicleId;
        
        public GetOrganizationForVehicleRequest() {
        }
        
        public GetOrganizationForVehicleRequest(string vehicleId) {
            this.vehicleId = vehicleId;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetOrganizationForVehicleResponse", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
    public class GetOrganizationForVehicleResponse {
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
            "y.IncidentDictionaries")]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
        public CalraTec.DictionaryElementInfo[] GetOrganizationForVehicleResult;
        
        public GetOrganizationForVehicleResponse() {
        }
        
        public GetOrganizationForVehicleResponse(CalraTec.DictionaryElementInfo[] GetOrganizationForVehicleResult) {
            this.GetOrganizationForVehicleResult = GetOrganizationForVehicleResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetSubdivisionsForVehicle", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
    public class GetSubdivisionsForVehicleRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
        public string vehicleId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=1)]
        public string organizationId;
        
        public GetSubdivisionsForVehicleRequest() {
        }
        
        public GetSubdivisionsForVehicleRequest(string vehicleId, string organizationId) {
            this.vehicleId = vehicleId;
            this.organizationId = organizationId;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetSubdivisionsForVehicleResponse", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
    public class GetSubdivisionsForVehicleResponse {
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
            "y.IncidentDictionaries")]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
        public CalraTec.DictionaryElementInfo[] GetSubdivisionsForVehicleResult;
        
        public GetSubdivisionsForVehicleResponse() {
        }
        
        public GetSubdivisionsForVehicleResponse(CalraTec.DictionaryElementInfo[] GetSubdivisionsForVehicleResult) {
            this.GetSubdivisionsForVehicleResult = GetSubdivisionsForVehicleResult;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetOrganizationAssignmentsForVehicle", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
    public class GetOrganizationAssignmentsForVehicleRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
        public string vehicleId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=1)]
        public bool includeRemoved;
        
        public GetOrganizationAssignmentsForVehicleRequest() {
        }
        
        public GetOrganizationAssignmentsForVehicleRequest(string vehicleId, bool includeRemoved) {
            this.vehicleId = vehicleId;
            this.includeRemoved = includeRemoved;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetOrganizationAssignmentsForVehicleResponse", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
    public class GetOrganizationAssignmentsForVehicleResponse {
        
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
            "y.IncidentDictionaries")]
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
        public CalraTec.Employee2OrganizationAssignmentFull[] GetOrganizationAssignmentsForVehicleResult;
        
        public GetOrganizationAssignmentsForVehicleResponse() {
        }
        
        public GetOrganizationAssignmentsForVehicleResponse(CalraTec.Employee2OrganizationAssignmentFull[] GetOrganizationAssignmentsForVehicleResult) {
            this.GetOrganizationAssignmentsForVehicleResult = GetOrganizationAssignmentsForVehicleResult;
        }
    }
}
