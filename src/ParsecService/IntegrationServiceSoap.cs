#pragma warning disable 1591

namespace ParsecService {
    
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://parsec.ru/Parsec3IntergationService", ConfigurationName="ParsecService.IntegrationServiceSoap")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IntegrationServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetVersion", ReplyAction="*")]
        GetVersionResponse GetVersion(GetVersionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetVersion", ReplyAction="*")]
        System.Threading.Tasks.Task<GetVersionResponse> GetVersionAsync(GetVersionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/OpenSession", ReplyAction="*")]
        OpenSessionResponse OpenSession(OpenSessionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/OpenSession", ReplyAction="*")]
        System.Threading.Tasks.Task<OpenSessionResponse> OpenSessionAsync(OpenSessionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/OpenSessionWithInLocale", ReplyAction="*")]
        OpenSessionWithInLocaleResponse OpenSessionWithInLocale(OpenSessionWithInLocaleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/OpenSessionWithInLocale", ReplyAction="*")]
        System.Threading.Tasks.Task<OpenSessionWithInLocaleResponse> OpenSessionWithInLocaleAsync(OpenSessionWithInLocaleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/ContinueSession", ReplyAction="*")]
        int ContinueSession(System.Guid sessionID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/ContinueSession", ReplyAction="*")]
        System.Threading.Tasks.Task<int> ContinueSessionAsync(System.Guid sessionID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/CloseSession", ReplyAction="*")]
        void CloseSession(System.Guid sessionID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/CloseSession", ReplyAction="*")]
        System.Threading.Tasks.Task CloseSessionAsync(System.Guid sessionID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetOrgUnit", ReplyAction="*")]
        GetOrgUnitResponse GetOrgUnit(GetOrgUnitRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetOrgUnit", ReplyAction="*")]
        System.Threading.Tasks.Task<GetOrgUnitResponse> GetOrgUnitAsync(GetOrgUnitRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetOrgUnitSubItems", ReplyAction="*")]
        GetOrgUnitSubItemsResponse GetOrgUnitSubItems(GetOrgUnitSubItemsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetOrgUnitSubItems", ReplyAction="*")]
        System.Threading.Tasks.Task<GetOrgUnitSubItemsResponse> GetOrgUnitSubItemsAsync(GetOrgUnitSubItemsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetOrgUnitsHierarhy", ReplyAction="*")]
        GetOrgUnitsHierarhyResponse GetOrgUnitsHierarhy(GetOrgUnitsHierarhyRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetOrgUnitsHierarhy", ReplyAction="*")]
        System.Threading.Tasks.Task<GetOrgUnitsHierarhyResponse> GetOrgUnitsHierarhyAsync(GetOrgUnitsHierarhyRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetOrgUnitsHierarhyWithPersons", ReplyAction="*")]
        GetOrgUnitsHierarhyWithPersonsResponse GetOrgUnitsHierarhyWithPersons(GetOrgUnitsHierarhyWithPersonsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetOrgUnitsHierarhyWithPersons", ReplyAction="*")]
        System.Threading.Tasks.Task<GetOrgUnitsHierarhyWithPersonsResponse> GetOrgUnitsHierarhyWithPersonsAsync(GetOrgUnitsHierarhyWithPersonsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetOrgUnitsHierarhyWithVisitors", ReplyAction="*")]
        GetOrgUnitsHierarhyWithVisitorsResponse GetOrgUnitsHierarhyWithVisitors(GetOrgUnitsHierarhyWithVisitorsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetOrgUnitsHierarhyWithVisitors", ReplyAction="*")]
        System.Threading.Tasks.Task<GetOrgUnitsHierarhyWithVisitorsResponse> GetOrgUnitsHierarhyWithVisitorsAsync(GetOrgUnitsHierarhyWithVisitorsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetOrgUnitsHierarhyWithVehicle", ReplyAction="*")]
        GetOrgUnitsHierarhyWithVehicleResponse GetOrgUnitsHierarhyWithVehicle(GetOrgUnitsHierarhyWithVehicleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetOrgUnitsHierarhyWithVehicle", ReplyAction="*")]
        System.Threading.Tasks.Task<GetOrgUnitsHierarhyWithVehicleResponse> GetOrgUnitsHierarhyWithVehicleAsync(GetOrgUnitsHierarhyWithVehicleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetOrgUnitSubItemsHierarhyWithPersons", ReplyAction="*")]
        GetOrgUnitSubItemsHierarhyWithPersonsResponse GetOrgUnitSubItemsHierarhyWithPersons(GetOrgUnitSubItemsHierarhyWithPersonsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetOrgUnitSubItemsHierarhyWithPersons", ReplyAction="*")]
        System.Threading.Tasks.Task<GetOrgUnitSubItemsHierarhyWithPersonsResponse> GetOrgUnitSubItemsHierarhyWithPersonsAsync(GetOrgUnitSubItemsHierarhyWithPersonsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetOrgUnitSubItemsHierarhyWithVisitors", ReplyAction="*")]
        GetOrgUnitSubItemsHierarhyWithVisitorsResponse GetOrgUnitSubItemsHierarhyWithVisitors(GetOrgUnitSubItemsHierarhyWithVisitorsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetOrgUnitSubItemsHierarhyWithVisitors", ReplyAction="*")]
        System.Threading.Tasks.Task<GetOrgUnitSubItemsHierarhyWithVisitorsResponse> GetOrgUnitSubItemsHierarhyWithVisitorsAsync(GetOrgUnitSubItemsHierarhyWithVisitorsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetOrgUnitSubItemsHierarhyWithVehicle", ReplyAction="*")]
        GetOrgUnitSubItemsHierarhyWithVehicleResponse GetOrgUnitSubItemsHierarhyWithVehicle(GetOrgUnitSubItemsHierarhyWithVehicleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetOrgUnitSubItemsHierarhyWithVehicle", ReplyAction="*")]
        System.Threading.Tasks.Task<GetOrgUnitSubItemsHierarhyWithVehicleResponse> GetOrgUnitSubItemsHierarhyWithVehicleAsync(GetOrgUnitSubItemsHierarhyWithVehicleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetPerson", ReplyAction="*")]
        GetPersonResponse GetPerson(GetPersonRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetPerson", ReplyAction="*")]
        System.Threading.Tasks.Task<GetPersonResponse> GetPersonAsync(GetPersonRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetPersonIdentifiers", ReplyAction="*")]
        GetPersonIdentifiersResponse GetPersonIdentifiers(GetPersonIdentifiersRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetPersonIdentifiers", ReplyAction="*")]
        System.Threading.Tasks.Task<GetPersonIdentifiersResponse> GetPersonIdentifiersAsync(GetPersonIdentifiersRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/CreatePerson", ReplyAction="*")]
        CreatePersonResponse CreatePerson(CreatePersonRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/CreatePerson", ReplyAction="*")]
        System.Threading.Tasks.Task<CreatePersonResponse> CreatePersonAsync(CreatePersonRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/CreateVisitor", ReplyAction="*")]
        CreateVisitorResponse CreateVisitor(CreateVisitorRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/CreateVisitor", ReplyAction="*")]
        System.Threading.Tasks.Task<CreateVisitorResponse> CreateVisitorAsync(CreateVisitorRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/CreateVehicle", ReplyAction="*")]
        CreateVehicleResponse CreateVehicle(CreateVehicleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/CreateVehicle", ReplyAction="*")]
        System.Threading.Tasks.Task<CreateVehicleResponse> CreateVehicleAsync(CreateVehicleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/OpenPersonEditingSession", ReplyAction="*")]
        OpenPersonEditingSessionResponse OpenPersonEditingSession(OpenPersonEditingSessionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/OpenPersonEditingSession", ReplyAction="*")]
        System.Threading.Tasks.Task<OpenPersonEditingSessionResponse> OpenPersonEditingSessionAsync(OpenPersonEditingSessionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/ClosePersonEditingSession", ReplyAction="*")]
        void ClosePersonEditingSession(System.Guid personEditSessionID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/ClosePersonEditingSession", ReplyAction="*")]
        System.Threading.Tasks.Task ClosePersonEditingSessionAsync(System.Guid personEditSessionID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/SavePerson", ReplyAction="*")]
        SavePersonResponse SavePerson(SavePersonRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/SavePerson", ReplyAction="*")]
        System.Threading.Tasks.Task<SavePersonResponse> SavePersonAsync(SavePersonRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/SetPersonPhoto", ReplyAction="*")]
        SetPersonPhotoResponse SetPersonPhoto(SetPersonPhotoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/SetPersonPhoto", ReplyAction="*")]
        System.Threading.Tasks.Task<SetPersonPhotoResponse> SetPersonPhotoAsync(SetPersonPhotoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/SetPersonOrgUnit", ReplyAction="*")]
        SetPersonOrgUnitResponse SetPersonOrgUnit(SetPersonOrgUnitRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/SetPersonOrgUnit", ReplyAction="*")]
        System.Threading.Tasks.Task<SetPersonOrgUnitResponse> SetPersonOrgUnitAsync(SetPersonOrgUnitRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/DeletePerson", ReplyAction="*")]
        DeletePersonResponse DeletePerson(DeletePersonRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/DeletePerson", ReplyAction="*")]
        System.Threading.Tasks.Task<DeletePersonResponse> DeletePersonAsync(DeletePersonRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/CreateOrgUnit", ReplyAction="*")]
        CreateOrgUnitResponse CreateOrgUnit(CreateOrgUnitRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/CreateOrgUnit", ReplyAction="*")]
        System.Threading.Tasks.Task<CreateOrgUnitResponse> CreateOrgUnitAsync(CreateOrgUnitRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/OpenOrgUnitEditingSession", ReplyAction="*")]
        OpenOrgUnitEditingSessionResponse OpenOrgUnitEditingSession(OpenOrgUnitEditingSessionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/OpenOrgUnitEditingSession", ReplyAction="*")]
        System.Threading.Tasks.Task<OpenOrgUnitEditingSessionResponse> OpenOrgUnitEditingSessionAsync(OpenOrgUnitEditingSessionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/CloseOrgUnitEditingSession", ReplyAction="*")]
        void CloseOrgUnitEditingSession(System.Guid orgUnitEditSessionID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/CloseOrgUnitEditingSession", ReplyAction="*")]
        System.Threading.Tasks.Task CloseOrgUnitEditingSessionAsync(System.Guid orgUnitEditSessionID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/SaveOrgUnit", ReplyAction="*")]
        SaveOrgUnitResponse SaveOrgUnit(SaveOrgUnitRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/SaveOrgUnit", ReplyAction="*")]
        System.Threading.Tasks.Task<SaveOrgUnitResponse> SaveOrgUnitAsync(SaveOrgUnitRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/DeleteOrgUnit", ReplyAction="*")]
        DeleteOrgUnitResponse DeleteOrgUnit(DeleteOrgUnitRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/DeleteOrgUnit", ReplyAction="*")]
        System.Threading.Tasks.Task<DeleteOrgUnitResponse> DeleteOrgUnitAsync(DeleteOrgUnitRequest request);

        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/DeleteIdentifier", ReplyAction="*")]
        DeleteIdentifierResponse DeleteIdentifier(DeleteIdentifierRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/DeleteIdentifier", ReplyAction="*")]
        System.Threading.Tasks.Task<DeleteIdentifierResponse> DeleteIdentifierAsync(DeleteIdentifierRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/SetIdentifierPrivileges", ReplyAction="*")]
        SetIdentifierPrivilegesResponse SetIdentifierPrivileges(SetIdentifierPrivilegesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/SetIdentifierPrivileges", ReplyAction="*")]
        System.Threading.Tasks.Task<SetIdentifierPrivilegesResponse> SetIdentifierPrivilegesAsync(SetIdentifierPrivilegesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/AddPersonIdentifier", ReplyAction="*")]
        AddPersonIdentifierResponse AddPersonIdentifier(AddPersonIdentifierRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/AddPersonIdentifier", ReplyAction="*")]
        System.Threading.Tasks.Task<AddPersonIdentifierResponse> AddPersonIdentifierAsync(AddPersonIdentifierRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/ChangePersonIdentifier", ReplyAction="*")]
        ChangePersonIdentifierResponse ChangePersonIdentifier(ChangePersonIdentifierRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/ChangePersonIdentifier", ReplyAction="*")]
        System.Threading.Tasks.Task<ChangePersonIdentifierResponse> ChangePersonIdentifierAsync(ChangePersonIdentifierRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetTerritoriesHierarhy", ReplyAction="*")]
        GetTerritoriesHierarhyResponse GetTerritoriesHierarhy(GetTerritoriesHierarhyRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetTerritoriesHierarhy", ReplyAction="*")]
        System.Threading.Tasks.Task<GetTerritoriesHierarhyResponse> GetTerritoriesHierarhyAsync(GetTerritoriesHierarhyRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetTerritorySubItems", ReplyAction="*")]
        GetTerritorySubItemsResponse GetTerritorySubItems(GetTerritorySubItemsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetTerritorySubItems", ReplyAction="*")]
        System.Threading.Tasks.Task<GetTerritorySubItemsResponse> GetTerritorySubItemsAsync(GetTerritorySubItemsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetEvents", ReplyAction="*")]
        GetEventsResponse GetEvents(GetEventsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetEvents", ReplyAction="*")]
        System.Threading.Tasks.Task<GetEventsResponse> GetEventsAsync(GetEventsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetPersonExtraFieldTemplates", ReplyAction="*")]
        GetPersonExtraFieldTemplatesResponse GetPersonExtraFieldTemplates(GetPersonExtraFieldTemplatesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetPersonExtraFieldTemplates", ReplyAction="*")]
        System.Threading.Tasks.Task<GetPersonExtraFieldTemplatesResponse> GetPersonExtraFieldTemplatesAsync(GetPersonExtraFieldTemplatesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetVisitorExtraFieldTemplates", ReplyAction="*")]
        GetVisitorExtraFieldTemplatesResponse GetVisitorExtraFieldTemplates(GetVisitorExtraFieldTemplatesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetVisitorExtraFieldTemplates", ReplyAction="*")]
        System.Threading.Tasks.Task<GetVisitorExtraFieldTemplatesResponse> GetVisitorExtraFieldTemplatesAsync(GetVisitorExtraFieldTemplatesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetVehicleExtraFieldTemplates", ReplyAction="*")]
        GetVehicleExtraFieldTemplatesResponse GetVehicleExtraFieldTemplates(GetVehicleExtraFieldTemplatesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetVehicleExtraFieldTemplates", ReplyAction="*")]
        System.Threading.Tasks.Task<GetVehicleExtraFieldTemplatesResponse> GetVehicleExtraFieldTemplatesAsync(GetVehicleExtraFieldTemplatesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetPersonExtraFieldValue", ReplyAction="*")]
        GetPersonExtraFieldValueResponse GetPersonExtraFieldValue(GetPersonExtraFieldValueRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetPersonExtraFieldValue", ReplyAction="*")]
        System.Threading.Tasks.Task<GetPersonExtraFieldValueResponse> GetPersonExtraFieldValueAsync(GetPersonExtraFieldValueRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetPersonExtraFieldValueString", ReplyAction="*")]
        GetPersonExtraFieldValueStringResponse GetPersonExtraFieldValueString(GetPersonExtraFieldValueStringRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetPersonExtraFieldValueString", ReplyAction="*")]
        System.Threading.Tasks.Task<GetPersonExtraFieldValueStringResponse> GetPersonExtraFieldValueStringAsync(GetPersonExtraFieldValueStringRequest request);
        
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(BaseTerritory))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TerritoryWithComponent))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(BaseTerritory[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ExtraFieldValue[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Identifier[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PersonWithPhoto))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(GuidResult))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Territory))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Territory[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PersonExtraFieldTemplate))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PersonExtraFieldTemplate[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(XmlTypeCode))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ArrayOfBase64Binary))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ObjectResult))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EventsHistory))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EventsHistoryResult))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Event[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ArrayOfString))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ArrayOfGuid))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(OrgUnit[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WorktimeSchedule))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AccessSchedule))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Schedule))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(BaseIdentifier))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(BaseOrgUnit))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Event))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TimeInterval))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(TimeInterval[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ScheduleDay))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(BaseObject))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ScheduleFix))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(WorktimeInterval))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(StringResult))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Person))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(BaseResult))]
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/SetPersonExtraFieldValue", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SessionResult))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(BaseObject[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Session))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(OrgUnit))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Identifier))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(BasePerson))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(StockIdentifier))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(IdentifierTemp))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ExtraFieldValue))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EventObject[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EventObject))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ArrayOfAnyType))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(EventHistoryQueryParams))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ArrayOfUnsignedInt))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PersonScheduleFix[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(System.Guid))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Person[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(HardwareState))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(PersonScheduleFix))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(HardwareState[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Domain))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ArrayOfDateTime))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Holiday[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ScheduleFix[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Schedule[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(ScheduleDay[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Holiday))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SubAccessGroup))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Domain[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SubAccessGroup[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AccessGroup))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AccessGroup[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(VisitorRequest[]))]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(VisitorRequest))]
        SetPersonExtraFieldValueResponse SetPersonExtraFieldValue(SetPersonExtraFieldValueRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/SetPersonExtraFieldValue", ReplyAction="*")]
        System.Threading.Tasks.Task<SetPersonExtraFieldValueResponse> SetPersonExtraFieldValueAsync(SetPersonExtraFieldValueRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetPersonExtraFieldValues", ReplyAction="*")]
        GetPersonExtraFieldValuesResponse GetPersonExtraFieldValues(GetPersonExtraFieldValuesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetPersonExtraFieldValues", ReplyAction="*")]
        System.Threading.Tasks.Task<GetPersonExtraFieldValuesResponse> GetPersonExtraFieldValuesAsync(GetPersonExtraFieldValuesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/SetPersonExtraFieldValues", ReplyAction="*")]
        SetPersonExtraFieldValuesResponse SetPersonExtraFieldValues(SetPersonExtraFieldValuesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/SetPersonExtraFieldValues", ReplyAction="*")]
        System.Threading.Tasks.Task<SetPersonExtraFieldValuesResponse> SetPersonExtraFieldValuesAsync(SetPersonExtraFieldValuesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/ValidateExtraFieldValue", ReplyAction="*")]
        ValidateExtraFieldValueResponse ValidateExtraFieldValue(ValidateExtraFieldValueRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/ValidateExtraFieldValue", ReplyAction="*")]
        System.Threading.Tasks.Task<ValidateExtraFieldValueResponse> ValidateExtraFieldValueAsync(ValidateExtraFieldValueRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/FindVisitorRequest", ReplyAction="*")]
        FindVisitorRequestResponse FindVisitorRequest(FindVisitorRequestRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/FindVisitorRequest", ReplyAction="*")]
        System.Threading.Tasks.Task<FindVisitorRequestResponse> FindVisitorRequestAsync(FindVisitorRequestRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetAcceptedVisitorRequests", ReplyAction="*")]
        GetAcceptedVisitorRequestsResponse GetAcceptedVisitorRequests(GetAcceptedVisitorRequestsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetAcceptedVisitorRequests", ReplyAction="*")]
        System.Threading.Tasks.Task<GetAcceptedVisitorRequestsResponse> GetAcceptedVisitorRequestsAsync(GetAcceptedVisitorRequestsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetPersonVisitorRequests", ReplyAction="*")]
        GetPersonVisitorRequestsResponse GetPersonVisitorRequests(GetPersonVisitorRequestsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetPersonVisitorRequests", ReplyAction="*")]
        System.Threading.Tasks.Task<GetPersonVisitorRequestsResponse> GetPersonVisitorRequestsAsync(GetPersonVisitorRequestsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/ActivateVisitorRequest", ReplyAction="*")]
        ActivateVisitorRequestResponse ActivateVisitorRequest(ActivateVisitorRequestRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/ActivateVisitorRequest", ReplyAction="*")]
        System.Threading.Tasks.Task<ActivateVisitorRequestResponse> ActivateVisitorRequestAsync(ActivateVisitorRequestRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/CloseVisitorRequest", ReplyAction="*")]
        CloseVisitorRequestResponse CloseVisitorRequest(CloseVisitorRequestRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/CloseVisitorRequest", ReplyAction="*")]
        System.Threading.Tasks.Task<CloseVisitorRequestResponse> CloseVisitorRequestAsync(CloseVisitorRequestRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/CloseAllActiveVisitorRequests", ReplyAction="*")]
        CloseAllActiveVisitorRequestsResponse CloseAllActiveVisitorRequests(CloseAllActiveVisitorRequestsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/CloseAllActiveVisitorRequests", ReplyAction="*")]
        System.Threading.Tasks.Task<CloseAllActiveVisitorRequestsResponse> CloseAllActiveVisitorRequestsAsync(CloseAllActiveVisitorRequestsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetPersonsChangedAfter", ReplyAction="*")]
        GetPersonsChangedAfterResponse GetPersonsChangedAfter(GetPersonsChangedAfterRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetPersonsChangedAfter", ReplyAction="*")]
        System.Threading.Tasks.Task<GetPersonsChangedAfterResponse> GetPersonsChangedAfterAsync(GetPersonsChangedAfterRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/FindPeople", ReplyAction="*")]
        FindPeopleResponse FindPeople(FindPeopleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/FindPeople", ReplyAction="*")]
        System.Threading.Tasks.Task<FindPeopleResponse> FindPeopleAsync(FindPeopleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/FindVisitors", ReplyAction="*")]
        FindVisitorsResponse FindVisitors(FindVisitorsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/FindVisitors", ReplyAction="*")]
        System.Threading.Tasks.Task<FindVisitorsResponse> FindVisitorsAsync(FindVisitorsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/FindVehicle", ReplyAction="*")]
        FindVehicleResponse FindVehicle(FindVehicleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/FindVehicle", ReplyAction="*")]
        System.Threading.Tasks.Task<FindVehicleResponse> FindVehicleAsync(FindVehicleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetAccessSchedules", ReplyAction="*")]
        GetAccessSchedulesResponse GetAccessSchedules(GetAccessSchedulesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetAccessSchedules", ReplyAction="*")]
        System.Threading.Tasks.Task<GetAccessSchedulesResponse> GetAccessSchedulesAsync(GetAccessSchedulesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetWorktimeSchedules", ReplyAction="*")]
        GetWorktimeSchedulesResponse GetWorktimeSchedules(GetWorktimeSchedulesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetWorktimeSchedules", ReplyAction="*")]
        System.Threading.Tasks.Task<GetWorktimeSchedulesResponse> GetWorktimeSchedulesAsync(GetWorktimeSchedulesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetScheduleIntervals", ReplyAction="*")]
        GetScheduleIntervalsResponse GetScheduleIntervals(GetScheduleIntervalsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetScheduleIntervals", ReplyAction="*")]
        System.Threading.Tasks.Task<GetScheduleIntervalsResponse> GetScheduleIntervalsAsync(GetScheduleIntervalsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/CreateAccessSchedule", ReplyAction="*")]
        CreateAccessScheduleResponse CreateAccessSchedule(CreateAccessScheduleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/CreateAccessSchedule", ReplyAction="*")]
        System.Threading.Tasks.Task<CreateAccessScheduleResponse> CreateAccessScheduleAsync(CreateAccessScheduleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/CreateWorktimeSchedule", ReplyAction="*")]
        CreateWorktimeScheduleResponse CreateWorktimeSchedule(CreateWorktimeScheduleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/CreateWorktimeSchedule", ReplyAction="*")]
        System.Threading.Tasks.Task<CreateWorktimeScheduleResponse> CreateWorktimeScheduleAsync(CreateWorktimeScheduleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetSchedule", ReplyAction="*")]
        GetScheduleResponse GetSchedule(GetScheduleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetSchedule", ReplyAction="*")]
        System.Threading.Tasks.Task<GetScheduleResponse> GetScheduleAsync(GetScheduleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/SaveSchedule", ReplyAction="*")]
        SaveScheduleResponse SaveSchedule(SaveScheduleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/SaveSchedule", ReplyAction="*")]
        System.Threading.Tasks.Task<SaveScheduleResponse> SaveScheduleAsync(SaveScheduleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/DeleteSchedule", ReplyAction="*")]
        DeleteScheduleResponse DeleteSchedule(DeleteScheduleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/DeleteSchedule", ReplyAction="*")]
        System.Threading.Tasks.Task<DeleteScheduleResponse> DeleteScheduleAsync(DeleteScheduleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetScheduleDetails", ReplyAction="*")]
        GetScheduleDetailsResponse GetScheduleDetails(GetScheduleDetailsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetScheduleDetails", ReplyAction="*")]
        System.Threading.Tasks.Task<GetScheduleDetailsResponse> GetScheduleDetailsAsync(GetScheduleDetailsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/SetScheduleDays", ReplyAction="*")]
        SetScheduleDaysResponse SetScheduleDays(SetScheduleDaysRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/SetScheduleDays", ReplyAction="*")]
        System.Threading.Tasks.Task<SetScheduleDaysResponse> SetScheduleDaysAsync(SetScheduleDaysRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/SetScheduleFix", ReplyAction="*")]
        SetScheduleFixResponse SetScheduleFix(SetScheduleFixRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/SetScheduleFix", ReplyAction="*")]
        System.Threading.Tasks.Task<SetScheduleFixResponse> SetScheduleFixAsync(SetScheduleFixRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/DeleteScheduleDays", ReplyAction="*")]
        DeleteScheduleDaysResponse DeleteScheduleDays(DeleteScheduleDaysRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/DeleteScheduleDays", ReplyAction="*")]
        System.Threading.Tasks.Task<DeleteScheduleDaysResponse> DeleteScheduleDaysAsync(DeleteScheduleDaysRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetHolidays", ReplyAction="*")]
        GetHolidaysResponse GetHolidays(GetHolidaysRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetHolidays", ReplyAction="*")]
        System.Threading.Tasks.Task<GetHolidaysResponse> GetHolidaysAsync(GetHolidaysRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/SetHolidays", ReplyAction="*")]
        SetHolidaysResponse SetHolidays(SetHolidaysRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/SetHolidays", ReplyAction="*")]
        System.Threading.Tasks.Task<SetHolidaysResponse> SetHolidaysAsync(SetHolidaysRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/DeleteHolidays", ReplyAction="*")]
        DeleteHolidaysResponse DeleteHolidays(DeleteHolidaysRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/DeleteHolidays", ReplyAction="*")]
        System.Threading.Tasks.Task<DeleteHolidaysResponse> DeleteHolidaysAsync(DeleteHolidaysRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetAccessGroups", ReplyAction="*")]
        GetAccessGroupsResponse GetAccessGroups(GetAccessGroupsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetAccessGroups", ReplyAction="*")]
        System.Threading.Tasks.Task<GetAccessGroupsResponse> GetAccessGroupsAsync(GetAccessGroupsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/CreateAccessGroup", ReplyAction="*")]
        CreateAccessGroupResponse CreateAccessGroup(CreateAccessGroupRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/CreateAccessGroup", ReplyAction="*")]
        System.Threading.Tasks.Task<CreateAccessGroupResponse> CreateAccessGroupAsync(CreateAccessGroupRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/CreateTempAccessGroup", ReplyAction="*")]
        CreateTempAccessGroupResponse CreateTempAccessGroup(CreateTempAccessGroupRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/CreateTempAccessGroup", ReplyAction="*")]
        System.Threading.Tasks.Task<CreateTempAccessGroupResponse> CreateTempAccessGroupAsync(CreateTempAccessGroupRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/DeleteAccessGroup", ReplyAction="*")]
        DeleteAccessGroupResponse DeleteAccessGroup(DeleteAccessGroupRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/DeleteAccessGroup", ReplyAction="*")]
        System.Threading.Tasks.Task<DeleteAccessGroupResponse> DeleteAccessGroupAsync(DeleteAccessGroupRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetSubAccessGroups", ReplyAction="*")]
        GetSubAccessGroupsResponse GetSubAccessGroups(GetSubAccessGroupsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetSubAccessGroups", ReplyAction="*")]
        System.Threading.Tasks.Task<GetSubAccessGroupsResponse> GetSubAccessGroupsAsync(GetSubAccessGroupsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/AddSubAccessGroup", ReplyAction="*")]
        AddSubAccessGroupResponse AddSubAccessGroup(AddSubAccessGroupRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/AddSubAccessGroup", ReplyAction="*")]
        System.Threading.Tasks.Task<AddSubAccessGroupResponse> AddSubAccessGroupAsync(AddSubAccessGroupRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/DeleteSubAccessGroup", ReplyAction="*")]
        DeleteSubAccessGroupResponse DeleteSubAccessGroup(DeleteSubAccessGroupRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/DeleteSubAccessGroup", ReplyAction="*")]
        System.Threading.Tasks.Task<DeleteSubAccessGroupResponse> DeleteSubAccessGroupAsync(DeleteSubAccessGroupRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetInheritedAccessGroups", ReplyAction="*")]
        GetInheritedAccessGroupsResponse GetInheritedAccessGroups(GetInheritedAccessGroupsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetInheritedAccessGroups", ReplyAction="*")]
        System.Threading.Tasks.Task<GetInheritedAccessGroupsResponse> GetInheritedAccessGroupsAsync(GetInheritedAccessGroupsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/SetInheritedAccessGroups", ReplyAction="*")]
        SetInheritedAccessGroupsResponse SetInheritedAccessGroups(SetInheritedAccessGroupsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/SetInheritedAccessGroups", ReplyAction="*")]
        System.Threading.Tasks.Task<SetInheritedAccessGroupsResponse> SetInheritedAccessGroupsAsync(SetInheritedAccessGroupsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetRootTerritory", ReplyAction="*")]
        GetRootTerritoryResponse GetRootTerritory(GetRootTerritoryRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetRootTerritory", ReplyAction="*")]
        System.Threading.Tasks.Task<GetRootTerritoryResponse> GetRootTerritoryAsync(GetRootTerritoryRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetTerritory", ReplyAction="*")]
        GetTerritoryResponse GetTerritory(GetTerritoryRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetTerritory", ReplyAction="*")]
        System.Threading.Tasks.Task<GetTerritoryResponse> GetTerritoryAsync(GetTerritoryRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetRootOrgUnit", ReplyAction="*")]
        GetRootOrgUnitResponse GetRootOrgUnit(GetRootOrgUnitRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetRootOrgUnit", ReplyAction="*")]
        System.Threading.Tasks.Task<GetRootOrgUnitResponse> GetRootOrgUnitAsync(GetRootOrgUnitRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetDomains", ReplyAction="*")]
        GetDomainsResponse GetDomains(GetDomainsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetDomains", ReplyAction="*")]
        System.Threading.Tasks.Task<GetDomainsResponse> GetDomainsAsync(GetDomainsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/CreateVisitorRequest", ReplyAction="*")]
        CreateVisitorRequestResponse CreateVisitorRequest(CreateVisitorRequestRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/CreateVisitorRequest", ReplyAction="*")]
        System.Threading.Tasks.Task<CreateVisitorRequestResponse> CreateVisitorRequestAsync(CreateVisitorRequestRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/DeleteIssuedVisitorRequest", ReplyAction="*")]
        DeleteIssuedVisitorRequestResponse DeleteIssuedVisitorRequest(DeleteIssuedVisitorRequestRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/DeleteIssuedVisitorRequest", ReplyAction="*")]
        System.Threading.Tasks.Task<DeleteIssuedVisitorRequestResponse> DeleteIssuedVisitorRequestAsync(DeleteIssuedVisitorRequestRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetIssuedVisitorRequests", ReplyAction="*")]
        GetIssuedVisitorRequestsResponse GetIssuedVisitorRequests(GetIssuedVisitorRequestsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetIssuedVisitorRequests", ReplyAction="*")]
        System.Threading.Tasks.Task<GetIssuedVisitorRequestsResponse> GetIssuedVisitorRequestsAsync(GetIssuedVisitorRequestsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetVisitorRequests", ReplyAction="*")]
        GetVisitorRequestsResponse GetVisitorRequests(GetVisitorRequestsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetVisitorRequests", ReplyAction="*")]
        System.Threading.Tasks.Task<GetVisitorRequestsResponse> GetVisitorRequestsAsync(GetVisitorRequestsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetVisitorRequest", ReplyAction="*")]
        GetVisitorRequestResponse GetVisitorRequest(GetVisitorRequestRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetVisitorRequest", ReplyAction="*")]
        System.Threading.Tasks.Task<GetVisitorRequestResponse> GetVisitorRequestAsync(GetVisitorRequestRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/SaveVisitorRequest", ReplyAction="*")]
        SaveVisitorRequestResponse SaveVisitorRequest(SaveVisitorRequestRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/SaveVisitorRequest", ReplyAction="*")]
        System.Threading.Tasks.Task<SaveVisitorRequestResponse> SaveVisitorRequestAsync(SaveVisitorRequestRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/OpenEventHistorySession", ReplyAction="*")]
        OpenEventHistorySessionResponse OpenEventHistorySession(OpenEventHistorySessionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/OpenEventHistorySession", ReplyAction="*")]
        System.Threading.Tasks.Task<OpenEventHistorySessionResponse> OpenEventHistorySessionAsync(OpenEventHistorySessionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/CloseEventHistorySession", ReplyAction="*")]
        void CloseEventHistorySession(System.Guid sessionID, System.Guid eventHistorySessionID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/CloseEventHistorySession", ReplyAction="*")]
        System.Threading.Tasks.Task CloseEventHistorySessionAsync(System.Guid sessionID, System.Guid eventHistorySessionID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetEventHistoryResultCount", ReplyAction="*")]
        int GetEventHistoryResultCount(System.Guid sessionID, System.Guid eventHistorySessionID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetEventHistoryResultCount", ReplyAction="*")]
        System.Threading.Tasks.Task<int> GetEventHistoryResultCountAsync(System.Guid sessionID, System.Guid eventHistorySessionID);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetEventHistoryResult", ReplyAction="*")]
        GetEventHistoryResultResponse GetEventHistoryResult(GetEventHistoryResultRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetEventHistoryResult", ReplyAction="*")]
        System.Threading.Tasks.Task<GetEventHistoryResultResponse> GetEventHistoryResultAsync(GetEventHistoryResultRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/FindPersonByIdentifier", ReplyAction="*")]
        FindPersonByIdentifierResponse FindPersonByIdentifier(FindPersonByIdentifierRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/FindPersonByIdentifier", ReplyAction="*")]
        System.Threading.Tasks.Task<FindPersonByIdentifierResponse> FindPersonByIdentifierAsync(FindPersonByIdentifierRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/BlockPerson", ReplyAction="*")]
        BlockPersonResponse BlockPerson(BlockPersonRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/BlockPerson", ReplyAction="*")]
        System.Threading.Tasks.Task<BlockPersonResponse> BlockPersonAsync(BlockPersonRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/UnblockPerson", ReplyAction="*")]
        UnblockPersonResponse UnblockPerson(UnblockPersonRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/UnblockPerson", ReplyAction="*")]
        System.Threading.Tasks.Task<UnblockPersonResponse> UnblockPersonAsync(UnblockPersonRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/CheckRole", ReplyAction="*")]
        CheckRoleResponse CheckRole(CheckRoleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/CheckRole", ReplyAction="*")]
        System.Threading.Tasks.Task<CheckRoleResponse> CheckRoleAsync(CheckRoleRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetPersonScheduleFixes", ReplyAction="*")]
        GetPersonScheduleFixesResponse GetPersonScheduleFixes(GetPersonScheduleFixesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetPersonScheduleFixes", ReplyAction="*")]
        System.Threading.Tasks.Task<GetPersonScheduleFixesResponse> GetPersonScheduleFixesAsync(GetPersonScheduleFixesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/AddPersonScheduleFix", ReplyAction="*")]
        AddPersonScheduleFixResponse AddPersonScheduleFix(AddPersonScheduleFixRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/AddPersonScheduleFix", ReplyAction="*")]
        System.Threading.Tasks.Task<AddPersonScheduleFixResponse> AddPersonScheduleFixAsync(AddPersonScheduleFixRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/SavePersonScheduleFix", ReplyAction="*")]
        SavePersonScheduleFixResponse SavePersonScheduleFix(SavePersonScheduleFixRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/SavePersonScheduleFix", ReplyAction="*")]
        System.Threading.Tasks.Task<SavePersonScheduleFixResponse> SavePersonScheduleFixAsync(SavePersonScheduleFixRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/DeletePersonScheduleFix", ReplyAction="*")]
        DeletePersonScheduleFixResponse DeletePersonScheduleFix(DeletePersonScheduleFixRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/DeletePersonScheduleFix", ReplyAction="*")]
        System.Threading.Tasks.Task<DeletePersonScheduleFixResponse> DeletePersonScheduleFixAsync(DeletePersonScheduleFixRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/SendHardwareCommand", ReplyAction="*")]
        SendHardwareCommandResponse SendHardwareCommand(SendHardwareCommandRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/SendHardwareCommand", ReplyAction="*")]
        System.Threading.Tasks.Task<SendHardwareCommandResponse> SendHardwareCommandAsync(SendHardwareCommandRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetHardwareState", ReplyAction="*")]
        GetHardwareStateResponse GetHardwareState(GetHardwareStateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetHardwareState", ReplyAction="*")]
        System.Threading.Tasks.Task<GetHardwareStateResponse> GetHardwareStateAsync(GetHardwareStateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetHardwareEvents", ReplyAction="*")]
        GetHardwareEventsResponse GetHardwareEvents(GetHardwareEventsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetHardwareEvents", ReplyAction="*")]
        System.Threading.Tasks.Task<GetHardwareEventsResponse> GetHardwareEventsAsync(GetHardwareEventsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetHardwareEventsResolved", ReplyAction="*")]
        GetHardwareEventsResolvedResponse GetHardwareEventsResolved(GetHardwareEventsResolvedRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://parsec.ru/Parsec3IntergationService/GetHardwareEventsResolved", ReplyAction="*")]
        System.Threading.Tasks.Task<GetHardwareEventsResolvedResponse> GetHardwareEventsResolvedAsync(GetHardwareEventsResolvedRequest request);
    }
}
#pragma warning restore 1591
