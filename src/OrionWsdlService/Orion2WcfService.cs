using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;

namespace OrionWsdlService
{
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName = "PutPassWithAccLevels", WrapperNamespace = "urn:OrionProIntf-IOrionPro",
        IsWrapped = true)]
    public class PutPassWithAccLevelsRequest
    {
        public PutPassWithAccLevelsRequest()
        {
        }

        public PutPassWithAccLevelsRequest(string CardNo, TPersonData PersonData, TAccessLevel[] AccessLevels,
            System.DateTime DateBegin, System.DateTime DateEnd, string Token, int CodeType)
        {
            this.CardNo = CardNo;
            this.PersonData = PersonData;
            this.AccessLevels = AccessLevels;
            this.DateBegin = DateBegin;
            this.DateEnd = DateEnd;
            this.Token = Token;
            this.CodeType = CodeType;
        }

        [MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public string CardNo;

        [MessageBodyMemberAttribute(Namespace = "", Order = 1)]
        public TPersonData PersonData;

        [MessageBodyMemberAttribute(Namespace = "", Order = 2)]
        public TAccessLevel[] AccessLevels;

        [MessageBodyMemberAttribute(Namespace = "", Order = 3)]
        public System.DateTime DateBegin;

        [MessageBodyMemberAttribute(Namespace = "", Order = 4)]
        public System.DateTime DateEnd;

        [MessageBodyMemberAttribute(Namespace = "", Order = 5)]
        public string Token;

        [MessageBodyMemberAttribute(Namespace = "", Order = 6)]
        public int CodeType;
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName = "PutPassWithAccLevelsResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro",
        IsWrapped = true)]
    public class PutPassWithAccLevelsResponse
    {
        public PutPassWithAccLevelsResponse()
        {
        }

        public PutPassWithAccLevelsResponse(TOperationResultPersonData @return)
        {
            this.@return = @return;
        }

        [MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public TOperationResultPersonData @return;
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName = "PutPassWithEntryPoints", WrapperNamespace = "urn:OrionProIntf-IOrionPro",
        IsWrapped = true)]
    public class PutPassWithEntryPointsRequest
    {
        public PutPassWithEntryPointsRequest()
        {
        }

        public PutPassWithEntryPointsRequest(string CardNo, TPersonData PersonData, TEntryPoint[] EntryPoints,
            TAccessZone[] AccessZones, System.DateTime DateBegin, System.DateTime DateEnd,
            System.DateTime TimeBegin, System.DateTime TimeEnd, int AccessSaturday, int AccessSunday,
            int AccessHoliday, string Token)
        {
            this.CardNo = CardNo;
            this.PersonData = PersonData;
            this.EntryPoints = EntryPoints;
            this.AccessZones = AccessZones;
            this.DateBegin = DateBegin;
            this.DateEnd = DateEnd;
            this.TimeBegin = TimeBegin;
            this.TimeEnd = TimeEnd;
            this.AccessSaturday = AccessSaturday;
            this.AccessSunday = AccessSunday;
            this.AccessHoliday = AccessHoliday;
            this.Token = Token;
        }

        [MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public string CardNo;

        [MessageBodyMemberAttribute(Namespace = "", Order = 1)]
        public TPersonData PersonData;

        [MessageBodyMemberAttribute(Namespace = "", Order = 2)]
        public TEntryPoint[] EntryPoints;

        [MessageBodyMemberAttribute(Namespace = "", Order = 3)]
        public TAccessZone[] AccessZones;

        [MessageBodyMemberAttribute(Namespace = "", Order = 4)]
        public System.DateTime DateBegin;

        [MessageBodyMemberAttribute(Namespace = "", Order = 5)]
        public System.DateTime DateEnd;

        [MessageBodyMemberAttribute(Namespace = "", Order = 6)]
        public System.DateTime TimeBegin;

        [MessageBodyMemberAttribute(Namespace = "", Order = 7)]
        public System.DateTime TimeEnd;

        [MessageBodyMemberAttribute(Namespace = "", Order = 8)]
        public int AccessSaturday;

        [MessageBodyMemberAttribute(Namespace = "", Order = 9)]
        public int AccessSunday;

        [MessageBodyMemberAttribute(Namespace = "", Order = 10)]
        public int AccessHoliday;

        [MessageBodyMemberAttribute(Namespace = "", Order = 11)]
        public string Token;
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName = "BlockPass", WrapperNamespace = "urn:OrionProIntf-IOrionPro",
        IsWrapped = true)]
    public class BlockPassRequest
    {
        public BlockPassRequest()
        {
        }

        public BlockPassRequest(string CardNo, bool Blocked, string Token)
        {
            this.CardNo = CardNo;
            this.Blocked = Blocked;
            this.Token = Token;
        }

        [MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public string CardNo;

        [MessageBodyMemberAttribute(Namespace = "", Order = 1)]
        public bool Blocked;

        [MessageBodyMemberAttribute(Namespace = "", Order = 2)]
        public string Token;
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName = "BlockPassResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro",
        IsWrapped = true)]
    public class BlockPassResponse
    {
        public BlockPassResponse()
        {
        }

        public BlockPassResponse(TOperationResultString @return)
        {
            this.@return = @return;
        }

        [MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public TOperationResultString @return;
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName = "BlockPerson", WrapperNamespace = "urn:OrionProIntf-IOrionPro",
        IsWrapped = true)]
    public class BlockPersonRequest
    {
        public BlockPersonRequest()
        {
        }

        public BlockPersonRequest(TPersonData PersonData, bool Blocked, string Token)
        {
            this.PersonData = PersonData;
            this.Blocked = Blocked;
            this.Token = Token;
        }

        [MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public TPersonData PersonData;

        [MessageBodyMemberAttribute(Namespace = "", Order = 1)]
        public bool Blocked;

        [MessageBodyMemberAttribute(Namespace = "", Order = 2)]
        public string Token;
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName = "DeletePass", WrapperNamespace = "urn:OrionProIntf-IOrionPro",
        IsWrapped = true)]
    public class DeletePassRequest
    {
        public DeletePassRequest()
        {
        }

        public DeletePassRequest(string CardNo, string Token)
        {
            this.CardNo = CardNo;
            this.Token = Token;
        }

        [MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public string CardNo;

        [MessageBodyMemberAttribute(Namespace = "", Order = 1)]
        public string Token;
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName = "DeletePassResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro",
        IsWrapped = true)]
    public class DeletePassResponse
    {
        public DeletePassResponse()
        {
        }

        public DeletePassResponse(TOperationResultString @return)
        {
            this.@return = @return;
        }

        [MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public TOperationResultString @return;
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName = "DeletePerson", WrapperNamespace = "urn:OrionProIntf-IOrionPro",
        IsWrapped = true)]
    public class DeletePersonRequest
    {
        public DeletePersonRequest()
        {
        }

        public DeletePersonRequest(TPersonData PersonData, string Token)
        {
            this.PersonData = PersonData;
            this.Token = Token;
        }

        [MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public TPersonData PersonData;

        [MessageBodyMemberAttribute(Namespace = "", Order = 1)]
        public string Token;
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName = "DeletePersonResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro",
        IsWrapped = true)]
    public class DeletePersonResponse
    {
        public DeletePersonResponse()
        {
        }

        public DeletePersonResponse(TOperationResultStrings @return)
        {
            this.@return = @return;
        }

        [MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public TOperationResultStrings @return;
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName = "StopPerson", WrapperNamespace = "urn:OrionProIntf-IOrionPro",
        IsWrapped = true)]
    public class StopPersonRequest
    {
        public StopPersonRequest()
        {
        }

        public StopPersonRequest(TPersonData PersonData, bool Stop, string Token)
        {
            this.PersonData = PersonData;
            this.Stop = Stop;
            this.Token = Token;
        }

        [MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public TPersonData PersonData;

        [MessageBodyMemberAttribute(Namespace = "", Order = 1)]
        public bool Stop;

        [MessageBodyMemberAttribute(Namespace = "", Order = 2)]
        public string Token;
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName = "StopPersonResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro",
        IsWrapped = true)]
    public class StopPersonResponse
    {
        public StopPersonResponse()
        {
        }

        public StopPersonResponse(TOperationResultStrings @return)
        {
            this.@return = @return;
        }

        [MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public TOperationResultStrings @return;
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName = "GetCompanies", WrapperNamespace = "urn:OrionProIntf-IOrionPro",
        IsWrapped = true)]
    public class GetCompaniesRequest
    {
        public GetCompaniesRequest()
        {
        }

        public GetCompaniesRequest(bool IsEmployees, bool IsVisitors, string Token)
        {
            this.IsEmployees = IsEmployees;
            this.IsVisitors = IsVisitors;
            this.Token = Token;
        }

        [MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public bool IsEmployees;

        [MessageBodyMemberAttribute(Namespace = "", Order = 1)]
        public bool IsVisitors;

        [MessageBodyMemberAttribute(Namespace = "", Order = 2)]
        public string Token;
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName = "GetCompaniesResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro",
        IsWrapped = true)]
    public class GetCompaniesResponse
    {
        public GetCompaniesResponse()
        {
        }

        public GetCompaniesResponse(TOperationResultCompanies @return)
        {
            this.@return = @return;
        }

        [MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public TOperationResultCompanies @return;
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName = "GetCompanyById", WrapperNamespace = "urn:OrionProIntf-IOrionPro",
        IsWrapped = true)]
    public class GetCompanyByIdRequest
    {
        public GetCompanyByIdRequest()
        {
        }

        public GetCompanyByIdRequest(int Id, bool IsEmployees, bool IsVisitors, string Token)
        {
            this.Id = Id;
            this.IsEmployees = IsEmployees;
            this.IsVisitors = IsVisitors;
            this.Token = Token;
        }

        [MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public int Id;

        [MessageBodyMemberAttribute(Namespace = "", Order = 1)]
        public bool IsEmployees;

        [MessageBodyMemberAttribute(Namespace = "", Order = 2)]
        public bool IsVisitors;

        [MessageBodyMemberAttribute(Namespace = "", Order = 3)]
        public string Token;
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName = "SearchCompany", WrapperNamespace = "urn:OrionProIntf-IOrionPro",
        IsWrapped = true)]
    public class SearchCompanyRequest
    {
        public SearchCompanyRequest()
        {
        }

        public SearchCompanyRequest(string Name, string Token)
        {
            this.Name = Name;
            this.Token = Token;
        }

        [MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public string Name;

        [MessageBodyMemberAttribute(Namespace = "", Order = 1)]
        public string Token;
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName = "SearchCompanyResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro",
        IsWrapped = true)]
    public class SearchCompanyResponse
    {
        public SearchCompanyResponse()
        {
        }

        public SearchCompanyResponse(TOperationResultCompanies @return)
        {
            this.@return = @return;
        }

        [MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public TOperationResultCompanies @return;
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName = "CreateCompany", WrapperNamespace = "urn:OrionProIntf-IOrionPro",
        IsWrapped = true)]
    public class CreateCompanyRequest
    {
        public CreateCompanyRequest()
        {
        }

        public CreateCompanyRequest(TCompany Company, string Token)
        {
            this.Company = Company;
            this.Token = Token;
        }

        [MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public TCompany Company;

        [MessageBodyMemberAttribute(Namespace = "", Order = 1)]
        public string Token;
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName = "CreateCompanyResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro",
        IsWrapped = true)]
    public class CreateCompanyResponse
    {
        public CreateCompanyResponse()
        {
        }

        public CreateCompanyResponse(TOperationResultCompany @return)
        {
            this.@return = @return;
        }

        [MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public TOperationResultCompany @return;
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName = "UpdateCompany", WrapperNamespace = "urn:OrionProIntf-IOrionPro",
        IsWrapped = true)]
    public class UpdateCompanyRequest
    {
        public UpdateCompanyRequest()
        {
        }

        public UpdateCompanyRequest(TCompany Company, string Token)
        {
            this.Company = Company;
            this.Token = Token;
        }

        [MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public TCompany Company;

        [MessageBodyMemberAttribute(Namespace = "", Order = 1)]
        public string Token;
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName = "DeleteCompany", WrapperNamespace = "urn:OrionProIntf-IOrionPro",
        IsWrapped = true)]
    public class DeleteCompanyRequest
    {
        public DeleteCompanyRequest()
        {
        }

        public DeleteCompanyRequest(TCompany Company, string Token)
        {
            this.Company = Company;
            this.Token = Token;
        }

        [MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public TCompany Company;

        [MessageBodyMemberAttribute(Namespace = "", Order = 1)]
        public string Token;
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName = "DeleteCompanyResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro",
        IsWrapped = true)]
    public class DeleteCompanyResponse
    {
        public DeleteCompanyResponse()
        {
        }

        public DeleteCompanyResponse(TOperationResultCompany @return)
        {
            this.@return = @return;
        }

        [MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public TOperationResultCompany @return;
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName = "GetDepartments", WrapperNamespace = "urn:OrionProIntf-IOrionPro",
        IsWrapped = true)]
    public class GetDepartmentsRequest
    {
        public GetDepartmentsRequest()
        {
        }

        public GetDepartmentsRequest(string Token)
        {
            this.Token = Token;
        }

        [MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public string Token;
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName = "GetDepartmentsResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro",
        IsWrapped = true)]
    public class GetDepartmentsResponse
    {
        public GetDepartmentsResponse()
        {
        }

        public GetDepartmentsResponse(TOperationResultDepartments @return)
        {
            this.@return = @return;
        }

        [MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public TOperationResultDepartments @return;
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName = "GetDepartmentById", WrapperNamespace = "urn:OrionProIntf-IOrionPro",
        IsWrapped = true)]
    public class GetDepartmentByIdRequest
    {
        public GetDepartmentByIdRequest()
        {
        }

        public GetDepartmentByIdRequest(int Id, string Token)
        {
            this.Id = Id;
            this.Token = Token;
        }

        [MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public int Id;

        [MessageBodyMemberAttribute(Namespace = "", Order = 1)]
        public string Token;
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName = "GetDepartmentByIdResponse",
        WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetDepartmentByIdResponse
    {
        public GetDepartmentByIdResponse()
        {
        }

        public GetDepartmentByIdResponse(TOperationResultDepartment @return)
        {
            this.@return = @return;
        }

        [MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public TOperationResultDepartment @return;
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName = "SearchDepartment", WrapperNamespace = "urn:OrionProIntf-IOrionPro",
        IsWrapped = true)]
    public class SearchDepartmentRequest
    {
        public SearchDepartmentRequest()
        {
        }

        public SearchDepartmentRequest(string Name, string Token)
        {
            this.Name = Name;
            this.Token = Token;
        }

        [MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public string Name;

        [MessageBodyMemberAttribute(Namespace = "", Order = 1)]
        public string Token;
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName = "SearchDepartmentResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro",
        IsWrapped = true)]
    public class SearchDepartmentResponse
    {
        public SearchDepartmentResponse()
        {
        }

        public SearchDepartmentResponse(TOperationResultDepartments @return)
        {
            this.@return = @return;
        }

        [MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public TOperationResultDepartments @return;
    }

    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    [MessageContractAttribute(WrapperName = "CreateDepartment", WrapperNamespace = "urn:OrionProIntf-IOrionPro",
        IsWrapped = true)]
    public class CreateDepartmentRequest
    {
        public CreateDepartmentRequest()
        {
        }

        public CreateDepartmentRequest(TDepartment Department, string Token)
        {
            this.Department = Department;
            this.Token = Token;
        }

        [MessageBodyMemberAttribute(Namespace = "", Order = 0)]
        public TDepartment Department;

        [MessageBodyMemberAttribute(Namespace = "", Order = 1)]
        public string Token;
    }
}
