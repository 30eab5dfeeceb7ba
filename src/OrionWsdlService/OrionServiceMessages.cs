// The Orion Pro SOAP client's message and data classes that the generated client (OrionProClient, IOrionPro) names and
// the folder does not hold (rpc/encoded, namespace urn:OrionProIntf); data classes hold the members
// the plug-in reads.
using System.ServiceModel;
using System.Xml.Serialization;

namespace OrionWsdlService
{
    [MessageContract(WrapperName = "GetReplService", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetReplServiceRequest
    {
        public GetReplServiceRequest()
        {
        }
    }

    [MessageContract(WrapperName = "GetReplServiceResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetReplServiceResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public bool @return;

        public GetReplServiceResponse()
        {
        }

        public GetReplServiceResponse(bool @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetEventsCount", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetEventsCountRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public System.DateTime BeginTime;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public System.DateTime EndTime;

        [MessageBodyMember(Namespace = "", Order = 2)]
        public TEventType[] EventTypes;

        [MessageBodyMember(Namespace = "", Order = 3)]
        public TPersonData[] Persons;

        [MessageBodyMember(Namespace = "", Order = 4)]
        public TEntryPoint[] EntryPoints;

        [MessageBodyMember(Namespace = "", Order = 5)]
        public TSection[] Sections;

        [MessageBodyMember(Namespace = "", Order = 6)]
        public TSectionsGroup[] SectionsGroups;

        [MessageBodyMember(Namespace = "", Order = 7)]
        public string Token;

        public GetEventsCountRequest()
        {
        }

        public GetEventsCountRequest(System.DateTime BeginTime, System.DateTime EndTime, TEventType[] EventTypes, TPersonData[] Persons, TEntryPoint[] EntryPoints, TSection[] Sections, TSectionsGroup[] SectionsGroups, string Token)
        {
            this.BeginTime = BeginTime;
            this.EndTime = EndTime;
            this.EventTypes = EventTypes;
            this.Persons = Persons;
            this.EntryPoints = EntryPoints;
            this.Sections = Sections;
            this.SectionsGroups = SectionsGroups;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetEventsCountResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetEventsCountResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultInt @return;

        public GetEventsCountResponse()
        {
        }

        public GetEventsCountResponse(TOperationResultInt @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetAccessLevels", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetAccessLevelsRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public int Offset;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public int Count;

        [MessageBodyMember(Namespace = "", Order = 2)]
        public string Token;

        public GetAccessLevelsRequest()
        {
        }

        public GetAccessLevelsRequest(int Offset, int Count, string Token)
        {
            this.Offset = Offset;
            this.Count = Count;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetAccessLevelsResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetAccessLevelsResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultAccessLevels @return;

        public GetAccessLevelsResponse()
        {
        }

        public GetAccessLevelsResponse(TOperationResultAccessLevels @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetAccessLevelById", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetAccessLevelByIdRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public int Id;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public GetAccessLevelByIdRequest()
        {
        }

        public GetAccessLevelByIdRequest(int Id, string Token)
        {
            this.Id = Id;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetAccessLevelByIdResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetAccessLevelByIdResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultAccessLevel @return;

        public GetAccessLevelByIdResponse()
        {
        }

        public GetAccessLevelByIdResponse(TOperationResultAccessLevel @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetAccessLevelsCount", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetAccessLevelsCountRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string Token;

        public GetAccessLevelsCountRequest()
        {
        }

        public GetAccessLevelsCountRequest(string Token)
        {
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetAccessLevelsCountResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetAccessLevelsCountResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultInt @return;

        public GetAccessLevelsCountResponse()
        {
        }

        public GetAccessLevelsCountResponse(TOperationResultInt @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetAccessZones", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetAccessZonesRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string Token;

        public GetAccessZonesRequest()
        {
        }

        public GetAccessZonesRequest(string Token)
        {
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetAccessZonesResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetAccessZonesResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultAccessZones @return;

        public GetAccessZonesResponse()
        {
        }

        public GetAccessZonesResponse(TOperationResultAccessZones @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetEntryPoints", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetEntryPointsRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public int Offset;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public int Count;

        [MessageBodyMember(Namespace = "", Order = 2)]
        public string Token;

        public GetEntryPointsRequest()
        {
        }

        public GetEntryPointsRequest(int Offset, int Count, string Token)
        {
            this.Offset = Offset;
            this.Count = Count;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetEntryPointsResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetEntryPointsResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultEntryPoints @return;

        public GetEntryPointsResponse()
        {
        }

        public GetEntryPointsResponse(TOperationResultEntryPoints @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetEntryPointsCount", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetEntryPointsCountRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string Token;

        public GetEntryPointsCountRequest()
        {
        }

        public GetEntryPointsCountRequest(string Token)
        {
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetEntryPointsCountResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetEntryPointsCountResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultInt @return;

        public GetEntryPointsCountResponse()
        {
        }

        public GetEntryPointsCountResponse(TOperationResultInt @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetPersons", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetPersonsRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public bool WithoutPhoto;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public int Offset;

        [MessageBodyMember(Namespace = "", Order = 2)]
        public int Count;

        [MessageBodyMember(Namespace = "", Order = 3)]
        public string[] Filter;

        [MessageBodyMember(Namespace = "", Order = 4)]
        public bool IsEmployees;

        [MessageBodyMember(Namespace = "", Order = 5)]
        public bool IsVisitors;

        [MessageBodyMember(Namespace = "", Order = 6)]
        public string Token;

        public GetPersonsRequest()
        {
        }

        public GetPersonsRequest(bool WithoutPhoto, int Offset, int Count, string[] Filter, bool IsEmployees, bool IsVisitors, string Token)
        {
            this.WithoutPhoto = WithoutPhoto;
            this.Offset = Offset;
            this.Count = Count;
            this.Filter = Filter;
            this.IsEmployees = IsEmployees;
            this.IsVisitors = IsVisitors;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetPersonsResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetPersonsResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultPersons @return;

        public GetPersonsResponse()
        {
        }

        public GetPersonsResponse(TOperationResultPersons @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetPersonsCount", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetPersonsCountRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string Token;

        public GetPersonsCountRequest()
        {
        }

        public GetPersonsCountRequest(string Token)
        {
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetPersonsCountResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetPersonsCountResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultInt @return;

        public GetPersonsCountResponse()
        {
        }

        public GetPersonsCountResponse(TOperationResultInt @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetPersonById", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetPersonByIdRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public int Id;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public bool WithoutPhoto;

        [MessageBodyMember(Namespace = "", Order = 2)]
        public string Token;

        public GetPersonByIdRequest()
        {
        }

        public GetPersonByIdRequest(int Id, bool WithoutPhoto, string Token)
        {
            this.Id = Id;
            this.WithoutPhoto = WithoutPhoto;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetPersonByIdResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetPersonByIdResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultPersonData @return;

        public GetPersonByIdResponse()
        {
        }

        public GetPersonByIdResponse(TOperationResultPersonData @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetPersonByExternalId", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetPersonByExternalIdRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string ExternalId;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public bool WithoutPhoto;

        [MessageBodyMember(Namespace = "", Order = 2)]
        public string Token;

        public GetPersonByExternalIdRequest()
        {
        }

        public GetPersonByExternalIdRequest(string ExternalId, bool WithoutPhoto, string Token)
        {
            this.ExternalId = ExternalId;
            this.WithoutPhoto = WithoutPhoto;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetPersonByExternalIdResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetPersonByExternalIdResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultPersonData @return;

        public GetPersonByExternalIdResponse()
        {
        }

        public GetPersonByExternalIdResponse(TOperationResultPersonData @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetPersonByTabNumber", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetPersonByTabNumberRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string TabNum;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public bool WithoutPhoto;

        [MessageBodyMember(Namespace = "", Order = 2)]
        public string Token;

        public GetPersonByTabNumberRequest()
        {
        }

        public GetPersonByTabNumberRequest(string TabNum, bool WithoutPhoto, string Token)
        {
            this.TabNum = TabNum;
            this.WithoutPhoto = WithoutPhoto;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetPersonByTabNumberResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetPersonByTabNumberResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultPersonData @return;

        public GetPersonByTabNumberResponse()
        {
        }

        public GetPersonByTabNumberResponse(TOperationResultPersonData @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "AddPerson", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class AddPersonRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TPersonData PersonData;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public AddPersonRequest()
        {
        }

        public AddPersonRequest(TPersonData PersonData, string Token)
        {
            this.PersonData = PersonData;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "AddPersonResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class AddPersonResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultPersonData @return;

        public AddPersonResponse()
        {
        }

        public AddPersonResponse(TOperationResultPersonData @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "UpdatePerson", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class UpdatePersonRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TPersonData PersonData;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public UpdatePersonRequest()
        {
        }

        public UpdatePersonRequest(TPersonData PersonData, string Token)
        {
            this.PersonData = PersonData;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "UpdatePersonResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class UpdatePersonResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultPersonData @return;

        public UpdatePersonResponse()
        {
        }

        public UpdatePersonResponse(TOperationResultPersonData @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetPersonPassList", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetPersonPassListRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TPersonData PersonData;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public GetPersonPassListRequest()
        {
        }

        public GetPersonPassListRequest(TPersonData PersonData, string Token)
        {
            this.PersonData = PersonData;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetPersonPassListResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetPersonPassListResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultStrings @return;

        public GetPersonPassListResponse()
        {
        }

        public GetPersonPassListResponse(TOperationResultStrings @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetPersonByPass", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetPersonByPassRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string CardNo;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public bool WithoutPhoto;

        [MessageBodyMember(Namespace = "", Order = 2)]
        public string Token;

        public GetPersonByPassRequest()
        {
        }

        public GetPersonByPassRequest(string CardNo, bool WithoutPhoto, string Token)
        {
            this.CardNo = CardNo;
            this.WithoutPhoto = WithoutPhoto;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetPersonByPassResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetPersonByPassResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultPersonData @return;

        public GetPersonByPassResponse()
        {
        }

        public GetPersonByPassResponse(TOperationResultPersonData @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetPersonPassListByPass", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetPersonPassListByPassRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string CardNo;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public GetPersonPassListByPassRequest()
        {
        }

        public GetPersonPassListByPassRequest(string CardNo, string Token)
        {
            this.CardNo = CardNo;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetPersonPassListByPassResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetPersonPassListByPassResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultStrings @return;

        public GetPersonPassListByPassResponse()
        {
        }

        public GetPersonPassListByPassResponse(TOperationResultStrings @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "PutPassWithEntryPointsResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class PutPassWithEntryPointsResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultPersonData @return;

        public PutPassWithEntryPointsResponse()
        {
        }

        public PutPassWithEntryPointsResponse(TOperationResultPersonData @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "BlockPersonResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class BlockPersonResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultStrings @return;

        public BlockPersonResponse()
        {
        }

        public BlockPersonResponse(TOperationResultStrings @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetCompanyByIdResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetCompanyByIdResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultCompany @return;

        public GetCompanyByIdResponse()
        {
        }

        public GetCompanyByIdResponse(TOperationResultCompany @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "UpdateCompanyResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class UpdateCompanyResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultCompany @return;

        public UpdateCompanyResponse()
        {
        }

        public UpdateCompanyResponse(TOperationResultCompany @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "CreateDepartmentResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class CreateDepartmentResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultDepartment @return;

        public CreateDepartmentResponse()
        {
        }

        public CreateDepartmentResponse(TOperationResultDepartment @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "UpdateDepartment", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class UpdateDepartmentRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TDepartment Department;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public UpdateDepartmentRequest()
        {
        }

        public UpdateDepartmentRequest(TDepartment Department, string Token)
        {
            this.Department = Department;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "UpdateDepartmentResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class UpdateDepartmentResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultDepartment @return;

        public UpdateDepartmentResponse()
        {
        }

        public UpdateDepartmentResponse(TOperationResultDepartment @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "DeleteDepartment", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class DeleteDepartmentRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TDepartment Department;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public DeleteDepartmentRequest()
        {
        }

        public DeleteDepartmentRequest(TDepartment Department, string Token)
        {
            this.Department = Department;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "DeleteDepartmentResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class DeleteDepartmentResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultDepartment @return;

        public DeleteDepartmentResponse()
        {
        }

        public DeleteDepartmentResponse(TOperationResultDepartment @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetCompanyDepartments", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetCompanyDepartmentsRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TCompany Company;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public GetCompanyDepartmentsRequest()
        {
        }

        public GetCompanyDepartmentsRequest(TCompany Company, string Token)
        {
            this.Company = Company;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetCompanyDepartmentsResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetCompanyDepartmentsResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultDepartments @return;

        public GetCompanyDepartmentsResponse()
        {
        }

        public GetCompanyDepartmentsResponse(TOperationResultDepartments @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetPositions", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetPositionsRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string Token;

        public GetPositionsRequest()
        {
        }

        public GetPositionsRequest(string Token)
        {
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetPositionsResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetPositionsResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultPositions @return;

        public GetPositionsResponse()
        {
        }

        public GetPositionsResponse(TOperationResultPositions @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetPositionById", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetPositionByIdRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public int Id;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public GetPositionByIdRequest()
        {
        }

        public GetPositionByIdRequest(int Id, string Token)
        {
            this.Id = Id;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetPositionByIdResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetPositionByIdResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultPosition @return;

        public GetPositionByIdResponse()
        {
        }

        public GetPositionByIdResponse(TOperationResultPosition @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "SearchPosition", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class SearchPositionRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string Name;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public SearchPositionRequest()
        {
        }

        public SearchPositionRequest(string Name, string Token)
        {
            this.Name = Name;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "SearchPositionResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class SearchPositionResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultPositions @return;

        public SearchPositionResponse()
        {
        }

        public SearchPositionResponse(TOperationResultPositions @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "CreatePosition", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class CreatePositionRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TPosition Position;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public CreatePositionRequest()
        {
        }

        public CreatePositionRequest(TPosition Position, string Token)
        {
            this.Position = Position;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "CreatePositionResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class CreatePositionResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultPosition @return;

        public CreatePositionResponse()
        {
        }

        public CreatePositionResponse(TOperationResultPosition @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "UpdatePosition", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class UpdatePositionRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TPosition Position;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public UpdatePositionRequest()
        {
        }

        public UpdatePositionRequest(TPosition Position, string Token)
        {
            this.Position = Position;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "UpdatePositionResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class UpdatePositionResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultPosition @return;

        public UpdatePositionResponse()
        {
        }

        public UpdatePositionResponse(TOperationResultPosition @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "DeletePosition", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class DeletePositionRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TPosition Position;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public DeletePositionRequest()
        {
        }

        public DeletePositionRequest(TPosition Position, string Token)
        {
            this.Position = Position;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "DeletePositionResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class DeletePositionResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultPosition @return;

        public DeletePositionResponse()
        {
        }

        public DeletePositionResponse(TOperationResultPosition @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "DeletePersonByPass", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class DeletePersonByPassRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string CardNo;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public DeletePersonByPassRequest()
        {
        }

        public DeletePersonByPassRequest(string CardNo, string Token)
        {
            this.CardNo = CardNo;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "DeletePersonByPassResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class DeletePersonByPassResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultStrings @return;

        public DeletePersonByPassResponse()
        {
        }

        public DeletePersonByPassResponse(TOperationResultStrings @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "StopPersonByPass", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class StopPersonByPassRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string CardNo;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public bool Stop;

        [MessageBodyMember(Namespace = "", Order = 2)]
        public string Token;

        public StopPersonByPassRequest()
        {
        }

        public StopPersonByPassRequest(string CardNo, bool Stop, string Token)
        {
            this.CardNo = CardNo;
            this.Stop = Stop;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "StopPersonByPassResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class StopPersonByPassResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultStrings @return;

        public StopPersonByPassResponse()
        {
        }

        public StopPersonByPassResponse(TOperationResultStrings @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "BlockPersonByPass", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class BlockPersonByPassRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string CardNo;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public bool Blocked;

        [MessageBodyMember(Namespace = "", Order = 2)]
        public string Token;

        public BlockPersonByPassRequest()
        {
        }

        public BlockPersonByPassRequest(string CardNo, bool Blocked, string Token)
        {
            this.CardNo = CardNo;
            this.Blocked = Blocked;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "BlockPersonByPassResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class BlockPersonByPassResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultStrings @return;

        public BlockPersonByPassResponse()
        {
        }

        public BlockPersonByPassResponse(TOperationResultStrings @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "CreateTimeWindow", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class CreateTimeWindowRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TTimeWindow TimeWindow;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public CreateTimeWindowRequest()
        {
        }

        public CreateTimeWindowRequest(TTimeWindow TimeWindow, string Token)
        {
            this.TimeWindow = TimeWindow;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "CreateTimeWindowResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class CreateTimeWindowResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultTimeWindow @return;

        public CreateTimeWindowResponse()
        {
        }

        public CreateTimeWindowResponse(TOperationResultTimeWindow @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "DeleteTimeWindow", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class DeleteTimeWindowRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TTimeWindow TimeWindow;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public DeleteTimeWindowRequest()
        {
        }

        public DeleteTimeWindowRequest(TTimeWindow TimeWindow, string Token)
        {
            this.TimeWindow = TimeWindow;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "DeleteTimeWindowResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class DeleteTimeWindowResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultTimeWindow @return;

        public DeleteTimeWindowResponse()
        {
        }

        public DeleteTimeWindowResponse(TOperationResultTimeWindow @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetTimeWindows", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetTimeWindowsRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string Token;

        public GetTimeWindowsRequest()
        {
        }

        public GetTimeWindowsRequest(string Token)
        {
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetTimeWindowsResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetTimeWindowsResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultTimeWindows @return;

        public GetTimeWindowsResponse()
        {
        }

        public GetTimeWindowsResponse(TOperationResultTimeWindows @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetTimeWindowById", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetTimeWindowByIdRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public int Id;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public GetTimeWindowByIdRequest()
        {
        }

        public GetTimeWindowByIdRequest(int Id, string Token)
        {
            this.Id = Id;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetTimeWindowByIdResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetTimeWindowByIdResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultTimeWindow @return;

        public GetTimeWindowByIdResponse()
        {
        }

        public GetTimeWindowByIdResponse(TOperationResultTimeWindow @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "EditTimeWindow", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class EditTimeWindowRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TTimeWindow TimeWindow;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public EditTimeWindowRequest()
        {
        }

        public EditTimeWindowRequest(TTimeWindow TimeWindow, string Token)
        {
            this.TimeWindow = TimeWindow;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "EditTimeWindowResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class EditTimeWindowResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultTimeWindow @return;

        public EditTimeWindowResponse()
        {
        }

        public EditTimeWindowResponse(TOperationResultTimeWindow @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "AddTimeInterval", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class AddTimeIntervalRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TTimeWindow TimeWindow;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public TTimeInterval TimeInterval;

        [MessageBodyMember(Namespace = "", Order = 2)]
        public string Token;

        public AddTimeIntervalRequest()
        {
        }

        public AddTimeIntervalRequest(TTimeWindow TimeWindow, TTimeInterval TimeInterval, string Token)
        {
            this.TimeWindow = TimeWindow;
            this.TimeInterval = TimeInterval;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "AddTimeIntervalResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class AddTimeIntervalResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultTimeInterval @return;

        public AddTimeIntervalResponse()
        {
        }

        public AddTimeIntervalResponse(TOperationResultTimeInterval @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "EditTimeInterval", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class EditTimeIntervalRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TTimeInterval TimeInterval;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public EditTimeIntervalRequest()
        {
        }

        public EditTimeIntervalRequest(TTimeInterval TimeInterval, string Token)
        {
            this.TimeInterval = TimeInterval;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "EditTimeIntervalResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class EditTimeIntervalResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultTimeInterval @return;

        public EditTimeIntervalResponse()
        {
        }

        public EditTimeIntervalResponse(TOperationResultTimeInterval @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "DeleteTimeInterval", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class DeleteTimeIntervalRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TTimeInterval TimeInterval;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public DeleteTimeIntervalRequest()
        {
        }

        public DeleteTimeIntervalRequest(TTimeInterval TimeInterval, string Token)
        {
            this.TimeInterval = TimeInterval;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "DeleteTimeIntervalResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class DeleteTimeIntervalResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResult @return;

        public DeleteTimeIntervalResponse()
        {
        }

        public DeleteTimeIntervalResponse(TOperationResult @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "CreateAccessLevel", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class CreateAccessLevelRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TAccessLevel AccessLevel;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public CreateAccessLevelRequest()
        {
        }

        public CreateAccessLevelRequest(TAccessLevel AccessLevel, string Token)
        {
            this.AccessLevel = AccessLevel;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "CreateAccessLevelResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class CreateAccessLevelResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultAccessLevel @return;

        public CreateAccessLevelResponse()
        {
        }

        public CreateAccessLevelResponse(TOperationResultAccessLevel @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "DeleteAccessLevel", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class DeleteAccessLevelRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TAccessLevel AccessLevel;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public DeleteAccessLevelRequest()
        {
        }

        public DeleteAccessLevelRequest(TAccessLevel AccessLevel, string Token)
        {
            this.AccessLevel = AccessLevel;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "DeleteAccessLevelResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class DeleteAccessLevelResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultAccessLevel @return;

        public DeleteAccessLevelResponse()
        {
        }

        public DeleteAccessLevelResponse(TOperationResultAccessLevel @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "AddAccessLevelItem", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class AddAccessLevelItemRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TAccessLevel AccessLevel;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public TAccessLevelItem Item;

        [MessageBodyMember(Namespace = "", Order = 2)]
        public string Token;

        public AddAccessLevelItemRequest()
        {
        }

        public AddAccessLevelItemRequest(TAccessLevel AccessLevel, TAccessLevelItem Item, string Token)
        {
            this.AccessLevel = AccessLevel;
            this.Item = Item;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "AddAccessLevelItemResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class AddAccessLevelItemResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultAccessLevelItem @return;

        public AddAccessLevelItemResponse()
        {
        }

        public AddAccessLevelItemResponse(TOperationResultAccessLevelItem @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "EditAccessLevelItem", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class EditAccessLevelItemRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TAccessLevelItem Item;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public EditAccessLevelItemRequest()
        {
        }

        public EditAccessLevelItemRequest(TAccessLevelItem Item, string Token)
        {
            this.Item = Item;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "EditAccessLevelItemResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class EditAccessLevelItemResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultAccessLevelItem @return;

        public EditAccessLevelItemResponse()
        {
        }

        public EditAccessLevelItemResponse(TOperationResultAccessLevelItem @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "DeleteAccessLevelItem", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class DeleteAccessLevelItemRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TAccessLevelItem Item;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public DeleteAccessLevelItemRequest()
        {
        }

        public DeleteAccessLevelItemRequest(TAccessLevelItem Item, string Token)
        {
            this.Item = Item;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "DeleteAccessLevelItemResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class DeleteAccessLevelItemResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResult @return;

        public DeleteAccessLevelItemResponse()
        {
        }

        public DeleteAccessLevelItemResponse(TOperationResult @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "EditAccessLevel", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class EditAccessLevelRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TAccessLevel AccessLevel;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public EditAccessLevelRequest()
        {
        }

        public EditAccessLevelRequest(TAccessLevel AccessLevel, string Token)
        {
            this.AccessLevel = AccessLevel;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "EditAccessLevelResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class EditAccessLevelResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultAccessLevel @return;

        public EditAccessLevelResponse()
        {
        }

        public EditAccessLevelResponse(TOperationResultAccessLevel @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetKeyData", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetKeyDataRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string CardNo;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public GetKeyDataRequest()
        {
        }

        public GetKeyDataRequest(string CardNo, string Token)
        {
            this.CardNo = CardNo;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetKeyDataResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetKeyDataResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultKeyData @return;

        public GetKeyDataResponse()
        {
        }

        public GetKeyDataResponse(TOperationResultKeyData @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetKeysCount", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetKeysCountRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string Token;

        public GetKeysCountRequest()
        {
        }

        public GetKeysCountRequest(string Token)
        {
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetKeysCountResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetKeysCountResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultInt @return;

        public GetKeysCountResponse()
        {
        }

        public GetKeysCountResponse(TOperationResultInt @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetKeys", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetKeysRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public int Offset;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public int Count;

        [MessageBodyMember(Namespace = "", Order = 2)]
        public string Token;

        public GetKeysRequest()
        {
        }

        public GetKeysRequest(int Offset, int Count, string Token)
        {
            this.Offset = Offset;
            this.Count = Count;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetKeysResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetKeysResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultKeyDataList @return;

        public GetKeysResponse()
        {
        }

        public GetKeysResponse(TOperationResultKeyDataList @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "UpdateKeyData", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class UpdateKeyDataRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TKeyData KeyData;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public UpdateKeyDataRequest()
        {
        }

        public UpdateKeyDataRequest(TKeyData KeyData, string Token)
        {
            this.KeyData = KeyData;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "UpdateKeyDataResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class UpdateKeyDataResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultKeyData @return;

        public UpdateKeyDataResponse()
        {
        }

        public UpdateKeyDataResponse(TOperationResultKeyData @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetComPorts", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetComPortsRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string Token;

        public GetComPortsRequest()
        {
        }

        public GetComPortsRequest(string Token)
        {
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetComPortsResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetComPortsResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultComPorts @return;

        public GetComPortsResponse()
        {
        }

        public GetComPortsResponse(TOperationResultComPorts @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetComputers", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetComputersRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string Token;

        public GetComputersRequest()
        {
        }

        public GetComputersRequest(string Token)
        {
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetComputersResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetComputersResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultComputers @return;

        public GetComputersResponse()
        {
        }

        public GetComputersResponse(TOperationResultComputers @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetDevices", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetDevicesRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string Token;

        public GetDevicesRequest()
        {
        }

        public GetDevicesRequest(string Token)
        {
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetDevicesResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetDevicesResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultDevices @return;

        public GetDevicesResponse()
        {
        }

        public GetDevicesResponse(TOperationResultDevices @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetDevicesItems", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetDevicesItemsRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string[] ItemTypes;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public GetDevicesItemsRequest()
        {
        }

        public GetDevicesItemsRequest(string[] ItemTypes, string Token)
        {
            this.ItemTypes = ItemTypes;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetDevicesItemsResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetDevicesItemsResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultDeviceItems @return;

        public GetDevicesItemsResponse()
        {
        }

        public GetDevicesItemsResponse(TOperationResultDeviceItems @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetSections", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetSectionsRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string Token;

        public GetSectionsRequest()
        {
        }

        public GetSectionsRequest(string Token)
        {
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetSectionsResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetSectionsResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultSections @return;

        public GetSectionsResponse()
        {
        }

        public GetSectionsResponse(TOperationResultSections @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetSectionsGroups", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetSectionsGroupsRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string Token;

        public GetSectionsGroupsRequest()
        {
        }

        public GetSectionsGroupsRequest(string Token)
        {
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetSectionsGroupsResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetSectionsGroupsResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultSectionsGroups @return;

        public GetSectionsGroupsResponse()
        {
        }

        public GetSectionsGroupsResponse(TOperationResultSectionsGroups @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetItems", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetItemsRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string Token;

        public GetItemsRequest()
        {
        }

        public GetItemsRequest(string Token)
        {
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetItemsResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetItemsResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultItems @return;

        public GetItemsResponse()
        {
        }

        public GetItemsResponse(TOperationResultItems @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetSectionsGroupsItems", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetSectionsGroupsItemsRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TSectionsGroup SectionsGroup;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public GetSectionsGroupsItemsRequest()
        {
        }

        public GetSectionsGroupsItemsRequest(TSectionsGroup SectionsGroup, string Token)
        {
            this.SectionsGroup = SectionsGroup;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetSectionsGroupsItemsResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetSectionsGroupsItemsResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultSections @return;

        public GetSectionsGroupsItemsResponse()
        {
        }

        public GetSectionsGroupsItemsResponse(TOperationResultSections @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetSectionItems", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetSectionItemsRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TSection Section;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public GetSectionItemsRequest()
        {
        }

        public GetSectionItemsRequest(TSection Section, string Token)
        {
            this.Section = Section;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetSectionItemsResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetSectionItemsResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultDeviceItems @return;

        public GetSectionItemsResponse()
        {
        }

        public GetSectionItemsResponse(TOperationResultDeviceItems @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetPersonsWithEmptyPassList", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetPersonsWithEmptyPassListRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string Token;

        public GetPersonsWithEmptyPassListRequest()
        {
        }

        public GetPersonsWithEmptyPassListRequest(string Token)
        {
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetPersonsWithEmptyPassListResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetPersonsWithEmptyPassListResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultPersons @return;

        public GetPersonsWithEmptyPassListResponse()
        {
        }

        public GetPersonsWithEmptyPassListResponse(TOperationResultPersons @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "SendPasswordToEmail", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class SendPasswordToEmailRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string Login;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Email;

        public SendPasswordToEmailRequest()
        {
        }

        public SendPasswordToEmailRequest(string Login, string Email)
        {
            this.Login = Login;
            this.Email = Email;
        }
    }

    [MessageContract(WrapperName = "SendPasswordToEmailResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class SendPasswordToEmailResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResult @return;

        public SendPasswordToEmailResponse()
        {
        }

        public SendPasswordToEmailResponse(TOperationResult @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetEventsGroups", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetEventsGroupsRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string Token;

        public GetEventsGroupsRequest()
        {
        }

        public GetEventsGroupsRequest(string Token)
        {
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetEventsGroupsResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetEventsGroupsResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultEventsGroups @return;

        public GetEventsGroupsResponse()
        {
        }

        public GetEventsGroupsResponse(TOperationResultEventsGroups @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetEventsGroupById", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetEventsGroupByIdRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public int Id;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public GetEventsGroupByIdRequest()
        {
        }

        public GetEventsGroupByIdRequest(int Id, string Token)
        {
            this.Id = Id;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetEventsGroupByIdResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetEventsGroupByIdResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultEventsGroup @return;

        public GetEventsGroupByIdResponse()
        {
        }

        public GetEventsGroupByIdResponse(TOperationResultEventsGroup @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetEventsGroupsByEventTypeId", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetEventsGroupsByEventTypeIdRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public int EventTypeId;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public GetEventsGroupsByEventTypeIdRequest()
        {
        }

        public GetEventsGroupsByEventTypeIdRequest(int EventTypeId, string Token)
        {
            this.EventTypeId = EventTypeId;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetEventsGroupsByEventTypeIdResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetEventsGroupsByEventTypeIdResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultEventsGroups @return;

        public GetEventsGroupsByEventTypeIdResponse()
        {
        }

        public GetEventsGroupsByEventTypeIdResponse(TOperationResultEventsGroups @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetVisits", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetVisitsRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string Token;

        public GetVisitsRequest()
        {
        }

        public GetVisitsRequest(string Token)
        {
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetVisitsResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetVisitsResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultVisits @return;

        public GetVisitsResponse()
        {
        }

        public GetVisitsResponse(TOperationResultVisits @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetVisitById", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetVisitByIdRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public int Id;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public GetVisitByIdRequest()
        {
        }

        public GetVisitByIdRequest(int Id, string Token)
        {
            this.Id = Id;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetVisitByIdResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetVisitByIdResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultVisit @return;

        public GetVisitByIdResponse()
        {
        }

        public GetVisitByIdResponse(TOperationResultVisit @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "AddVisit", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class AddVisitRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TVisitData Visit;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public AddVisitRequest()
        {
        }

        public AddVisitRequest(TVisitData Visit, string Token)
        {
            this.Visit = Visit;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "AddVisitResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class AddVisitResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultVisit @return;

        public AddVisitResponse()
        {
        }

        public AddVisitResponse(TOperationResultVisit @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "DeleteVisit", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class DeleteVisitRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TVisitData Visit;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public DeleteVisitRequest()
        {
        }

        public DeleteVisitRequest(TVisitData Visit, string Token)
        {
            this.Visit = Visit;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "DeleteVisitResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class DeleteVisitResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultVisit @return;

        public DeleteVisitResponse()
        {
        }

        public DeleteVisitResponse(TOperationResultVisit @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "UpdateVisit", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class UpdateVisitRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TVisitData Visit;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public UpdateVisitRequest()
        {
        }

        public UpdateVisitRequest(TVisitData Visit, string Token)
        {
            this.Visit = Visit;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "UpdateVisitResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class UpdateVisitResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultVisit @return;

        public UpdateVisitResponse()
        {
        }

        public UpdateVisitResponse(TOperationResultVisit @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetDbChangeLogItemsCount", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetDbChangeLogItemsCountRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string Token;

        public GetDbChangeLogItemsCountRequest()
        {
        }

        public GetDbChangeLogItemsCountRequest(string Token)
        {
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetDbChangeLogItemsCountResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetDbChangeLogItemsCountResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultInt @return;

        public GetDbChangeLogItemsCountResponse()
        {
        }

        public GetDbChangeLogItemsCountResponse(TOperationResultInt @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetDbChangeLogItems", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetDbChangeLogItemsRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public int BeginNumber;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public int Offset;

        [MessageBodyMember(Namespace = "", Order = 2)]
        public int Count;

        [MessageBodyMember(Namespace = "", Order = 3)]
        public string Token;

        public GetDbChangeLogItemsRequest()
        {
        }

        public GetDbChangeLogItemsRequest(int BeginNumber, int Offset, int Count, string Token)
        {
            this.BeginNumber = BeginNumber;
            this.Offset = Offset;
            this.Count = Count;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetDbChangeLogItemsResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetDbChangeLogItemsResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultDbChangeLogItems @return;

        public GetDbChangeLogItemsResponse()
        {
        }

        public GetDbChangeLogItemsResponse(TOperationResultDbChangeLogItems @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetCars", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetCarsRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string Token;

        public GetCarsRequest()
        {
        }

        public GetCarsRequest(string Token)
        {
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetCarsResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetCarsResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultCars @return;

        public GetCarsResponse()
        {
        }

        public GetCarsResponse(TOperationResultCars @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetCarById", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetCarByIdRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public int Id;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public GetCarByIdRequest()
        {
        }

        public GetCarByIdRequest(int Id, string Token)
        {
            this.Id = Id;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetCarByIdResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetCarByIdResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultCar @return;

        public GetCarByIdResponse()
        {
        }

        public GetCarByIdResponse(TOperationResultCar @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "AddCar", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class AddCarRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TCarData Car;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public AddCarRequest()
        {
        }

        public AddCarRequest(TCarData Car, string Token)
        {
            this.Car = Car;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "AddCarResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class AddCarResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultCar @return;

        public AddCarResponse()
        {
        }

        public AddCarResponse(TOperationResultCar @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "DeleteCar", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class DeleteCarRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TCarData Car;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public DeleteCarRequest()
        {
        }

        public DeleteCarRequest(TCarData Car, string Token)
        {
            this.Car = Car;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "DeleteCarResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class DeleteCarResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultCar @return;

        public DeleteCarResponse()
        {
        }

        public DeleteCarResponse(TOperationResultCar @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "UpdateCar", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class UpdateCarRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TCarData Car;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public UpdateCarRequest()
        {
        }

        public UpdateCarRequest(TCarData Car, string Token)
        {
            this.Car = Car;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "UpdateCarResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class UpdateCarResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultCar @return;

        public UpdateCarResponse()
        {
        }

        public UpdateCarResponse(TOperationResultCar @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "AddPersonCar", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class AddPersonCarRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TCarData Car;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public TPersonData Person;

        [MessageBodyMember(Namespace = "", Order = 2)]
        public string Token;

        public AddPersonCarRequest()
        {
        }

        public AddPersonCarRequest(TCarData Car, TPersonData Person, string Token)
        {
            this.Car = Car;
            this.Person = Person;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "AddPersonCarResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class AddPersonCarResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultCar @return;

        public AddPersonCarResponse()
        {
        }

        public AddPersonCarResponse(TOperationResultCar @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "DeletePersonCar", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class DeletePersonCarRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TCarData Car;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public TPersonData Person;

        [MessageBodyMember(Namespace = "", Order = 2)]
        public string Token;

        public DeletePersonCarRequest()
        {
        }

        public DeletePersonCarRequest(TCarData Car, TPersonData Person, string Token)
        {
            this.Car = Car;
            this.Person = Person;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "DeletePersonCarResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class DeletePersonCarResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultCar @return;

        public DeletePersonCarResponse()
        {
        }

        public DeletePersonCarResponse(TOperationResultCar @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetPersonCars", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetPersonCarsRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TPersonData Person;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public GetPersonCarsRequest()
        {
        }

        public GetPersonCarsRequest(TPersonData Person, string Token)
        {
            this.Person = Person;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetPersonCarsResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetPersonCarsResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultCars @return;

        public GetPersonCarsResponse()
        {
        }

        public GetPersonCarsResponse(TOperationResultCars @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetCarPersons", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetCarPersonsRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TCarData Car;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public GetCarPersonsRequest()
        {
        }

        public GetCarPersonsRequest(TCarData Car, string Token)
        {
            this.Car = Car;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetCarPersonsResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetCarPersonsResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultPersons @return;

        public GetCarPersonsResponse()
        {
        }

        public GetCarPersonsResponse(TOperationResultPersons @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetThings", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetThingsRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string Token;

        public GetThingsRequest()
        {
        }

        public GetThingsRequest(string Token)
        {
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetThingsResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetThingsResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultThings @return;

        public GetThingsResponse()
        {
        }

        public GetThingsResponse(TOperationResultThings @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetThingById", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetThingByIdRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public int Id;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public GetThingByIdRequest()
        {
        }

        public GetThingByIdRequest(int Id, string Token)
        {
            this.Id = Id;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetThingByIdResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetThingByIdResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultThing @return;

        public GetThingByIdResponse()
        {
        }

        public GetThingByIdResponse(TOperationResultThing @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "AddThing", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class AddThingRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TThingData Thing;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public AddThingRequest()
        {
        }

        public AddThingRequest(TThingData Thing, string Token)
        {
            this.Thing = Thing;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "AddThingResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class AddThingResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultThing @return;

        public AddThingResponse()
        {
        }

        public AddThingResponse(TOperationResultThing @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "DeleteThing", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class DeleteThingRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TThingData Thing;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public DeleteThingRequest()
        {
        }

        public DeleteThingRequest(TThingData Thing, string Token)
        {
            this.Thing = Thing;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "DeleteThingResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class DeleteThingResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultThing @return;

        public DeleteThingResponse()
        {
        }

        public DeleteThingResponse(TOperationResultThing @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "UpdateThing", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class UpdateThingRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TThingData Thing;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public UpdateThingRequest()
        {
        }

        public UpdateThingRequest(TThingData Thing, string Token)
        {
            this.Thing = Thing;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "UpdateThingResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class UpdateThingResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultThing @return;

        public UpdateThingResponse()
        {
        }

        public UpdateThingResponse(TOperationResultThing @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "AddPersonThing", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class AddPersonThingRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TThingData Thing;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public TPersonData Person;

        [MessageBodyMember(Namespace = "", Order = 2)]
        public string Token;

        public AddPersonThingRequest()
        {
        }

        public AddPersonThingRequest(TThingData Thing, TPersonData Person, string Token)
        {
            this.Thing = Thing;
            this.Person = Person;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "AddPersonThingResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class AddPersonThingResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultThing @return;

        public AddPersonThingResponse()
        {
        }

        public AddPersonThingResponse(TOperationResultThing @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "DeletePersonThing", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class DeletePersonThingRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TThingData Thing;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public TPersonData Person;

        [MessageBodyMember(Namespace = "", Order = 2)]
        public string Token;

        public DeletePersonThingRequest()
        {
        }

        public DeletePersonThingRequest(TThingData Thing, TPersonData Person, string Token)
        {
            this.Thing = Thing;
            this.Person = Person;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "DeletePersonThingResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class DeletePersonThingResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultThing @return;

        public DeletePersonThingResponse()
        {
        }

        public DeletePersonThingResponse(TOperationResultThing @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetPersonThings", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetPersonThingsRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TPersonData Person;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public GetPersonThingsRequest()
        {
        }

        public GetPersonThingsRequest(TPersonData Person, string Token)
        {
            this.Person = Person;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetPersonThingsResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetPersonThingsResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultThings @return;

        public GetPersonThingsResponse()
        {
        }

        public GetPersonThingsResponse(TOperationResultThings @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetLoginToken", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetLoginTokenRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string Login;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Md5Passw;

        public GetLoginTokenRequest()
        {
        }

        public GetLoginTokenRequest(string Login, string Md5Passw)
        {
            this.Login = Login;
            this.Md5Passw = Md5Passw;
        }
    }

    [MessageContract(WrapperName = "GetLoginTokenResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetLoginTokenResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultString @return;

        public GetLoginTokenResponse()
        {
        }

        public GetLoginTokenResponse(TOperationResultString @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "ExtendTokenExpiration", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class ExtendTokenExpirationRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string Token;

        public ExtendTokenExpirationRequest()
        {
        }

        public ExtendTokenExpirationRequest(string Token)
        {
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "ExtendTokenExpirationResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class ExtendTokenExpirationResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultString @return;

        public ExtendTokenExpirationResponse()
        {
        }

        public ExtendTokenExpirationResponse(TOperationResultString @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetItemsForLogin", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetItemsForLoginRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string Token;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Login;

        [MessageBodyMember(Namespace = "", Order = 2)]
        public TItem[] Items;

        public GetItemsForLoginRequest()
        {
        }

        public GetItemsForLoginRequest(string Token, string Login, TItem[] Items)
        {
            this.Token = Token;
            this.Login = Login;
            this.Items = Items;
        }
    }

    [MessageContract(WrapperName = "GetItemsForLoginResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetItemsForLoginResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultItems @return;

        public GetItemsForLoginResponse()
        {
        }

        public GetItemsForLoginResponse(TOperationResultItems @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetItemsStates", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetItemsStatesRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string Token;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public TItem[] Items;

        public GetItemsStatesRequest()
        {
        }

        public GetItemsStatesRequest(string Token, TItem[] Items)
        {
            this.Token = Token;
            this.Items = Items;
        }
    }

    [MessageContract(WrapperName = "GetItemsStatesResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetItemsStatesResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultItems @return;

        public GetItemsStatesResponse()
        {
        }

        public GetItemsStatesResponse(TOperationResultItems @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "ControlItems", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class ControlItemsRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string Token;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public TItem[] Items;

        [MessageBodyMember(Namespace = "", Order = 2)]
        public int Command;

        [MessageBodyMember(Namespace = "", Order = 3)]
        public int Action;

        [MessageBodyMember(Namespace = "", Order = 4)]
        public int PersonId;

        public ControlItemsRequest()
        {
        }

        public ControlItemsRequest(string Token, TItem[] Items, int Command, int Action, int PersonId)
        {
            this.Token = Token;
            this.Items = Items;
            this.Command = Command;
            this.Action = Action;
            this.PersonId = PersonId;
        }
    }

    [MessageContract(WrapperName = "ControlItemsResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class ControlItemsResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultItems @return;

        public ControlItemsResponse()
        {
        }

        public ControlItemsResponse(TOperationResultItems @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetADCValues", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetADCValuesRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public System.DateTime BeginTime;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public System.DateTime EndTime;

        [MessageBodyMember(Namespace = "", Order = 2)]
        public TItem[] Items;

        [MessageBodyMember(Namespace = "", Order = 3)]
        public string Token;

        public GetADCValuesRequest()
        {
        }

        public GetADCValuesRequest(System.DateTime BeginTime, System.DateTime EndTime, TItem[] Items, string Token)
        {
            this.BeginTime = BeginTime;
            this.EndTime = EndTime;
            this.Items = Items;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetADCValuesResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetADCValuesResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultItemADCValues @return;

        public GetADCValuesResponse()
        {
        }

        public GetADCValuesResponse(TOperationResultItemADCValues @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetScripts", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetScriptsRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public string Token;

        public GetScriptsRequest()
        {
        }

        public GetScriptsRequest(string Token)
        {
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetScriptsResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetScriptsResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultScripts @return;

        public GetScriptsResponse()
        {
        }

        public GetScriptsResponse(TOperationResultScripts @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetReaderItems", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetReaderItemsRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public int ReaderId;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public int Offset;

        [MessageBodyMember(Namespace = "", Order = 2)]
        public int Count;

        [MessageBodyMember(Namespace = "", Order = 3)]
        public string Token;

        public GetReaderItemsRequest()
        {
        }

        public GetReaderItemsRequest(int ReaderId, int Offset, int Count, string Token)
        {
            this.ReaderId = ReaderId;
            this.Offset = Offset;
            this.Count = Count;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetReaderItemsResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetReaderItemsResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultReaderItems @return;

        public GetReaderItemsResponse()
        {
        }

        public GetReaderItemsResponse(TOperationResultReaderItems @return)
        {
            this.@return = @return;
        }
    }

    [MessageContract(WrapperName = "GetReaderItemsCount", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetReaderItemsCountRequest
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public int ReaderId;

        [MessageBodyMember(Namespace = "", Order = 1)]
        public string Token;

        public GetReaderItemsCountRequest()
        {
        }

        public GetReaderItemsCountRequest(int ReaderId, string Token)
        {
            this.ReaderId = ReaderId;
            this.Token = Token;
        }
    }

    [MessageContract(WrapperName = "GetReaderItemsCountResponse", WrapperNamespace = "urn:OrionProIntf-IOrionPro", IsWrapped = true)]
    public class GetReaderItemsCountResponse
    {
        [MessageBodyMember(Namespace = "", Order = 0)]
        public TOperationResultInt @return;

        public GetReaderItemsCountResponse()
        {
        }

        public GetReaderItemsCountResponse(TOperationResultInt @return)
        {
            this.@return = @return;
        }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResult
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultAccessLevelItem
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public TAccessLevelItem OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultCar
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public TCarData OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultCars
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public TCarData[] OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultComPorts
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public TComPort[] OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultCompanies
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public TCompany[] OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultCompany
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public TCompany OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultComputers
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public TComputer[] OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultDbChangeLogItems
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public TDbChangeLogItem[] OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultDepartment
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public TDepartment OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultDepartments
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public TDepartment[] OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultDeviceItems
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public TDeviceItem[] OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultDevices
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public TDevice[] OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultEventsGroup
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public TEventsGroup OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultEventsGroups
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public TEventsGroup[] OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultItemADCValues
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public TItemADCValue[] OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultItems
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public TItem[] OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultKeyData
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public TKeyData OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultKeyDataList
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public TKeyData[] OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultPosition
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public TPosition OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultPositions
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public TPosition[] OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultScripts
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public TScript[] OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultSections
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public TSection[] OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultSectionsGroups
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public TSectionsGroup[] OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultServiceInfo
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public TServiceInfo OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultString
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public string OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultThing
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public TThingData OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultThings
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public TThingData[] OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultTimeInterval
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public TTimeInterval OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultTimeWindow
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public TTimeWindow OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultTimeWindows
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public TTimeWindow[] OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultVisit
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public TVisitData OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultVisits
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public TVisitData[] OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultReaderItems
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public TReaderItem[] OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultRecognitionChannel
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public TRecognitionChannel OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TOperationResultRecognitionChannels
    {
        public bool Success { get; set; }
        public TServiceError ServiceError { get; set; }
        public TRecognitionChannel[] OperationResult { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TAccessLevelItem
    {
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TCarData
    {
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TComPort
    {
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TCompany
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TComputer
    {
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TDbChangeLogItem
    {
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TDepartment
    {
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TDevice
    {
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TDeviceItem
    {
        public string ItemType { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TEventsGroup
    {
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TItem
    {
        public int ItemId { get; set; }
        public string ItemType { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TItemADCValue
    {
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TKeyData
    {
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TPosition
    {
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TReaderItem
    {
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TRecognitionChannel
    {
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TScript
    {
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TSection
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TSectionsGroup
    {
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TServiceError
    {
        public string ErrorCode { get; set; }
        public string Description { get; set; }
        public string InnerExceptionMessage { get; set; }
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TServiceInfo
    {
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TThingData
    {
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TTimeInterval
    {
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TTimeWindow
    {
    }

    [SoapType(Namespace = "urn:OrionProIntf")]
    public class TVisitData
    {
    }
}
