namespace OrionWsdlService {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class OrionProClient : System.ServiceModel.ClientBase<IOrionPro>, IOrionPro {
        
        public OrionProClient() {
        }
        
        public OrionProClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public OrionProClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public OrionProClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public OrionProClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetReplServiceResponse IOrionPro.GetReplService(GetReplServiceRequest request) {
            return base.Channel.GetReplService(request);
        }
        
        public bool GetReplService() {
            GetReplServiceRequest inValue = new GetReplServiceRequest();
            GetReplServiceResponse retVal = ((IOrionPro)(this)).GetReplService(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetReplServiceResponse> IOrionPro.GetReplServiceAsync(GetReplServiceRequest request) {
            return base.Channel.GetReplServiceAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetReplServiceResponse> GetReplServiceAsync() {
            GetReplServiceRequest inValue = new GetReplServiceRequest();
            return ((IOrionPro)(this)).GetReplServiceAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetServiceInfoResponse IOrionPro.GetServiceInfo(GetServiceInfoRequest request) {
            return base.Channel.GetServiceInfo(request);
        }
        
        public TOperationResultServiceInfo GetServiceInfo() {
            GetServiceInfoRequest inValue = new GetServiceInfoRequest();
            GetServiceInfoResponse retVal = ((IOrionPro)(this)).GetServiceInfo(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetServiceInfoResponse> IOrionPro.GetServiceInfoAsync(GetServiceInfoRequest request) {
            return base.Channel.GetServiceInfoAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetServiceInfoResponse> GetServiceInfoAsync() {
            GetServiceInfoRequest inValue = new GetServiceInfoRequest();
            return ((IOrionPro)(this)).GetServiceInfoAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetEventTypesResponse IOrionPro.GetEventTypes(GetEventTypesRequest request) {
            return base.Channel.GetEventTypes(request);
        }
        
        public TOperationResultEventTypes GetEventTypes(string Token) {
            GetEventTypesRequest inValue = new GetEventTypesRequest();
            inValue.Token = Token;
            GetEventTypesResponse retVal = ((IOrionPro)(this)).GetEventTypes(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetEventTypesResponse> IOrionPro.GetEventTypesAsync(GetEventTypesRequest request) {
            return base.Channel.GetEventTypesAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetEventTypesResponse> GetEventTypesAsync(string Token) {
            GetEventTypesRequest inValue = new GetEventTypesRequest();
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetEventTypesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetEventsResponse IOrionPro.GetEvents(GetEventsRequest request) {
            return base.Channel.GetEvents(request);
        }
        
        public TOperationResultEvents GetEvents(System.DateTime BeginTime, System.DateTime EndTime, TEventType[] EventTypes, int Offset, int Count, TPersonData[] Persons, TEntryPoint[] EntryPoints, TSection[] Sections, TSectionsGroup[] SectionsGroups, string Token) {
            GetEventsRequest inValue = new GetEventsRequest();
            inValue.BeginTime = BeginTime;
            inValue.EndTime = EndTime;
            inValue.EventTypes = EventTypes;
            inValue.Offset = Offset;
            inValue.Count = Count;
            inValue.Persons = Persons;
            inValue.EntryPoints = EntryPoints;
            inValue.Sections = Sections;
            inValue.SectionsGroups = SectionsGroups;
            inValue.Token = Token;
            GetEventsResponse retVal = ((IOrionPro)(this)).GetEvents(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetEventsResponse> IOrionPro.GetEventsAsync(GetEventsRequest request) {
            return base.Channel.GetEventsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetEventsResponse> GetEventsAsync(System.DateTime BeginTime, System.DateTime EndTime, TEventType[] EventTypes, int Offset, int Count, TPersonData[] Persons, TEntryPoint[] EntryPoints, TSection[] Sections, TSectionsGroup[] SectionsGroups, string Token) {
            GetEventsRequest inValue = new GetEventsRequest();
            inValue.BeginTime = BeginTime;
            inValue.EndTime = EndTime;
            inValue.EventTypes = EventTypes;
            inValue.Offset = Offset;
            inValue.Count = Count;
            inValue.Persons = Persons;
            inValue.EntryPoints = EntryPoints;
            inValue.Sections = Sections;
            inValue.SectionsGroups = SectionsGroups;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetEventsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetEventsCountResponse IOrionPro.GetEventsCount(GetEventsCountRequest request) {
            return base.Channel.GetEventsCount(request);
        }
        
        public TOperationResultInt GetEventsCount(System.DateTime BeginTime, System.DateTime EndTime, TEventType[] EventTypes, TPersonData[] Persons, TEntryPoint[] EntryPoints, TSection[] Sections, TSectionsGroup[] SectionsGroups, string Token) {
            GetEventsCountRequest inValue = new GetEventsCountRequest();
            inValue.BeginTime = BeginTime;
            inValue.EndTime = EndTime;
            inValue.EventTypes = EventTypes;
            inValue.Persons = Persons;
            inValue.EntryPoints = EntryPoints;
            inValue.Sections = Sections;
            inValue.SectionsGroups = SectionsGroups;
            inValue.Token = Token;
            GetEventsCountResponse retVal = ((IOrionPro)(this)).GetEventsCount(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetEventsCountResponse> IOrionPro.GetEventsCountAsync(GetEventsCountRequest request) {
            return base.Channel.GetEventsCountAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetEventsCountResponse> GetEventsCountAsync(System.DateTime BeginTime, System.DateTime EndTime, TEventType[] EventTypes, TPersonData[] Persons, TEntryPoint[] EntryPoints, TSection[] Sections, TSectionsGroup[] SectionsGroups, string Token) {
            GetEventsCountRequest inValue = new GetEventsCountRequest();
            inValue.BeginTime = BeginTime;
            inValue.EndTime = EndTime;
            inValue.EventTypes = EventTypes;
            inValue.Persons = Persons;
            inValue.EntryPoints = EntryPoints;
            inValue.Sections = Sections;
            inValue.SectionsGroups = SectionsGroups;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetEventsCountAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAccessLevelsResponse IOrionPro.GetAccessLevels(GetAccessLevelsRequest request) {
            return base.Channel.GetAccessLevels(request);
        }
        
        public TOperationResultAccessLevels GetAccessLevels(int Offset, int Count, string Token) {
            GetAccessLevelsRequest inValue = new GetAccessLevelsRequest();
            inValue.Offset = Offset;
            inValue.Count = Count;
            inValue.Token = Token;
            GetAccessLevelsResponse retVal = ((IOrionPro)(this)).GetAccessLevels(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAccessLevelsResponse> IOrionPro.GetAccessLevelsAsync(GetAccessLevelsRequest request) {
            return base.Channel.GetAccessLevelsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetAccessLevelsResponse> GetAccessLevelsAsync(int Offset, int Count, string Token) {
            GetAccessLevelsRequest inValue = new GetAccessLevelsRequest();
            inValue.Offset = Offset;
            inValue.Count = Count;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetAccessLevelsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAccessLevelByIdResponse IOrionPro.GetAccessLevelById(GetAccessLevelByIdRequest request) {
            return base.Channel.GetAccessLevelById(request);
        }
        
        public TOperationResultAccessLevel GetAccessLevelById(int Id, string Token) {
            GetAccessLevelByIdRequest inValue = new GetAccessLevelByIdRequest();
            inValue.Id = Id;
            inValue.Token = Token;
            GetAccessLevelByIdResponse retVal = ((IOrionPro)(this)).GetAccessLevelById(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAccessLevelByIdResponse> IOrionPro.GetAccessLevelByIdAsync(GetAccessLevelByIdRequest request) {
            return base.Channel.GetAccessLevelByIdAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetAccessLevelByIdResponse> GetAccessLevelByIdAsync(int Id, string Token) {
            GetAccessLevelByIdRequest inValue = new GetAccessLevelByIdRequest();
            inValue.Id = Id;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetAccessLevelByIdAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAccessLevelsCountResponse IOrionPro.GetAccessLevelsCount(GetAccessLevelsCountRequest request) {
            return base.Channel.GetAccessLevelsCount(request);
        }
        
        public TOperationResultInt GetAccessLevelsCount(string Token) {
            GetAccessLevelsCountRequest inValue = new GetAccessLevelsCountRequest();
            inValue.Token = Token;
            GetAccessLevelsCountResponse retVal = ((IOrionPro)(this)).GetAccessLevelsCount(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAccessLevelsCountResponse> IOrionPro.GetAccessLevelsCountAsync(GetAccessLevelsCountRequest request) {
            return base.Channel.GetAccessLevelsCountAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetAccessLevelsCountResponse> GetAccessLevelsCountAsync(string Token) {
            GetAccessLevelsCountRequest inValue = new GetAccessLevelsCountRequest();
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetAccessLevelsCountAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAccessZonesResponse IOrionPro.GetAccessZones(GetAccessZonesRequest request) {
            return base.Channel.GetAccessZones(request);
        }
        
        public TOperationResultAccessZones GetAccessZones(string Token) {
            GetAccessZonesRequest inValue = new GetAccessZonesRequest();
            inValue.Token = Token;
            GetAccessZonesResponse retVal = ((IOrionPro)(this)).GetAccessZones(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAccessZonesResponse> IOrionPro.GetAccessZonesAsync(GetAccessZonesRequest request) {
            return base.Channel.GetAccessZonesAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetAccessZonesResponse> GetAccessZonesAsync(string Token) {
            GetAccessZonesRequest inValue = new GetAccessZonesRequest();
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetAccessZonesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetEntryPointsResponse IOrionPro.GetEntryPoints(GetEntryPointsRequest request) {
            return base.Channel.GetEntryPoints(request);
        }
        
        public TOperationResultEntryPoints GetEntryPoints(int Offset, int Count, string Token) {
            GetEntryPointsRequest inValue = new GetEntryPointsRequest();
            inValue.Offset = Offset;
            inValue.Count = Count;
            inValue.Token = Token;
            GetEntryPointsResponse retVal = ((IOrionPro)(this)).GetEntryPoints(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetEntryPointsResponse> IOrionPro.GetEntryPointsAsync(GetEntryPointsRequest request) {
            return base.Channel.GetEntryPointsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetEntryPointsResponse> GetEntryPointsAsync(int Offset, int Count, string Token) {
            GetEntryPointsRequest inValue = new GetEntryPointsRequest();
            inValue.Offset = Offset;
            inValue.Count = Count;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetEntryPointsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetEntryPointsCountResponse IOrionPro.GetEntryPointsCount(GetEntryPointsCountRequest request) {
            return base.Channel.GetEntryPointsCount(request);
        }
        
        public TOperationResultInt GetEntryPointsCount(string Token) {
            GetEntryPointsCountRequest inValue = new GetEntryPointsCountRequest();
            inValue.Token = Token;
            GetEntryPointsCountResponse retVal = ((IOrionPro)(this)).GetEntryPointsCount(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetEntryPointsCountResponse> IOrionPro.GetEntryPointsCountAsync(GetEntryPointsCountRequest request) {
            return base.Channel.GetEntryPointsCountAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetEntryPointsCountResponse> GetEntryPointsCountAsync(string Token) {
            GetEntryPointsCountRequest inValue = new GetEntryPointsCountRequest();
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetEntryPointsCountAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetPersonsResponse IOrionPro.GetPersons(GetPersonsRequest request) {
            return base.Channel.GetPersons(request);
        }
        
        public TOperationResultPersons GetPersons(bool WithoutPhoto, int Offset, int Count, string[] Filter, bool IsEmployees, bool IsVisitors, string Token) {
            GetPersonsRequest inValue = new GetPersonsRequest();
            inValue.WithoutPhoto = WithoutPhoto;
            inValue.Offset = Offset;
            inValue.Count = Count;
            inValue.Filter = Filter;
            inValue.IsEmployees = IsEmployees;
            inValue.IsVisitors = IsVisitors;
            inValue.Token = Token;
            GetPersonsResponse retVal = ((IOrionPro)(this)).GetPersons(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetPersonsResponse> IOrionPro.GetPersonsAsync(GetPersonsRequest request) {
            return System.Threading.Tasks.Task.Run(() => base.Channel.GetPersons(request)); // Mono's WCF runs a Task operation as a synchronous one returning a Task
        }
        
        public System.Threading.Tasks.Task<GetPersonsResponse> GetPersonsAsync(bool WithoutPhoto, int Offset, int Count, string[] Filter, bool IsEmployees, bool IsVisitors, string Token) {
            GetPersonsRequest inValue = new GetPersonsRequest();
            inValue.WithoutPhoto = WithoutPhoto;
            inValue.Offset = Offset;
            inValue.Count = Count;
            inValue.Filter = Filter;
            inValue.IsEmployees = IsEmployees;
            inValue.IsVisitors = IsVisitors;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetPersonsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetPersonsCountResponse IOrionPro.GetPersonsCount(GetPersonsCountRequest request) {
            return base.Channel.GetPersonsCount(request);
        }
        
        public TOperationResultInt GetPersonsCount(string Token) {
            GetPersonsCountRequest inValue = new GetPersonsCountRequest();
            inValue.Token = Token;
            GetPersonsCountResponse retVal = ((IOrionPro)(this)).GetPersonsCount(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetPersonsCountResponse> IOrionPro.GetPersonsCountAsync(GetPersonsCountRequest request) {
            return System.Threading.Tasks.Task.Run(() => base.Channel.GetPersonsCount(request)); // Mono's WCF runs a Task operation as a synchronous one returning a Task
        }
        
        public System.Threading.Tasks.Task<GetPersonsCountResponse> GetPersonsCountAsync(string Token) {
            GetPersonsCountRequest inValue = new GetPersonsCountRequest();
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetPersonsCountAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetPersonByIdResponse IOrionPro.GetPersonById(GetPersonByIdRequest request) {
            return base.Channel.GetPersonById(request);
        }
        
        public TOperationResultPersonData GetPersonById(int Id, bool WithoutPhoto, string Token) {
            GetPersonByIdRequest inValue = new GetPersonByIdRequest();
            inValue.Id = Id;
            inValue.WithoutPhoto = WithoutPhoto;
            inValue.Token = Token;
            GetPersonByIdResponse retVal = ((IOrionPro)(this)).GetPersonById(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetPersonByIdResponse> IOrionPro.GetPersonByIdAsync(GetPersonByIdRequest request) {
            return System.Threading.Tasks.Task.Run(() => base.Channel.GetPersonById(request)); // Mono's WCF runs a Task operation as a synchronous one returning a Task
        }
        
        public System.Threading.Tasks.Task<GetPersonByIdResponse> GetPersonByIdAsync(int Id, bool WithoutPhoto, string Token) {
            GetPersonByIdRequest inValue = new GetPersonByIdRequest();
            inValue.Id = Id;
            inValue.WithoutPhoto = WithoutPhoto;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetPersonByIdAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetPersonByExternalIdResponse IOrionPro.GetPersonByExternalId(GetPersonByExternalIdRequest request) {
            return base.Channel.GetPersonByExternalId(request);
        }
        
        public TOperationResultPersonData GetPersonByExternalId(string ExternalId, bool WithoutPhoto, string Token) {
            GetPersonByExternalIdRequest inValue = new GetPersonByExternalIdRequest();
            inValue.ExternalId = ExternalId;
            inValue.WithoutPhoto = WithoutPhoto;
            inValue.Token = Token;
            GetPersonByExternalIdResponse retVal = ((IOrionPro)(this)).GetPersonByExternalId(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetPersonByExternalIdResponse> IOrionPro.GetPersonByExternalIdAsync(GetPersonByExternalIdRequest request) {
            return base.Channel.GetPersonByExternalIdAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetPersonByExternalIdResponse> GetPersonByExternalIdAsync(string ExternalId, bool WithoutPhoto, string Token) {
            GetPersonByExternalIdRequest inValue = new GetPersonByExternalIdRequest();
            inValue.ExternalId = ExternalId;
            inValue.WithoutPhoto = WithoutPhoto;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetPersonByExternalIdAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetPersonByTabNumberResponse IOrionPro.GetPersonByTabNumber(GetPersonByTabNumberRequest request) {
            return base.Channel.GetPersonByTabNumber(request);
        }
        
        public TOperationResultPersonData GetPersonByTabNumber(string TabNum, bool WithoutPhoto, string Token) {
            GetPersonByTabNumberRequest inValue = new GetPersonByTabNumberRequest();
            inValue.TabNum = TabNum;
            inValue.WithoutPhoto = WithoutPhoto;
            inValue.Token = Token;
            GetPersonByTabNumberResponse retVal = ((IOrionPro)(this)).GetPersonByTabNumber(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetPersonByTabNumberResponse> IOrionPro.GetPersonByTabNumberAsync(GetPersonByTabNumberRequest request) {
            return base.Channel.GetPersonByTabNumberAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetPersonByTabNumberResponse> GetPersonByTabNumberAsync(string TabNum, bool WithoutPhoto, string Token) {
            GetPersonByTabNumberRequest inValue = new GetPersonByTabNumberRequest();
            inValue.TabNum = TabNum;
            inValue.WithoutPhoto = WithoutPhoto;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetPersonByTabNumberAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        AddPersonResponse IOrionPro.AddPerson(AddPersonRequest request) {
            return base.Channel.AddPerson(request);
        }
        
        public TOperationResultPersonData AddPerson(TPersonData PersonData, string Token) {
            AddPersonRequest inValue = new AddPersonRequest();
            inValue.PersonData = PersonData;
            inValue.Token = Token;
            AddPersonResponse retVal = ((IOrionPro)(this)).AddPerson(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AddPersonResponse> IOrionPro.AddPersonAsync(AddPersonRequest request) {
            return base.Channel.AddPersonAsync(request);
        }
        
        public System.Threading.Tasks.Task<AddPersonResponse> AddPersonAsync(TPersonData PersonData, string Token) {
            AddPersonRequest inValue = new AddPersonRequest();
            inValue.PersonData = PersonData;
            inValue.Token = Token;
            return ((IOrionPro)(this)).AddPersonAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UpdatePersonResponse IOrionPro.UpdatePerson(UpdatePersonRequest request) {
            return base.Channel.UpdatePerson(request);
        }
        
        public TOperationResultPersonData UpdatePerson(TPersonData PersonData, string Token) {
            UpdatePersonRequest inValue = new UpdatePersonRequest();
            inValue.PersonData = PersonData;
            inValue.Token = Token;
            UpdatePersonResponse retVal = ((IOrionPro)(this)).UpdatePerson(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<UpdatePersonResponse> IOrionPro.UpdatePersonAsync(UpdatePersonRequest request) {
            return base.Channel.UpdatePersonAsync(request);
        }
        
        public System.Threading.Tasks.Task<UpdatePersonResponse> UpdatePersonAsync(TPersonData PersonData, string Token) {
            UpdatePersonRequest inValue = new UpdatePersonRequest();
            inValue.PersonData = PersonData;
            inValue.Token = Token;
            return ((IOrionPro)(this)).UpdatePersonAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetPersonPassListResponse IOrionPro.GetPersonPassList(GetPersonPassListRequest request) {
            return base.Channel.GetPersonPassList(request);
        }
        
        public TOperationResultStrings GetPersonPassList(TPersonData PersonData, string Token) {
            GetPersonPassListRequest inValue = new GetPersonPassListRequest();
            inValue.PersonData = PersonData;
            inValue.Token = Token;
            GetPersonPassListResponse retVal = ((IOrionPro)(this)).GetPersonPassList(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetPersonPassListResponse> IOrionPro.GetPersonPassListAsync(GetPersonPassListRequest request) {
            return base.Channel.GetPersonPassListAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetPersonPassListResponse> GetPersonPassListAsync(TPersonData PersonData, string Token) {
            GetPersonPassListRequest inValue = new GetPersonPassListRequest();
            inValue.PersonData = PersonData;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetPersonPassListAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetPersonByPassResponse IOrionPro.GetPersonByPass(GetPersonByPassRequest request) {
            return base.Channel.GetPersonByPass(request);
        }
        
        public TOperationResultPersonData GetPersonByPass(string CardNo, bool WithoutPhoto, string Token) {
            GetPersonByPassRequest inValue = new GetPersonByPassRequest();
            inValue.CardNo = CardNo;
            inValue.WithoutPhoto = WithoutPhoto;
            inValue.Token = Token;
            GetPersonByPassResponse retVal = ((IOrionPro)(this)).GetPersonByPass(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetPersonByPassResponse> IOrionPro.GetPersonByPassAsync(GetPersonByPassRequest request) {
            return base.Channel.GetPersonByPassAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetPersonByPassResponse> GetPersonByPassAsync(string CardNo, bool WithoutPhoto, string Token) {
            GetPersonByPassRequest inValue = new GetPersonByPassRequest();
            inValue.CardNo = CardNo;
            inValue.WithoutPhoto = WithoutPhoto;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetPersonByPassAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetPersonPassListByPassResponse IOrionPro.GetPersonPassListByPass(GetPersonPassListByPassRequest request) {
            return base.Channel.GetPersonPassListByPass(request);
        }
        
        public TOperationResultStrings GetPersonPassListByPass(string CardNo, string Token) {
            GetPersonPassListByPassRequest inValue = new GetPersonPassListByPassRequest();
            inValue.CardNo = CardNo;
            inValue.Token = Token;
            GetPersonPassListByPassResponse retVal = ((IOrionPro)(this)).GetPersonPassListByPass(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetPersonPassListByPassResponse> IOrionPro.GetPersonPassListByPassAsync(GetPersonPassListByPassRequest request) {
            return base.Channel.GetPersonPassListByPassAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetPersonPassListByPassResponse> GetPersonPassListByPassAsync(string CardNo, string Token) {
            GetPersonPassListByPassRequest inValue = new GetPersonPassListByPassRequest();
            inValue.CardNo = CardNo;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetPersonPassListByPassAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        PutPassWithAccLevelsResponse IOrionPro.PutPassWithAccLevels(PutPassWithAccLevelsRequest request) {
            return base.Channel.PutPassWithAccLevels(request);
        }
        
        public TOperationResultPersonData PutPassWithAccLevels(string CardNo, TPersonData PersonData, TAccessLevel[] AccessLevels, System.DateTime DateBegin, System.DateTime DateEnd, string Token, int CodeType) {
            PutPassWithAccLevelsRequest inValue = new PutPassWithAccLevelsRequest();
            inValue.CardNo = CardNo;
            inValue.PersonData = PersonData;
            inValue.AccessLevels = AccessLevels;
            inValue.DateBegin = DateBegin;
            inValue.DateEnd = DateEnd;
            inValue.Token = Token;
            inValue.CodeType = CodeType;
            PutPassWithAccLevelsResponse retVal = ((IOrionPro)(this)).PutPassWithAccLevels(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<PutPassWithAccLevelsResponse> IOrionPro.PutPassWithAccLevelsAsync(PutPassWithAccLevelsRequest request) {
            return base.Channel.PutPassWithAccLevelsAsync(request);
        }
        
        public System.Threading.Tasks.Task<PutPassWithAccLevelsResponse> PutPassWithAccLevelsAsync(string CardNo, TPersonData PersonData, TAccessLevel[] AccessLevels, System.DateTime DateBegin, System.DateTime DateEnd, string Token, int CodeType) {
            PutPassWithAccLevelsRequest inValue = new PutPassWithAccLevelsRequest();
            inValue.CardNo = CardNo;
            inValue.PersonData = PersonData;
            inValue.AccessLevels = AccessLevels;
            inValue.DateBegin = DateBegin;
            inValue.DateEnd = DateEnd;
            inValue.Token = Token;
            inValue.CodeType = CodeType;
            return ((IOrionPro)(this)).PutPassWithAccLevelsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        PutPassWithEntryPointsResponse IOrionPro.PutPassWithEntryPoints(PutPassWithEntryPointsRequest request) {
            return base.Channel.PutPassWithEntryPoints(request);
        }
        
        public TOperationResultPersonData PutPassWithEntryPoints(string CardNo, TPersonData PersonData, TEntryPoint[] EntryPoints, TAccessZone[] AccessZones, System.DateTime DateBegin, System.DateTime DateEnd, System.DateTime TimeBegin, System.DateTime TimeEnd, int AccessSaturday, int AccessSunday, int AccessHoliday, string Token) {
            PutPassWithEntryPointsRequest inValue = new PutPassWithEntryPointsRequest();
            inValue.CardNo = CardNo;
            inValue.PersonData = PersonData;
            inValue.EntryPoints = EntryPoints;
            inValue.AccessZones = AccessZones;
            inValue.DateBegin = DateBegin;
            inValue.DateEnd = DateEnd;
            inValue.TimeBegin = TimeBegin;
            inValue.TimeEnd = TimeEnd;
            inValue.AccessSaturday = AccessSaturday;
            inValue.AccessSunday = AccessSunday;
            inValue.AccessHoliday = AccessHoliday;
            inValue.Token = Token;
            PutPassWithEntryPointsResponse retVal = ((IOrionPro)(this)).PutPassWithEntryPoints(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<PutPassWithEntryPointsResponse> IOrionPro.PutPassWithEntryPointsAsync(PutPassWithEntryPointsRequest request) {
            return base.Channel.PutPassWithEntryPointsAsync(request);
        }
        
        public System.Threading.Tasks.Task<PutPassWithEntryPointsResponse> PutPassWithEntryPointsAsync(string CardNo, TPersonData PersonData, TEntryPoint[] EntryPoints, TAccessZone[] AccessZones, System.DateTime DateBegin, System.DateTime DateEnd, System.DateTime TimeBegin, System.DateTime TimeEnd, int AccessSaturday, int AccessSunday, int AccessHoliday, string Token) {
            PutPassWithEntryPointsRequest inValue = new PutPassWithEntryPointsRequest();
            inValue.CardNo = CardNo;
            inValue.PersonData = PersonData;
            inValue.EntryPoints = EntryPoints;
            inValue.AccessZones = AccessZones;
            inValue.DateBegin = DateBegin;
            inValue.DateEnd = DateEnd;
            inValue.TimeBegin = TimeBegin;
            inValue.TimeEnd = TimeEnd;
            inValue.AccessSaturday = AccessSaturday;
            inValue.AccessSunday = AccessSunday;
            inValue.AccessHoliday = AccessHoliday;
            inValue.Token = Token;
            return ((IOrionPro)(this)).PutPassWithEntryPointsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        BlockPassResponse IOrionPro.BlockPass(BlockPassRequest request) {
            return base.Channel.BlockPass(request);
        }
        
        public TOperationResultString BlockPass(string CardNo, bool Blocked, string Token) {
            BlockPassRequest inValue = new BlockPassRequest();
            inValue.CardNo = CardNo;
            inValue.Blocked = Blocked;
            inValue.Token = Token;
            BlockPassResponse retVal = ((IOrionPro)(this)).BlockPass(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<BlockPassResponse> IOrionPro.BlockPassAsync(BlockPassRequest request) {
            return base.Channel.BlockPassAsync(request);
        }
        
        public System.Threading.Tasks.Task<BlockPassResponse> BlockPassAsync(string CardNo, bool Blocked, string Token) {
            BlockPassRequest inValue = new BlockPassRequest();
            inValue.CardNo = CardNo;
            inValue.Blocked = Blocked;
            inValue.Token = Token;
            return ((IOrionPro)(this)).BlockPassAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        BlockPersonResponse IOrionPro.BlockPerson(BlockPersonRequest request) {
            return base.Channel.BlockPerson(request);
        }
        
        public TOperationResultStrings BlockPerson(TPersonData PersonData, bool Blocked, string Token) {
            BlockPersonRequest inValue = new BlockPersonRequest();
            inValue.PersonData = PersonData;
            inValue.Blocked = Blocked;
            inValue.Token = Token;
            BlockPersonResponse retVal = ((IOrionPro)(this)).BlockPerson(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<BlockPersonResponse> IOrionPro.BlockPersonAsync(BlockPersonRequest request) {
            return base.Channel.BlockPersonAsync(request);
        }
        
        public System.Threading.Tasks.Task<BlockPersonResponse> BlockPersonAsync(TPersonData PersonData, bool Blocked, string Token) {
            BlockPersonRequest inValue = new BlockPersonRequest();
            inValue.PersonData = PersonData;
            inValue.Blocked = Blocked;
            inValue.Token = Token;
            return ((IOrionPro)(this)).BlockPersonAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DeletePassResponse IOrionPro.DeletePass(DeletePassRequest request) {
            return base.Channel.DeletePass(request);
        }
        
        public TOperationResultString DeletePass(string CardNo, string Token) {
            DeletePassRequest inValue = new DeletePassRequest();
            inValue.CardNo = CardNo;
            inValue.Token = Token;
            DeletePassResponse retVal = ((IOrionPro)(this)).DeletePass(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DeletePassResponse> IOrionPro.DeletePassAsync(DeletePassRequest request) {
            return base.Channel.DeletePassAsync(request);
        }
        
        public System.Threading.Tasks.Task<DeletePassResponse> DeletePassAsync(string CardNo, string Token) {
            DeletePassRequest inValue = new DeletePassRequest();
            inValue.CardNo = CardNo;
            inValue.Token = Token;
            return ((IOrionPro)(this)).DeletePassAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DeletePersonResponse IOrionPro.DeletePerson(DeletePersonRequest request) {
            return base.Channel.DeletePerson(request);
        }
        
        public TOperationResultStrings DeletePerson(TPersonData PersonData, string Token) {
            DeletePersonRequest inValue = new DeletePersonRequest();
            inValue.PersonData = PersonData;
            inValue.Token = Token;
            DeletePersonResponse retVal = ((IOrionPro)(this)).DeletePerson(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DeletePersonResponse> IOrionPro.DeletePersonAsync(DeletePersonRequest request) {
            return base.Channel.DeletePersonAsync(request);
        }
        
        public System.Threading.Tasks.Task<DeletePersonResponse> DeletePersonAsync(TPersonData PersonData, string Token) {
            DeletePersonRequest inValue = new DeletePersonRequest();
            inValue.PersonData = PersonData;
            inValue.Token = Token;
            return ((IOrionPro)(this)).DeletePersonAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        StopPersonResponse IOrionPro.StopPerson(StopPersonRequest request) {
            return base.Channel.StopPerson(request);
        }
        
        public TOperationResultStrings StopPerson(TPersonData PersonData, bool Stop, string Token) {
            StopPersonRequest inValue = new StopPersonRequest();
            inValue.PersonData = PersonData;
            inValue.Stop = Stop;
            inValue.Token = Token;
            StopPersonResponse retVal = ((IOrionPro)(this)).StopPerson(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<StopPersonResponse> IOrionPro.StopPersonAsync(StopPersonRequest request) {
            return base.Channel.StopPersonAsync(request);
        }
        
        public System.Threading.Tasks.Task<StopPersonResponse> StopPersonAsync(TPersonData PersonData, bool Stop, string Token) {
            StopPersonRequest inValue = new StopPersonRequest();
            inValue.PersonData = PersonData;
            inValue.Stop = Stop;
            inValue.Token = Token;
            return ((IOrionPro)(this)).StopPersonAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetCompaniesResponse IOrionPro.GetCompanies(GetCompaniesRequest request) {
            return base.Channel.GetCompanies(request);
        }
        
        public TOperationResultCompanies GetCompanies(bool IsEmployees, bool IsVisitors, string Token) {
            GetCompaniesRequest inValue = new GetCompaniesRequest();
            inValue.IsEmployees = IsEmployees;
            inValue.IsVisitors = IsVisitors;
            inValue.Token = Token;
            GetCompaniesResponse retVal = ((IOrionPro)(this)).GetCompanies(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetCompaniesResponse> IOrionPro.GetCompaniesAsync(GetCompaniesRequest request) {
            return System.Threading.Tasks.Task.Run(() => base.Channel.GetCompanies(request)); // Mono's WCF runs a Task operation as a synchronous one returning a Task
        }
        
        public System.Threading.Tasks.Task<GetCompaniesResponse> GetCompaniesAsync(bool IsEmployees, bool IsVisitors, string Token) {
            GetCompaniesRequest inValue = new GetCompaniesRequest();
            inValue.IsEmployees = IsEmployees;
            inValue.IsVisitors = IsVisitors;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetCompaniesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetCompanyByIdResponse IOrionPro.GetCompanyById(GetCompanyByIdRequest request) {
            return base.Channel.GetCompanyById(request);
        }
        
        public TOperationResultCompany GetCompanyById(int Id, bool IsEmployees, bool IsVisitors, string Token) {
            GetCompanyByIdRequest inValue = new GetCompanyByIdRequest();
            inValue.Id = Id;
            inValue.IsEmployees = IsEmployees;
            inValue.IsVisitors = IsVisitors;
            inValue.Token = Token;
            GetCompanyByIdResponse retVal = ((IOrionPro)(this)).GetCompanyById(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetCompanyByIdResponse> IOrionPro.GetCompanyByIdAsync(GetCompanyByIdRequest request) {
            return System.Threading.Tasks.Task.Run(() => base.Channel.GetCompanyById(request)); // Mono's WCF runs a Task operation as a synchronous one returning a Task
        }
        
        public System.Threading.Tasks.Task<GetCompanyByIdResponse> GetCompanyByIdAsync(int Id, bool IsEmployees, bool IsVisitors, string Token) {
            GetCompanyByIdRequest inValue = new GetCompanyByIdRequest();
            inValue.Id = Id;
            inValue.IsEmployees = IsEmployees;
            inValue.IsVisitors = IsVisitors;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetCompanyByIdAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SearchCompanyResponse IOrionPro.SearchCompany(SearchCompanyRequest request) {
            return base.Channel.SearchCompany(request);
        }
        
        public TOperationResultCompanies SearchCompany(string Name, string Token) {
            SearchCompanyRequest inValue = new SearchCompanyRequest();
            inValue.Name = Name;
            inValue.Token = Token;
            SearchCompanyResponse retVal = ((IOrionPro)(this)).SearchCompany(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SearchCompanyResponse> IOrionPro.SearchCompanyAsync(SearchCompanyRequest request) {
            return base.Channel.SearchCompanyAsync(request);
        }
        
        public System.Threading.Tasks.Task<SearchCompanyResponse> SearchCompanyAsync(string Name, string Token) {
            SearchCompanyRequest inValue = new SearchCompanyRequest();
            inValue.Name = Name;
            inValue.Token = Token;
            return ((IOrionPro)(this)).SearchCompanyAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CreateCompanyResponse IOrionPro.CreateCompany(CreateCompanyRequest request) {
            return base.Channel.CreateCompany(request);
        }
        
        public TOperationResultCompany CreateCompany(TCompany Company, string Token) {
            CreateCompanyRequest inValue = new CreateCompanyRequest();
            inValue.Company = Company;
            inValue.Token = Token;
            CreateCompanyResponse retVal = ((IOrionPro)(this)).CreateCompany(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CreateCompanyResponse> IOrionPro.CreateCompanyAsync(CreateCompanyRequest request) {
            return base.Channel.CreateCompanyAsync(request);
        }
        
        public System.Threading.Tasks.Task<CreateCompanyResponse> CreateCompanyAsync(TCompany Company, string Token) {
            CreateCompanyRequest inValue = new CreateCompanyRequest();
            inValue.Company = Company;
            inValue.Token = Token;
            return ((IOrionPro)(this)).CreateCompanyAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UpdateCompanyResponse IOrionPro.UpdateCompany(UpdateCompanyRequest request) {
            return base.Channel.UpdateCompany(request);
        }
        
        public TOperationResultCompany UpdateCompany(TCompany Company, string Token) {
            UpdateCompanyRequest inValue = new UpdateCompanyRequest();
            inValue.Company = Company;
            inValue.Token = Token;
            UpdateCompanyResponse retVal = ((IOrionPro)(this)).UpdateCompany(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<UpdateCompanyResponse> IOrionPro.UpdateCompanyAsync(UpdateCompanyRequest request) {
            return base.Channel.UpdateCompanyAsync(request);
        }
        
        public System.Threading.Tasks.Task<UpdateCompanyResponse> UpdateCompanyAsync(TCompany Company, string Token) {
            UpdateCompanyRequest inValue = new UpdateCompanyRequest();
            inValue.Company = Company;
            inValue.Token = Token;
            return ((IOrionPro)(this)).UpdateCompanyAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DeleteCompanyResponse IOrionPro.DeleteCompany(DeleteCompanyRequest request) {
            return base.Channel.DeleteCompany(request);
        }
        
        public TOperationResultCompany DeleteCompany(TCompany Company, string Token) {
            DeleteCompanyRequest inValue = new DeleteCompanyRequest();
            inValue.Company = Company;
            inValue.Token = Token;
            DeleteCompanyResponse retVal = ((IOrionPro)(this)).DeleteCompany(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DeleteCompanyResponse> IOrionPro.DeleteCompanyAsync(DeleteCompanyRequest request) {
            return base.Channel.DeleteCompanyAsync(request);
        }
        
        public System.Threading.Tasks.Task<DeleteCompanyResponse> DeleteCompanyAsync(TCompany Company, string Token) {
            DeleteCompanyRequest inValue = new DeleteCompanyRequest();
            inValue.Company = Company;
            inValue.Token = Token;
            return ((IOrionPro)(this)).DeleteCompanyAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetDepartmentsResponse IOrionPro.GetDepartments(GetDepartmentsRequest request) {
            return base.Channel.GetDepartments(request);
        }
        
        public TOperationResultDepartments GetDepartments(string Token) {
            GetDepartmentsRequest inValue = new GetDepartmentsRequest();
            inValue.Token = Token;
            GetDepartmentsResponse retVal = ((IOrionPro)(this)).GetDepartments(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetDepartmentsResponse> IOrionPro.GetDepartmentsAsync(GetDepartmentsRequest request) {
            return base.Channel.GetDepartmentsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetDepartmentsResponse> GetDepartmentsAsync(string Token) {
            GetDepartmentsRequest inValue = new GetDepartmentsRequest();
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetDepartmentsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetDepartmentByIdResponse IOrionPro.GetDepartmentById(GetDepartmentByIdRequest request) {
            return base.Channel.GetDepartmentById(request);
        }
        
        public TOperationResultDepartment GetDepartmentById(int Id, string Token) {
            GetDepartmentByIdRequest inValue = new GetDepartmentByIdRequest();
            inValue.Id = Id;
            inValue.Token = Token;
            GetDepartmentByIdResponse retVal = ((IOrionPro)(this)).GetDepartmentById(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetDepartmentByIdResponse> IOrionPro.GetDepartmentByIdAsync(GetDepartmentByIdRequest request) {
            return base.Channel.GetDepartmentByIdAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetDepartmentByIdResponse> GetDepartmentByIdAsync(int Id, string Token) {
            GetDepartmentByIdRequest inValue = new GetDepartmentByIdRequest();
            inValue.Id = Id;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetDepartmentByIdAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SearchDepartmentResponse IOrionPro.SearchDepartment(SearchDepartmentRequest request) {
            return base.Channel.SearchDepartment(request);
        }
        
        public TOperationResultDepartments SearchDepartment(string Name, string Token) {
            SearchDepartmentRequest inValue = new SearchDepartmentRequest();
            inValue.Name = Name;
            inValue.Token = Token;
            SearchDepartmentResponse retVal = ((IOrionPro)(this)).SearchDepartment(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SearchDepartmentResponse> IOrionPro.SearchDepartmentAsync(SearchDepartmentRequest request) {
            return base.Channel.SearchDepartmentAsync(request);
        }
        
        public System.Threading.Tasks.Task<SearchDepartmentResponse> SearchDepartmentAsync(string Name, string Token) {
            SearchDepartmentRequest inValue = new SearchDepartmentRequest();
            inValue.Name = Name;
            inValue.Token = Token;
            return ((IOrionPro)(this)).SearchDepartmentAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CreateDepartmentResponse IOrionPro.CreateDepartment(CreateDepartmentRequest request) {
            return base.Channel.CreateDepartment(request);
        }
        
        public TOperationResultDepartment CreateDepartment(TDepartment Department, string Token) {
            CreateDepartmentRequest inValue = new CreateDepartmentRequest();
            inValue.Department = Department;
            inValue.Token = Token;
            CreateDepartmentResponse retVal = ((IOrionPro)(this)).CreateDepartment(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CreateDepartmentResponse> IOrionPro.CreateDepartmentAsync(CreateDepartmentRequest request) {
            return base.Channel.CreateDepartmentAsync(request);
        }
        
        public System.Threading.Tasks.Task<CreateDepartmentResponse> CreateDepartmentAsync(TDepartment Department, string Token) {
            CreateDepartmentRequest inValue = new CreateDepartmentRequest();
            inValue.Department = Department;
            inValue.Token = Token;
            return ((IOrionPro)(this)).CreateDepartmentAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UpdateDepartmentResponse IOrionPro.UpdateDepartment(UpdateDepartmentRequest request) {
            return base.Channel.UpdateDepartment(request);
        }
        
        public TOperationResultDepartment UpdateDepartment(TDepartment Department, string Token) {
            UpdateDepartmentRequest inValue = new UpdateDepartmentRequest();
            inValue.Department = Department;
            inValue.Token = Token;
            UpdateDepartmentResponse retVal = ((IOrionPro)(this)).UpdateDepartment(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<UpdateDepartmentResponse> IOrionPro.UpdateDepartmentAsync(UpdateDepartmentRequest request) {
            return base.Channel.UpdateDepartmentAsync(request);
        }
        
        public System.Threading.Tasks.Task<UpdateDepartmentResponse> UpdateDepartmentAsync(TDepartment Department, string Token) {
            UpdateDepartmentRequest inValue = new UpdateDepartmentRequest();
            inValue.Department = Department;
            inValue.Token = Token;
            return ((IOrionPro)(this)).UpdateDepartmentAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DeleteDepartmentResponse IOrionPro.DeleteDepartment(DeleteDepartmentRequest request) {
            return base.Channel.DeleteDepartment(request);
        }
        
        public TOperationResultDepartment DeleteDepartment(TDepartment Department, string Token) {
            DeleteDepartmentRequest inValue = new DeleteDepartmentRequest();
            inValue.Department = Department;
            inValue.Token = Token;
            DeleteDepartmentResponse retVal = ((IOrionPro)(this)).DeleteDepartment(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DeleteDepartmentResponse> IOrionPro.DeleteDepartmentAsync(DeleteDepartmentRequest request) {
            return base.Channel.DeleteDepartmentAsync(request);
        }
        
        public System.Threading.Tasks.Task<DeleteDepartmentResponse> DeleteDepartmentAsync(TDepartment Department, string Token) {
            DeleteDepartmentRequest inValue = new DeleteDepartmentRequest();
            inValue.Department = Department;
            inValue.Token = Token;
            return ((IOrionPro)(this)).DeleteDepartmentAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetCompanyDepartmentsResponse IOrionPro.GetCompanyDepartments(GetCompanyDepartmentsRequest request) {
            return base.Channel.GetCompanyDepartments(request);
        }
        
        public TOperationResultDepartments GetCompanyDepartments(TCompany Company, string Token) {
            GetCompanyDepartmentsRequest inValue = new GetCompanyDepartmentsRequest();
            inValue.Company = Company;
            inValue.Token = Token;
            GetCompanyDepartmentsResponse retVal = ((IOrionPro)(this)).GetCompanyDepartments(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetCompanyDepartmentsResponse> IOrionPro.GetCompanyDepartmentsAsync(GetCompanyDepartmentsRequest request) {
            return base.Channel.GetCompanyDepartmentsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetCompanyDepartmentsResponse> GetCompanyDepartmentsAsync(TCompany Company, string Token) {
            GetCompanyDepartmentsRequest inValue = new GetCompanyDepartmentsRequest();
            inValue.Company = Company;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetCompanyDepartmentsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetPositionsResponse IOrionPro.GetPositions(GetPositionsRequest request) {
            return base.Channel.GetPositions(request);
        }
        
        public TOperationResultPositions GetPositions(string Token) {
            GetPositionsRequest inValue = new GetPositionsRequest();
            inValue.Token = Token;
            GetPositionsResponse retVal = ((IOrionPro)(this)).GetPositions(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetPositionsResponse> IOrionPro.GetPositionsAsync(GetPositionsRequest request) {
            return base.Channel.GetPositionsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetPositionsResponse> GetPositionsAsync(string Token) {
            GetPositionsRequest inValue = new GetPositionsRequest();
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetPositionsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetPositionByIdResponse IOrionPro.GetPositionById(GetPositionByIdRequest request) {
            return base.Channel.GetPositionById(request);
        }
        
        public TOperationResultPosition GetPositionById(int Id, string Token) {
            GetPositionByIdRequest inValue = new GetPositionByIdRequest();
            inValue.Id = Id;
            inValue.Token = Token;
            GetPositionByIdResponse retVal = ((IOrionPro)(this)).GetPositionById(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetPositionByIdResponse> IOrionPro.GetPositionByIdAsync(GetPositionByIdRequest request) {
            return base.Channel.GetPositionByIdAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetPositionByIdResponse> GetPositionByIdAsync(int Id, string Token) {
            GetPositionByIdRequest inValue = new GetPositionByIdRequest();
            inValue.Id = Id;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetPositionByIdAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SearchPositionResponse IOrionPro.SearchPosition(SearchPositionRequest request) {
            return base.Channel.SearchPosition(request);
        }
        
        public TOperationResultPositions SearchPosition(string Name, string Token) {
            SearchPositionRequest inValue = new SearchPositionRequest();
            inValue.Name = Name;
            inValue.Token = Token;
            SearchPositionResponse retVal = ((IOrionPro)(this)).SearchPosition(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SearchPositionResponse> IOrionPro.SearchPositionAsync(SearchPositionRequest request) {
            return base.Channel.SearchPositionAsync(request);
        }
        
        public System.Threading.Tasks.Task<SearchPositionResponse> SearchPositionAsync(string Name, string Token) {
            SearchPositionRequest inValue = new SearchPositionRequest();
            inValue.Name = Name;
            inValue.Token = Token;
            return ((IOrionPro)(this)).SearchPositionAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CreatePositionResponse IOrionPro.CreatePosition(CreatePositionRequest request) {
            return base.Channel.CreatePosition(request);
        }
        
        public TOperationResultPosition CreatePosition(TPosition Position, string Token) {
            CreatePositionRequest inValue = new CreatePositionRequest();
            inValue.Position = Position;
            inValue.Token = Token;
            CreatePositionResponse retVal = ((IOrionPro)(this)).CreatePosition(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CreatePositionResponse> IOrionPro.CreatePositionAsync(CreatePositionRequest request) {
            return base.Channel.CreatePositionAsync(request);
        }
        
        public System.Threading.Tasks.Task<CreatePositionResponse> CreatePositionAsync(TPosition Position, string Token) {
            CreatePositionRequest inValue = new CreatePositionRequest();
            inValue.Position = Position;
            inValue.Token = Token;
            return ((IOrionPro)(this)).CreatePositionAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UpdatePositionResponse IOrionPro.UpdatePosition(UpdatePositionRequest request) {
            return base.Channel.UpdatePosition(request);
        }
        
        public TOperationResultPosition UpdatePosition(TPosition Position, string Token) {
            UpdatePositionRequest inValue = new UpdatePositionRequest();
            inValue.Position = Position;
            inValue.Token = Token;
            UpdatePositionResponse retVal = ((IOrionPro)(this)).UpdatePosition(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<UpdatePositionResponse> IOrionPro.UpdatePositionAsync(UpdatePositionRequest request) {
            return base.Channel.UpdatePositionAsync(request);
        }
        
        public System.Threading.Tasks.Task<UpdatePositionResponse> UpdatePositionAsync(TPosition Position, string Token) {
            UpdatePositionRequest inValue = new UpdatePositionRequest();
            inValue.Position = Position;
            inValue.Token = Token;
            return ((IOrionPro)(this)).UpdatePositionAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DeletePositionResponse IOrionPro.DeletePosition(DeletePositionRequest request) {
            return base.Channel.DeletePosition(request);
        }
        
        public TOperationResultPosition DeletePosition(TPosition Position, string Token) {
            DeletePositionRequest inValue = new DeletePositionRequest();
            inValue.Position = Position;
            inValue.Token = Token;
            DeletePositionResponse retVal = ((IOrionPro)(this)).DeletePosition(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DeletePositionResponse> IOrionPro.DeletePositionAsync(DeletePositionRequest request) {
            return base.Channel.DeletePositionAsync(request);
        }
        
        public System.Threading.Tasks.Task<DeletePositionResponse> DeletePositionAsync(TPosition Position, string Token) {
            DeletePositionRequest inValue = new DeletePositionRequest();
            inValue.Position = Position;
            inValue.Token = Token;
            return ((IOrionPro)(this)).DeletePositionAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DeletePersonByPassResponse IOrionPro.DeletePersonByPass(DeletePersonByPassRequest request) {
            return base.Channel.DeletePersonByPass(request);
        }
        
        public TOperationResultStrings DeletePersonByPass(string CardNo, string Token) {
            DeletePersonByPassRequest inValue = new DeletePersonByPassRequest();
            inValue.CardNo = CardNo;
            inValue.Token = Token;
            DeletePersonByPassResponse retVal = ((IOrionPro)(this)).DeletePersonByPass(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DeletePersonByPassResponse> IOrionPro.DeletePersonByPassAsync(DeletePersonByPassRequest request) {
            return base.Channel.DeletePersonByPassAsync(request);
        }
        
        public System.Threading.Tasks.Task<DeletePersonByPassResponse> DeletePersonByPassAsync(string CardNo, string Token) {
            DeletePersonByPassRequest inValue = new DeletePersonByPassRequest();
            inValue.CardNo = CardNo;
            inValue.Token = Token;
            return ((IOrionPro)(this)).DeletePersonByPassAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        StopPersonByPassResponse IOrionPro.StopPersonByPass(StopPersonByPassRequest request) {
            return base.Channel.StopPersonByPass(request);
        }
        
        public TOperationResultStrings StopPersonByPass(string CardNo, bool Stop, string Token) {
            StopPersonByPassRequest inValue = new StopPersonByPassRequest();
            inValue.CardNo = CardNo;
            inValue.Stop = Stop;
            inValue.Token = Token;
            StopPersonByPassResponse retVal = ((IOrionPro)(this)).StopPersonByPass(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<StopPersonByPassResponse> IOrionPro.StopPersonByPassAsync(StopPersonByPassRequest request) {
            return base.Channel.StopPersonByPassAsync(request);
        }
        
        public System.Threading.Tasks.Task<StopPersonByPassResponse> StopPersonByPassAsync(string CardNo, bool Stop, string Token) {
            StopPersonByPassRequest inValue = new StopPersonByPassRequest();
            inValue.CardNo = CardNo;
            inValue.Stop = Stop;
            inValue.Token = Token;
            return ((IOrionPro)(this)).StopPersonByPassAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        BlockPersonByPassResponse IOrionPro.BlockPersonByPass(BlockPersonByPassRequest request) {
            return base.Channel.BlockPersonByPass(request);
        }
        
        public TOperationResultStrings BlockPersonByPass(string CardNo, bool Blocked, string Token) {
            BlockPersonByPassRequest inValue = new BlockPersonByPassRequest();
            inValue.CardNo = CardNo;
            inValue.Blocked = Blocked;
            inValue.Token = Token;
            BlockPersonByPassResponse retVal = ((IOrionPro)(this)).BlockPersonByPass(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<BlockPersonByPassResponse> IOrionPro.BlockPersonByPassAsync(BlockPersonByPassRequest request) {
            return base.Channel.BlockPersonByPassAsync(request);
        }
        
        public System.Threading.Tasks.Task<BlockPersonByPassResponse> BlockPersonByPassAsync(string CardNo, bool Blocked, string Token) {
            BlockPersonByPassRequest inValue = new BlockPersonByPassRequest();
            inValue.CardNo = CardNo;
            inValue.Blocked = Blocked;
            inValue.Token = Token;
            return ((IOrionPro)(this)).BlockPersonByPassAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CreateTimeWindowResponse IOrionPro.CreateTimeWindow(CreateTimeWindowRequest request) {
            return base.Channel.CreateTimeWindow(request);
        }
        
        public TOperationResultTimeWindow CreateTimeWindow(TTimeWindow TimeWindow, string Token) {
            CreateTimeWindowRequest inValue = new CreateTimeWindowRequest();
            inValue.TimeWindow = TimeWindow;
            inValue.Token = Token;
            CreateTimeWindowResponse retVal = ((IOrionPro)(this)).CreateTimeWindow(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CreateTimeWindowResponse> IOrionPro.CreateTimeWindowAsync(CreateTimeWindowRequest request) {
            return base.Channel.CreateTimeWindowAsync(request);
        }
        
        public System.Threading.Tasks.Task<CreateTimeWindowResponse> CreateTimeWindowAsync(TTimeWindow TimeWindow, string Token) {
            CreateTimeWindowRequest inValue = new CreateTimeWindowRequest();
            inValue.TimeWindow = TimeWindow;
            inValue.Token = Token;
            return ((IOrionPro)(this)).CreateTimeWindowAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DeleteTimeWindowResponse IOrionPro.DeleteTimeWindow(DeleteTimeWindowRequest request) {
            return base.Channel.DeleteTimeWindow(request);
        }
        
        public TOperationResultTimeWindow DeleteTimeWindow(TTimeWindow TimeWindow, string Token) {
            DeleteTimeWindowRequest inValue = new DeleteTimeWindowRequest();
            inValue.TimeWindow = TimeWindow;
            inValue.Token = Token;
            DeleteTimeWindowResponse retVal = ((IOrionPro)(this)).DeleteTimeWindow(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DeleteTimeWindowResponse> IOrionPro.DeleteTimeWindowAsync(DeleteTimeWindowRequest request) {
            return base.Channel.DeleteTimeWindowAsync(request);
        }
        
        public System.Threading.Tasks.Task<DeleteTimeWindowResponse> DeleteTimeWindowAsync(TTimeWindow TimeWindow, string Token) {
            DeleteTimeWindowRequest inValue = new DeleteTimeWindowRequest();
            inValue.TimeWindow = TimeWindow;
            inValue.Token = Token;
            return ((IOrionPro)(this)).DeleteTimeWindowAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetTimeWindowsResponse IOrionPro.GetTimeWindows(GetTimeWindowsRequest request) {
            return base.Channel.GetTimeWindows(request);
        }
        
        public TOperationResultTimeWindows GetTimeWindows(string Token) {
            GetTimeWindowsRequest inValue = new GetTimeWindowsRequest();
            inValue.Token = Token;
            GetTimeWindowsResponse retVal = ((IOrionPro)(this)).GetTimeWindows(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetTimeWindowsResponse> IOrionPro.GetTimeWindowsAsync(GetTimeWindowsRequest request) {
            return base.Channel.GetTimeWindowsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetTimeWindowsResponse> GetTimeWindowsAsync(string Token) {
            GetTimeWindowsRequest inValue = new GetTimeWindowsRequest();
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetTimeWindowsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetTimeWindowByIdResponse IOrionPro.GetTimeWindowById(GetTimeWindowByIdRequest request) {
            return base.Channel.GetTimeWindowById(request);
        }
        
        public TOperationResultTimeWindow GetTimeWindowById(int Id, string Token) {
            GetTimeWindowByIdRequest inValue = new GetTimeWindowByIdRequest();
            inValue.Id = Id;
            inValue.Token = Token;
            GetTimeWindowByIdResponse retVal = ((IOrionPro)(this)).GetTimeWindowById(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetTimeWindowByIdResponse> IOrionPro.GetTimeWindowByIdAsync(GetTimeWindowByIdRequest request) {
            return base.Channel.GetTimeWindowByIdAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetTimeWindowByIdResponse> GetTimeWindowByIdAsync(int Id, string Token) {
            GetTimeWindowByIdRequest inValue = new GetTimeWindowByIdRequest();
            inValue.Id = Id;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetTimeWindowByIdAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EditTimeWindowResponse IOrionPro.EditTimeWindow(EditTimeWindowRequest request) {
            return base.Channel.EditTimeWindow(request);
        }
        
        public TOperationResultTimeWindow EditTimeWindow(TTimeWindow TimeWindow, string Token) {
            EditTimeWindowRequest inValue = new EditTimeWindowRequest();
            inValue.TimeWindow = TimeWindow;
            inValue.Token = Token;
            EditTimeWindowResponse retVal = ((IOrionPro)(this)).EditTimeWindow(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<EditTimeWindowResponse> IOrionPro.EditTimeWindowAsync(EditTimeWindowRequest request) {
            return base.Channel.EditTimeWindowAsync(request);
        }
        
        public System.Threading.Tasks.Task<EditTimeWindowResponse> EditTimeWindowAsync(TTimeWindow TimeWindow, string Token) {
            EditTimeWindowRequest inValue = new EditTimeWindowRequest();
            inValue.TimeWindow = TimeWindow;
            inValue.Token = Token;
            return ((IOrionPro)(this)).EditTimeWindowAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        AddTimeIntervalResponse IOrionPro.AddTimeInterval(AddTimeIntervalRequest request) {
            return base.Channel.AddTimeInterval(request);
        }
        
        public TOperationResultTimeInterval AddTimeInterval(TTimeWindow TimeWindow, TTimeInterval TimeInterval, string Token) {
            AddTimeIntervalRequest inValue = new AddTimeIntervalRequest();
            inValue.TimeWindow = TimeWindow;
            inValue.TimeInterval = TimeInterval;
            inValue.Token = Token;
            AddTimeIntervalResponse retVal = ((IOrionPro)(this)).AddTimeInterval(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AddTimeIntervalResponse> IOrionPro.AddTimeIntervalAsync(AddTimeIntervalRequest request) {
            return base.Channel.AddTimeIntervalAsync(request);
        }
        
        public System.Threading.Tasks.Task<AddTimeIntervalResponse> AddTimeIntervalAsync(TTimeWindow TimeWindow, TTimeInterval TimeInterval, string Token) {
            AddTimeIntervalRequest inValue = new AddTimeIntervalRequest();
            inValue.TimeWindow = TimeWindow;
            inValue.TimeInterval = TimeInterval;
            inValue.Token = Token;
            return ((IOrionPro)(this)).AddTimeIntervalAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EditTimeIntervalResponse IOrionPro.EditTimeInterval(EditTimeIntervalRequest request) {
            return base.Channel.EditTimeInterval(request);
        }
        
        public TOperationResultTimeInterval EditTimeInterval(TTimeInterval TimeInterval, string Token) {
            EditTimeIntervalRequest inValue = new EditTimeIntervalRequest();
            inValue.TimeInterval = TimeInterval;
            inValue.Token = Token;
            EditTimeIntervalResponse retVal = ((IOrionPro)(this)).EditTimeInterval(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<EditTimeIntervalResponse> IOrionPro.EditTimeIntervalAsync(EditTimeIntervalRequest request) {
            return base.Channel.EditTimeIntervalAsync(request);
        }
        
        public System.Threading.Tasks.Task<EditTimeIntervalResponse> EditTimeIntervalAsync(TTimeInterval TimeInterval, string Token) {
            EditTimeIntervalRequest inValue = new EditTimeIntervalRequest();
            inValue.TimeInterval = TimeInterval;
            inValue.Token = Token;
            return ((IOrionPro)(this)).EditTimeIntervalAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DeleteTimeIntervalResponse IOrionPro.DeleteTimeInterval(DeleteTimeIntervalRequest request) {
            return base.Channel.DeleteTimeInterval(request);
        }
        
        public TOperationResult DeleteTimeInterval(TTimeInterval TimeInterval, string Token) {
            DeleteTimeIntervalRequest inValue = new DeleteTimeIntervalRequest();
            inValue.TimeInterval = TimeInterval;
            inValue.Token = Token;
            DeleteTimeIntervalResponse retVal = ((IOrionPro)(this)).DeleteTimeInterval(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DeleteTimeIntervalResponse> IOrionPro.DeleteTimeIntervalAsync(DeleteTimeIntervalRequest request) {
            return base.Channel.DeleteTimeIntervalAsync(request);
        }
        
        public System.Threading.Tasks.Task<DeleteTimeIntervalResponse> DeleteTimeIntervalAsync(TTimeInterval TimeInterval, string Token) {
            DeleteTimeIntervalRequest inValue = new DeleteTimeIntervalRequest();
            inValue.TimeInterval = TimeInterval;
            inValue.Token = Token;
            return ((IOrionPro)(this)).DeleteTimeIntervalAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CreateAccessLevelResponse IOrionPro.CreateAccessLevel(CreateAccessLevelRequest request) {
            return base.Channel.CreateAccessLevel(request);
        }
        
        public TOperationResultAccessLevel CreateAccessLevel(TAccessLevel AccessLevel, string Token) {
            CreateAccessLevelRequest inValue = new CreateAccessLevelRequest();
            inValue.AccessLevel = AccessLevel;
            inValue.Token = Token;
            CreateAccessLevelResponse retVal = ((IOrionPro)(this)).CreateAccessLevel(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CreateAccessLevelResponse> IOrionPro.CreateAccessLevelAsync(CreateAccessLevelRequest request) {
            return base.Channel.CreateAccessLevelAsync(request);
        }
        
        public System.Threading.Tasks.Task<CreateAccessLevelResponse> CreateAccessLevelAsync(TAccessLevel AccessLevel, string Token) {
            CreateAccessLevelRequest inValue = new CreateAccessLevelRequest();
            inValue.AccessLevel = AccessLevel;
            inValue.Token = Token;
            return ((IOrionPro)(this)).CreateAccessLevelAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DeleteAccessLevelResponse IOrionPro.DeleteAccessLevel(DeleteAccessLevelRequest request) {
            return base.Channel.DeleteAccessLevel(request);
        }
        
        public TOperationResultAccessLevel DeleteAccessLevel(TAccessLevel AccessLevel, string Token) {
            DeleteAccessLevelRequest inValue = new DeleteAccessLevelRequest();
            inValue.AccessLevel = AccessLevel;
            inValue.Token = Token;
            DeleteAccessLevelResponse retVal = ((IOrionPro)(this)).DeleteAccessLevel(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DeleteAccessLevelResponse> IOrionPro.DeleteAccessLevelAsync(DeleteAccessLevelRequest request) {
            return base.Channel.DeleteAccessLevelAsync(request);
        }
        
        public System.Threading.Tasks.Task<DeleteAccessLevelResponse> DeleteAccessLevelAsync(TAccessLevel AccessLevel, string Token) {
            DeleteAccessLevelRequest inValue = new DeleteAccessLevelRequest();
            inValue.AccessLevel = AccessLevel;
            inValue.Token = Token;
            return ((IOrionPro)(this)).DeleteAccessLevelAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        AddAccessLevelItemResponse IOrionPro.AddAccessLevelItem(AddAccessLevelItemRequest request) {
            return base.Channel.AddAccessLevelItem(request);
        }
        
        public TOperationResultAccessLevelItem AddAccessLevelItem(TAccessLevel AccessLevel, TAccessLevelItem Item, string Token) {
            AddAccessLevelItemRequest inValue = new AddAccessLevelItemRequest();
            inValue.AccessLevel = AccessLevel;
            inValue.Item = Item;
            inValue.Token = Token;
            AddAccessLevelItemResponse retVal = ((IOrionPro)(this)).AddAccessLevelItem(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AddAccessLevelItemResponse> IOrionPro.AddAccessLevelItemAsync(AddAccessLevelItemRequest request) {
            return base.Channel.AddAccessLevelItemAsync(request);
        }
        
        public System.Threading.Tasks.Task<AddAccessLevelItemResponse> AddAccessLevelItemAsync(TAccessLevel AccessLevel, TAccessLevelItem Item, string Token) {
            AddAccessLevelItemRequest inValue = new AddAccessLevelItemRequest();
            inValue.AccessLevel = AccessLevel;
            inValue.Item = Item;
            inValue.Token = Token;
            return ((IOrionPro)(this)).AddAccessLevelItemAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EditAccessLevelItemResponse IOrionPro.EditAccessLevelItem(EditAccessLevelItemRequest request) {
            return base.Channel.EditAccessLevelItem(request);
        }
        
        public TOperationResultAccessLevelItem EditAccessLevelItem(TAccessLevelItem Item, string Token) {
            EditAccessLevelItemRequest inValue = new EditAccessLevelItemRequest();
            inValue.Item = Item;
            inValue.Token = Token;
            EditAccessLevelItemResponse retVal = ((IOrionPro)(this)).EditAccessLevelItem(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<EditAccessLevelItemResponse> IOrionPro.EditAccessLevelItemAsync(EditAccessLevelItemRequest request) {
            return base.Channel.EditAccessLevelItemAsync(request);
        }
        
        public System.Threading.Tasks.Task<EditAccessLevelItemResponse> EditAccessLevelItemAsync(TAccessLevelItem Item, string Token) {
            EditAccessLevelItemRequest inValue = new EditAccessLevelItemRequest();
            inValue.Item = Item;
            inValue.Token = Token;
            return ((IOrionPro)(this)).EditAccessLevelItemAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DeleteAccessLevelItemResponse IOrionPro.DeleteAccessLevelItem(DeleteAccessLevelItemRequest request) {
            return base.Channel.DeleteAccessLevelItem(request);
        }
        
        public TOperationResult DeleteAccessLevelItem(TAccessLevelItem Item, string Token) {
            DeleteAccessLevelItemRequest inValue = new DeleteAccessLevelItemRequest();
            inValue.Item = Item;
            inValue.Token = Token;
            DeleteAccessLevelItemResponse retVal = ((IOrionPro)(this)).DeleteAccessLevelItem(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DeleteAccessLevelItemResponse> IOrionPro.DeleteAccessLevelItemAsync(DeleteAccessLevelItemRequest request) {
            return base.Channel.DeleteAccessLevelItemAsync(request);
        }
        
        public System.Threading.Tasks.Task<DeleteAccessLevelItemResponse> DeleteAccessLevelItemAsync(TAccessLevelItem Item, string Token) {
            DeleteAccessLevelItemRequest inValue = new DeleteAccessLevelItemRequest();
            inValue.Item = Item;
            inValue.Token = Token;
            return ((IOrionPro)(this)).DeleteAccessLevelItemAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        EditAccessLevelResponse IOrionPro.EditAccessLevel(EditAccessLevelRequest request) {
            return base.Channel.EditAccessLevel(request);
        }
        
        public TOperationResultAccessLevel EditAccessLevel(TAccessLevel AccessLevel, string Token) {
            EditAccessLevelRequest inValue = new EditAccessLevelRequest();
            inValue.AccessLevel = AccessLevel;
            inValue.Token = Token;
            EditAccessLevelResponse retVal = ((IOrionPro)(this)).EditAccessLevel(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<EditAccessLevelResponse> IOrionPro.EditAccessLevelAsync(EditAccessLevelRequest request) {
            return base.Channel.EditAccessLevelAsync(request);
        }
        
        public System.Threading.Tasks.Task<EditAccessLevelResponse> EditAccessLevelAsync(TAccessLevel AccessLevel, string Token) {
            EditAccessLevelRequest inValue = new EditAccessLevelRequest();
            inValue.AccessLevel = AccessLevel;
            inValue.Token = Token;
            return ((IOrionPro)(this)).EditAccessLevelAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetKeyDataResponse IOrionPro.GetKeyData(GetKeyDataRequest request) {
            return base.Channel.GetKeyData(request);
        }
        
        public TOperationResultKeyData GetKeyData(string CardNo, string Token) {
            GetKeyDataRequest inValue = new GetKeyDataRequest();
            inValue.CardNo = CardNo;
            inValue.Token = Token;
            GetKeyDataResponse retVal = ((IOrionPro)(this)).GetKeyData(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetKeyDataResponse> IOrionPro.GetKeyDataAsync(GetKeyDataRequest request) {
            return base.Channel.GetKeyDataAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetKeyDataResponse> GetKeyDataAsync(string CardNo, string Token) {
            GetKeyDataRequest inValue = new GetKeyDataRequest();
            inValue.CardNo = CardNo;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetKeyDataAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetKeysCountResponse IOrionPro.GetKeysCount(GetKeysCountRequest request) {
            return base.Channel.GetKeysCount(request);
        }
        
        public TOperationResultInt GetKeysCount(string Token) {
            GetKeysCountRequest inValue = new GetKeysCountRequest();
            inValue.Token = Token;
            GetKeysCountResponse retVal = ((IOrionPro)(this)).GetKeysCount(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetKeysCountResponse> IOrionPro.GetKeysCountAsync(GetKeysCountRequest request) {
            return base.Channel.GetKeysCountAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetKeysCountResponse> GetKeysCountAsync(string Token) {
            GetKeysCountRequest inValue = new GetKeysCountRequest();
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetKeysCountAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetKeysResponse IOrionPro.GetKeys(GetKeysRequest request) {
            return base.Channel.GetKeys(request);
        }
        
        public TOperationResultKeyDataList GetKeys(int Offset, int Count, string Token) {
            GetKeysRequest inValue = new GetKeysRequest();
            inValue.Offset = Offset;
            inValue.Count = Count;
            inValue.Token = Token;
            GetKeysResponse retVal = ((IOrionPro)(this)).GetKeys(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetKeysResponse> IOrionPro.GetKeysAsync(GetKeysRequest request) {
            return base.Channel.GetKeysAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetKeysResponse> GetKeysAsync(int Offset, int Count, string Token) {
            GetKeysRequest inValue = new GetKeysRequest();
            inValue.Offset = Offset;
            inValue.Count = Count;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetKeysAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UpdateKeyDataResponse IOrionPro.UpdateKeyData(UpdateKeyDataRequest request) {
            return base.Channel.UpdateKeyData(request);
        }
        
        public TOperationResultKeyData UpdateKeyData(TKeyData KeyData, string Token) {
            UpdateKeyDataRequest inValue = new UpdateKeyDataRequest();
            inValue.KeyData = KeyData;
            inValue.Token = Token;
            UpdateKeyDataResponse retVal = ((IOrionPro)(this)).UpdateKeyData(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<UpdateKeyDataResponse> IOrionPro.UpdateKeyDataAsync(UpdateKeyDataRequest request) {
            return base.Channel.UpdateKeyDataAsync(request);
        }
        
        public System.Threading.Tasks.Task<UpdateKeyDataResponse> UpdateKeyDataAsync(TKeyData KeyData, string Token) {
            UpdateKeyDataRequest inValue = new UpdateKeyDataRequest();
            inValue.KeyData = KeyData;
            inValue.Token = Token;
            return ((IOrionPro)(this)).UpdateKeyDataAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetComPortsResponse IOrionPro.GetComPorts(GetComPortsRequest request) {
            return base.Channel.GetComPorts(request);
        }
        
        public TOperationResultComPorts GetComPorts(string Token) {
            GetComPortsRequest inValue = new GetComPortsRequest();
            inValue.Token = Token;
            GetComPortsResponse retVal = ((IOrionPro)(this)).GetComPorts(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetComPortsResponse> IOrionPro.GetComPortsAsync(GetComPortsRequest request) {
            return base.Channel.GetComPortsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetComPortsResponse> GetComPortsAsync(string Token) {
            GetComPortsRequest inValue = new GetComPortsRequest();
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetComPortsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetComputersResponse IOrionPro.GetComputers(GetComputersRequest request) {
            return base.Channel.GetComputers(request);
        }
        
        public TOperationResultComputers GetComputers(string Token) {
            GetComputersRequest inValue = new GetComputersRequest();
            inValue.Token = Token;
            GetComputersResponse retVal = ((IOrionPro)(this)).GetComputers(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetComputersResponse> IOrionPro.GetComputersAsync(GetComputersRequest request) {
            return base.Channel.GetComputersAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetComputersResponse> GetComputersAsync(string Token) {
            GetComputersRequest inValue = new GetComputersRequest();
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetComputersAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetDevicesResponse IOrionPro.GetDevices(GetDevicesRequest request) {
            return base.Channel.GetDevices(request);
        }
        
        public TOperationResultDevices GetDevices(string Token) {
            GetDevicesRequest inValue = new GetDevicesRequest();
            inValue.Token = Token;
            GetDevicesResponse retVal = ((IOrionPro)(this)).GetDevices(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetDevicesResponse> IOrionPro.GetDevicesAsync(GetDevicesRequest request) {
            return base.Channel.GetDevicesAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetDevicesResponse> GetDevicesAsync(string Token) {
            GetDevicesRequest inValue = new GetDevicesRequest();
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetDevicesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetDevicesItemsResponse IOrionPro.GetDevicesItems(GetDevicesItemsRequest request) {
            return base.Channel.GetDevicesItems(request);
        }
        
        public TOperationResultDeviceItems GetDevicesItems(string[] ItemTypes, string Token) {
            GetDevicesItemsRequest inValue = new GetDevicesItemsRequest();
            inValue.ItemTypes = ItemTypes;
            inValue.Token = Token;
            GetDevicesItemsResponse retVal = ((IOrionPro)(this)).GetDevicesItems(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetDevicesItemsResponse> IOrionPro.GetDevicesItemsAsync(GetDevicesItemsRequest request) {
            return base.Channel.GetDevicesItemsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetDevicesItemsResponse> GetDevicesItemsAsync(string[] ItemTypes, string Token) {
            GetDevicesItemsRequest inValue = new GetDevicesItemsRequest();
            inValue.ItemTypes = ItemTypes;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetDevicesItemsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetSectionsResponse IOrionPro.GetSections(GetSectionsRequest request) {
            return base.Channel.GetSections(request);
        }
        
        public TOperationResultSections GetSections(string Token) {
            GetSectionsRequest inValue = new GetSectionsRequest();
            inValue.Token = Token;
            GetSectionsResponse retVal = ((IOrionPro)(this)).GetSections(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetSectionsResponse> IOrionPro.GetSectionsAsync(GetSectionsRequest request) {
            return System.Threading.Tasks.Task.Run(() => base.Channel.GetSections(request)); // Mono's WCF runs a Task operation as a synchronous one returning a Task
        }
        
        public System.Threading.Tasks.Task<GetSectionsResponse> GetSectionsAsync(string Token) {
            GetSectionsRequest inValue = new GetSectionsRequest();
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetSectionsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetSectionsGroupsResponse IOrionPro.GetSectionsGroups(GetSectionsGroupsRequest request) {
            return base.Channel.GetSectionsGroups(request);
        }
        
        public TOperationResultSectionsGroups GetSectionsGroups(string Token) {
            GetSectionsGroupsRequest inValue = new GetSectionsGroupsRequest();
            inValue.Token = Token;
            GetSectionsGroupsResponse retVal = ((IOrionPro)(this)).GetSectionsGroups(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetSectionsGroupsResponse> IOrionPro.GetSectionsGroupsAsync(GetSectionsGroupsRequest request) {
            return base.Channel.GetSectionsGroupsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetSectionsGroupsResponse> GetSectionsGroupsAsync(string Token) {
            GetSectionsGroupsRequest inValue = new GetSectionsGroupsRequest();
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetSectionsGroupsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetItemsResponse IOrionPro.GetItems(GetItemsRequest request) {
            return base.Channel.GetItems(request);
        }
        
        public TOperationResultItems GetItems(string Token) {
            GetItemsRequest inValue = new GetItemsRequest();
            inValue.Token = Token;
            GetItemsResponse retVal = ((IOrionPro)(this)).GetItems(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetItemsResponse> IOrionPro.GetItemsAsync(GetItemsRequest request) {
            return base.Channel.GetItemsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetItemsResponse> GetItemsAsync(string Token) {
            GetItemsRequest inValue = new GetItemsRequest();
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetItemsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetSectionsGroupsItemsResponse IOrionPro.GetSectionsGroupsItems(GetSectionsGroupsItemsRequest request) {
            return base.Channel.GetSectionsGroupsItems(request);
        }
        
        public TOperationResultSections GetSectionsGroupsItems(TSectionsGroup SectionsGroup, string Token) {
            GetSectionsGroupsItemsRequest inValue = new GetSectionsGroupsItemsRequest();
            inValue.SectionsGroup = SectionsGroup;
            inValue.Token = Token;
            GetSectionsGroupsItemsResponse retVal = ((IOrionPro)(this)).GetSectionsGroupsItems(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetSectionsGroupsItemsResponse> IOrionPro.GetSectionsGroupsItemsAsync(GetSectionsGroupsItemsRequest request) {
            return base.Channel.GetSectionsGroupsItemsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetSectionsGroupsItemsResponse> GetSectionsGroupsItemsAsync(TSectionsGroup SectionsGroup, string Token) {
            GetSectionsGroupsItemsRequest inValue = new GetSectionsGroupsItemsRequest();
            inValue.SectionsGroup = SectionsGroup;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetSectionsGroupsItemsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetSectionItemsResponse IOrionPro.GetSectionItems(GetSectionItemsRequest request) {
            return base.Channel.GetSectionItems(request);
        }
        
        public TOperationResultDeviceItems GetSectionItems(TSection Section, string Token) {
            GetSectionItemsRequest inValue = new GetSectionItemsRequest();
            inValue.Section = Section;
            inValue.Token = Token;
            GetSectionItemsResponse retVal = ((IOrionPro)(this)).GetSectionItems(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetSectionItemsResponse> IOrionPro.GetSectionItemsAsync(GetSectionItemsRequest request) {
            return System.Threading.Tasks.Task.Run(() => base.Channel.GetSectionItems(request)); // Mono's WCF runs a Task operation as a synchronous one returning a Task
        }
        
        public System.Threading.Tasks.Task<GetSectionItemsResponse> GetSectionItemsAsync(TSection Section, string Token) {
            GetSectionItemsRequest inValue = new GetSectionItemsRequest();
            inValue.Section = Section;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetSectionItemsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetPersonsWithEmptyPassListResponse IOrionPro.GetPersonsWithEmptyPassList(GetPersonsWithEmptyPassListRequest request) {
            return base.Channel.GetPersonsWithEmptyPassList(request);
        }
        
        public TOperationResultPersons GetPersonsWithEmptyPassList(string Token) {
            GetPersonsWithEmptyPassListRequest inValue = new GetPersonsWithEmptyPassListRequest();
            inValue.Token = Token;
            GetPersonsWithEmptyPassListResponse retVal = ((IOrionPro)(this)).GetPersonsWithEmptyPassList(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetPersonsWithEmptyPassListResponse> IOrionPro.GetPersonsWithEmptyPassListAsync(GetPersonsWithEmptyPassListRequest request) {
            return base.Channel.GetPersonsWithEmptyPassListAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetPersonsWithEmptyPassListResponse> GetPersonsWithEmptyPassListAsync(string Token) {
            GetPersonsWithEmptyPassListRequest inValue = new GetPersonsWithEmptyPassListRequest();
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetPersonsWithEmptyPassListAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SendPasswordToEmailResponse IOrionPro.SendPasswordToEmail(SendPasswordToEmailRequest request) {
            return base.Channel.SendPasswordToEmail(request);
        }
        
        public TOperationResult SendPasswordToEmail(string Login, string Email) {
            SendPasswordToEmailRequest inValue = new SendPasswordToEmailRequest();
            inValue.Login = Login;
            inValue.Email = Email;
            SendPasswordToEmailResponse retVal = ((IOrionPro)(this)).SendPasswordToEmail(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SendPasswordToEmailResponse> IOrionPro.SendPasswordToEmailAsync(SendPasswordToEmailRequest request) {
            return base.Channel.SendPasswordToEmailAsync(request);
        }
        
        public System.Threading.Tasks.Task<SendPasswordToEmailResponse> SendPasswordToEmailAsync(string Login, string Email) {
            SendPasswordToEmailRequest inValue = new SendPasswordToEmailRequest();
            inValue.Login = Login;
            inValue.Email = Email;
            return ((IOrionPro)(this)).SendPasswordToEmailAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetEventsGroupsResponse IOrionPro.GetEventsGroups(GetEventsGroupsRequest request) {
            return base.Channel.GetEventsGroups(request);
        }
        
        public TOperationResultEventsGroups GetEventsGroups(string Token) {
            GetEventsGroupsRequest inValue = new GetEventsGroupsRequest();
            inValue.Token = Token;
            GetEventsGroupsResponse retVal = ((IOrionPro)(this)).GetEventsGroups(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetEventsGroupsResponse> IOrionPro.GetEventsGroupsAsync(GetEventsGroupsRequest request) {
            return base.Channel.GetEventsGroupsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetEventsGroupsResponse> GetEventsGroupsAsync(string Token) {
            GetEventsGroupsRequest inValue = new GetEventsGroupsRequest();
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetEventsGroupsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetEventsGroupByIdResponse IOrionPro.GetEventsGroupById(GetEventsGroupByIdRequest request) {
            return base.Channel.GetEventsGroupById(request);
        }
        
        public TOperationResultEventsGroup GetEventsGroupById(int Id, string Token) {
            GetEventsGroupByIdRequest inValue = new GetEventsGroupByIdRequest();
            inValue.Id = Id;
            inValue.Token = Token;
            GetEventsGroupByIdResponse retVal = ((IOrionPro)(this)).GetEventsGroupById(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetEventsGroupByIdResponse> IOrionPro.GetEventsGroupByIdAsync(GetEventsGroupByIdRequest request) {
            return base.Channel.GetEventsGroupByIdAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetEventsGroupByIdResponse> GetEventsGroupByIdAsync(int Id, string Token) {
            GetEventsGroupByIdRequest inValue = new GetEventsGroupByIdRequest();
            inValue.Id = Id;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetEventsGroupByIdAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetEventsGroupsByEventTypeIdResponse IOrionPro.GetEventsGroupsByEventTypeId(GetEventsGroupsByEventTypeIdRequest request) {
            return base.Channel.GetEventsGroupsByEventTypeId(request);
        }
        
        public TOperationResultEventsGroups GetEventsGroupsByEventTypeId(int EventTypeId, string Token) {
            GetEventsGroupsByEventTypeIdRequest inValue = new GetEventsGroupsByEventTypeIdRequest();
            inValue.EventTypeId = EventTypeId;
            inValue.Token = Token;
            GetEventsGroupsByEventTypeIdResponse retVal = ((IOrionPro)(this)).GetEventsGroupsByEventTypeId(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetEventsGroupsByEventTypeIdResponse> IOrionPro.GetEventsGroupsByEventTypeIdAsync(GetEventsGroupsByEventTypeIdRequest request) {
            return base.Channel.GetEventsGroupsByEventTypeIdAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetEventsGroupsByEventTypeIdResponse> GetEventsGroupsByEventTypeIdAsync(int EventTypeId, string Token) {
            GetEventsGroupsByEventTypeIdRequest inValue = new GetEventsGroupsByEventTypeIdRequest();
            inValue.EventTypeId = EventTypeId;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetEventsGroupsByEventTypeIdAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetVisitsResponse IOrionPro.GetVisits(GetVisitsRequest request) {
            return base.Channel.GetVisits(request);
        }
        
        public TOperationResultVisits GetVisits(string Token) {
            GetVisitsRequest inValue = new GetVisitsRequest();
            inValue.Token = Token;
            GetVisitsResponse retVal = ((IOrionPro)(this)).GetVisits(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetVisitsResponse> IOrionPro.GetVisitsAsync(GetVisitsRequest request) {
            return base.Channel.GetVisitsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetVisitsResponse> GetVisitsAsync(string Token) {
            GetVisitsRequest inValue = new GetVisitsRequest();
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetVisitsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetVisitByIdResponse IOrionPro.GetVisitById(GetVisitByIdRequest request) {
            return base.Channel.GetVisitById(request);
        }
        
        public TOperationResultVisit GetVisitById(int Id, string Token) {
            GetVisitByIdRequest inValue = new GetVisitByIdRequest();
            inValue.Id = Id;
            inValue.Token = Token;
            GetVisitByIdResponse retVal = ((IOrionPro)(this)).GetVisitById(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetVisitByIdResponse> IOrionPro.GetVisitByIdAsync(GetVisitByIdRequest request) {
            return base.Channel.GetVisitByIdAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetVisitByIdResponse> GetVisitByIdAsync(int Id, string Token) {
            GetVisitByIdRequest inValue = new GetVisitByIdRequest();
            inValue.Id = Id;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetVisitByIdAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        AddVisitResponse IOrionPro.AddVisit(AddVisitRequest request) {
            return base.Channel.AddVisit(request);
        }
        
        public TOperationResultVisit AddVisit(TVisitData Visit, string Token) {
            AddVisitRequest inValue = new AddVisitRequest();
            inValue.Visit = Visit;
            inValue.Token = Token;
            AddVisitResponse retVal = ((IOrionPro)(this)).AddVisit(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AddVisitResponse> IOrionPro.AddVisitAsync(AddVisitRequest request) {
            return base.Channel.AddVisitAsync(request);
        }
        
        public System.Threading.Tasks.Task<AddVisitResponse> AddVisitAsync(TVisitData Visit, string Token) {
            AddVisitRequest inValue = new AddVisitRequest();
            inValue.Visit = Visit;
            inValue.Token = Token;
            return ((IOrionPro)(this)).AddVisitAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DeleteVisitResponse IOrionPro.DeleteVisit(DeleteVisitRequest request) {
            return base.Channel.DeleteVisit(request);
        }
        
        public TOperationResultVisit DeleteVisit(TVisitData Visit, string Token) {
            DeleteVisitRequest inValue = new DeleteVisitRequest();
            inValue.Visit = Visit;
            inValue.Token = Token;
            DeleteVisitResponse retVal = ((IOrionPro)(this)).DeleteVisit(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DeleteVisitResponse> IOrionPro.DeleteVisitAsync(DeleteVisitRequest request) {
            return base.Channel.DeleteVisitAsync(request);
        }
        
        public System.Threading.Tasks.Task<DeleteVisitResponse> DeleteVisitAsync(TVisitData Visit, string Token) {
            DeleteVisitRequest inValue = new DeleteVisitRequest();
            inValue.Visit = Visit;
            inValue.Token = Token;
            return ((IOrionPro)(this)).DeleteVisitAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UpdateVisitResponse IOrionPro.UpdateVisit(UpdateVisitRequest request) {
            return base.Channel.UpdateVisit(request);
        }
        
        public TOperationResultVisit UpdateVisit(TVisitData Visit, string Token) {
            UpdateVisitRequest inValue = new UpdateVisitRequest();
            inValue.Visit = Visit;
            inValue.Token = Token;
            UpdateVisitResponse retVal = ((IOrionPro)(this)).UpdateVisit(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<UpdateVisitResponse> IOrionPro.UpdateVisitAsync(UpdateVisitRequest request) {
            return base.Channel.UpdateVisitAsync(request);
        }
        
        public System.Threading.Tasks.Task<UpdateVisitResponse> UpdateVisitAsync(TVisitData Visit, string Token) {
            UpdateVisitRequest inValue = new UpdateVisitRequest();
            inValue.Visit = Visit;
            inValue.Token = Token;
            return ((IOrionPro)(this)).UpdateVisitAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetDbChangeLogItemsCountResponse IOrionPro.GetDbChangeLogItemsCount(GetDbChangeLogItemsCountRequest request) {
            return base.Channel.GetDbChangeLogItemsCount(request);
        }
        
        public TOperationResultInt GetDbChangeLogItemsCount(string Token) {
            GetDbChangeLogItemsCountRequest inValue = new GetDbChangeLogItemsCountRequest();
            inValue.Token = Token;
            GetDbChangeLogItemsCountResponse retVal = ((IOrionPro)(this)).GetDbChangeLogItemsCount(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetDbChangeLogItemsCountResponse> IOrionPro.GetDbChangeLogItemsCountAsync(GetDbChangeLogItemsCountRequest request) {
            return base.Channel.GetDbChangeLogItemsCountAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetDbChangeLogItemsCountResponse> GetDbChangeLogItemsCountAsync(string Token) {
            GetDbChangeLogItemsCountRequest inValue = new GetDbChangeLogItemsCountRequest();
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetDbChangeLogItemsCountAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetDbChangeLogItemsResponse IOrionPro.GetDbChangeLogItems(GetDbChangeLogItemsRequest request) {
            return base.Channel.GetDbChangeLogItems(request);
        }
        
        public TOperationResultDbChangeLogItems GetDbChangeLogItems(int BeginNumber, int Offset, int Count, string Token) {
            GetDbChangeLogItemsRequest inValue = new GetDbChangeLogItemsRequest();
            inValue.BeginNumber = BeginNumber;
            inValue.Offset = Offset;
            inValue.Count = Count;
            inValue.Token = Token;
            GetDbChangeLogItemsResponse retVal = ((IOrionPro)(this)).GetDbChangeLogItems(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetDbChangeLogItemsResponse> IOrionPro.GetDbChangeLogItemsAsync(GetDbChangeLogItemsRequest request) {
            return base.Channel.GetDbChangeLogItemsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetDbChangeLogItemsResponse> GetDbChangeLogItemsAsync(int BeginNumber, int Offset, int Count, string Token) {
            GetDbChangeLogItemsRequest inValue = new GetDbChangeLogItemsRequest();
            inValue.BeginNumber = BeginNumber;
            inValue.Offset = Offset;
            inValue.Count = Count;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetDbChangeLogItemsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetCarsResponse IOrionPro.GetCars(GetCarsRequest request) {
            return base.Channel.GetCars(request);
        }
        
        public TOperationResultCars GetCars(string Token) {
            GetCarsRequest inValue = new GetCarsRequest();
            inValue.Token = Token;
            GetCarsResponse retVal = ((IOrionPro)(this)).GetCars(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetCarsResponse> IOrionPro.GetCarsAsync(GetCarsRequest request) {
            return base.Channel.GetCarsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetCarsResponse> GetCarsAsync(string Token) {
            GetCarsRequest inValue = new GetCarsRequest();
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetCarsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetCarByIdResponse IOrionPro.GetCarById(GetCarByIdRequest request) {
            return base.Channel.GetCarById(request);
        }
        
        public TOperationResultCar GetCarById(int Id, string Token) {
            GetCarByIdRequest inValue = new GetCarByIdRequest();
            inValue.Id = Id;
            inValue.Token = Token;
            GetCarByIdResponse retVal = ((IOrionPro)(this)).GetCarById(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetCarByIdResponse> IOrionPro.GetCarByIdAsync(GetCarByIdRequest request) {
            return base.Channel.GetCarByIdAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetCarByIdResponse> GetCarByIdAsync(int Id, string Token) {
            GetCarByIdRequest inValue = new GetCarByIdRequest();
            inValue.Id = Id;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetCarByIdAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        AddCarResponse IOrionPro.AddCar(AddCarRequest request) {
            return base.Channel.AddCar(request);
        }
        
        public TOperationResultCar AddCar(TCarData Car, string Token) {
            AddCarRequest inValue = new AddCarRequest();
            inValue.Car = Car;
            inValue.Token = Token;
            AddCarResponse retVal = ((IOrionPro)(this)).AddCar(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AddCarResponse> IOrionPro.AddCarAsync(AddCarRequest request) {
            return base.Channel.AddCarAsync(request);
        }
        
        public System.Threading.Tasks.Task<AddCarResponse> AddCarAsync(TCarData Car, string Token) {
            AddCarRequest inValue = new AddCarRequest();
            inValue.Car = Car;
            inValue.Token = Token;
            return ((IOrionPro)(this)).AddCarAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DeleteCarResponse IOrionPro.DeleteCar(DeleteCarRequest request) {
            return base.Channel.DeleteCar(request);
        }
        
        public TOperationResultCar DeleteCar(TCarData Car, string Token) {
            DeleteCarRequest inValue = new DeleteCarRequest();
            inValue.Car = Car;
            inValue.Token = Token;
            DeleteCarResponse retVal = ((IOrionPro)(this)).DeleteCar(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DeleteCarResponse> IOrionPro.DeleteCarAsync(DeleteCarRequest request) {
            return base.Channel.DeleteCarAsync(request);
        }
        
        public System.Threading.Tasks.Task<DeleteCarResponse> DeleteCarAsync(TCarData Car, string Token) {
            DeleteCarRequest inValue = new DeleteCarRequest();
            inValue.Car = Car;
            inValue.Token = Token;
            return ((IOrionPro)(this)).DeleteCarAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UpdateCarResponse IOrionPro.UpdateCar(UpdateCarRequest request) {
            return base.Channel.UpdateCar(request);
        }
        
        public TOperationResultCar UpdateCar(TCarData Car, string Token) {
            UpdateCarRequest inValue = new UpdateCarRequest();
            inValue.Car = Car;
            inValue.Token = Token;
            UpdateCarResponse retVal = ((IOrionPro)(this)).UpdateCar(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<UpdateCarResponse> IOrionPro.UpdateCarAsync(UpdateCarRequest request) {
            return base.Channel.UpdateCarAsync(request);
        }
        
        public System.Threading.Tasks.Task<UpdateCarResponse> UpdateCarAsync(TCarData Car, string Token) {
            UpdateCarRequest inValue = new UpdateCarRequest();
            inValue.Car = Car;
            inValue.Token = Token;
            return ((IOrionPro)(this)).UpdateCarAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        AddPersonCarResponse IOrionPro.AddPersonCar(AddPersonCarRequest request) {
            return base.Channel.AddPersonCar(request);
        }
        
        public TOperationResultCar AddPersonCar(TCarData Car, TPersonData Person, string Token) {
            AddPersonCarRequest inValue = new AddPersonCarRequest();
            inValue.Car = Car;
            inValue.Person = Person;
            inValue.Token = Token;
            AddPersonCarResponse retVal = ((IOrionPro)(this)).AddPersonCar(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AddPersonCarResponse> IOrionPro.AddPersonCarAsync(AddPersonCarRequest request) {
            return base.Channel.AddPersonCarAsync(request);
        }
        
        public System.Threading.Tasks.Task<AddPersonCarResponse> AddPersonCarAsync(TCarData Car, TPersonData Person, string Token) {
            AddPersonCarRequest inValue = new AddPersonCarRequest();
            inValue.Car = Car;
            inValue.Person = Person;
            inValue.Token = Token;
            return ((IOrionPro)(this)).AddPersonCarAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DeletePersonCarResponse IOrionPro.DeletePersonCar(DeletePersonCarRequest request) {
            return base.Channel.DeletePersonCar(request);
        }
        
        public TOperationResultCar DeletePersonCar(TCarData Car, TPersonData Person, string Token) {
            DeletePersonCarRequest inValue = new DeletePersonCarRequest();
            inValue.Car = Car;
            inValue.Person = Person;
            inValue.Token = Token;
            DeletePersonCarResponse retVal = ((IOrionPro)(this)).DeletePersonCar(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DeletePersonCarResponse> IOrionPro.DeletePersonCarAsync(DeletePersonCarRequest request) {
            return base.Channel.DeletePersonCarAsync(request);
        }
        
        public System.Threading.Tasks.Task<DeletePersonCarResponse> DeletePersonCarAsync(TCarData Car, TPersonData Person, string Token) {
            DeletePersonCarRequest inValue = new DeletePersonCarRequest();
            inValue.Car = Car;
            inValue.Person = Person;
            inValue.Token = Token;
            return ((IOrionPro)(this)).DeletePersonCarAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetPersonCarsResponse IOrionPro.GetPersonCars(GetPersonCarsRequest request) {
            return base.Channel.GetPersonCars(request);
        }
        
        public TOperationResultCars GetPersonCars(TPersonData Person, string Token) {
            GetPersonCarsRequest inValue = new GetPersonCarsRequest();
            inValue.Person = Person;
            inValue.Token = Token;
            GetPersonCarsResponse retVal = ((IOrionPro)(this)).GetPersonCars(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetPersonCarsResponse> IOrionPro.GetPersonCarsAsync(GetPersonCarsRequest request) {
            return base.Channel.GetPersonCarsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetPersonCarsResponse> GetPersonCarsAsync(TPersonData Person, string Token) {
            GetPersonCarsRequest inValue = new GetPersonCarsRequest();
            inValue.Person = Person;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetPersonCarsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetCarPersonsResponse IOrionPro.GetCarPersons(GetCarPersonsRequest request) {
            return base.Channel.GetCarPersons(request);
        }
        
        public TOperationResultPersons GetCarPersons(TCarData Car, string Token) {
            GetCarPersonsRequest inValue = new GetCarPersonsRequest();
            inValue.Car = Car;
            inValue.Token = Token;
            GetCarPersonsResponse retVal = ((IOrionPro)(this)).GetCarPersons(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetCarPersonsResponse> IOrionPro.GetCarPersonsAsync(GetCarPersonsRequest request) {
            return base.Channel.GetCarPersonsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetCarPersonsResponse> GetCarPersonsAsync(TCarData Car, string Token) {
            GetCarPersonsRequest inValue = new GetCarPersonsRequest();
            inValue.Car = Car;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetCarPersonsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetThingsResponse IOrionPro.GetThings(GetThingsRequest request) {
            return base.Channel.GetThings(request);
        }
        
        public TOperationResultThings GetThings(string Token) {
            GetThingsRequest inValue = new GetThingsRequest();
            inValue.Token = Token;
            GetThingsResponse retVal = ((IOrionPro)(this)).GetThings(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetThingsResponse> IOrionPro.GetThingsAsync(GetThingsRequest request) {
            return base.Channel.GetThingsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetThingsResponse> GetThingsAsync(string Token) {
            GetThingsRequest inValue = new GetThingsRequest();
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetThingsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetThingByIdResponse IOrionPro.GetThingById(GetThingByIdRequest request) {
            return base.Channel.GetThingById(request);
        }
        
        public TOperationResultThing GetThingById(int Id, string Token) {
            GetThingByIdRequest inValue = new GetThingByIdRequest();
            inValue.Id = Id;
            inValue.Token = Token;
            GetThingByIdResponse retVal = ((IOrionPro)(this)).GetThingById(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetThingByIdResponse> IOrionPro.GetThingByIdAsync(GetThingByIdRequest request) {
            return base.Channel.GetThingByIdAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetThingByIdResponse> GetThingByIdAsync(int Id, string Token) {
            GetThingByIdRequest inValue = new GetThingByIdRequest();
            inValue.Id = Id;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetThingByIdAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        AddThingResponse IOrionPro.AddThing(AddThingRequest request) {
            return base.Channel.AddThing(request);
        }
        
        public TOperationResultThing AddThing(TThingData Thing, string Token) {
            AddThingRequest inValue = new AddThingRequest();
            inValue.Thing = Thing;
            inValue.Token = Token;
            AddThingResponse retVal = ((IOrionPro)(this)).AddThing(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AddThingResponse> IOrionPro.AddThingAsync(AddThingRequest request) {
            return base.Channel.AddThingAsync(request);
        }
        
        public System.Threading.Tasks.Task<AddThingResponse> AddThingAsync(TThingData Thing, string Token) {
            AddThingRequest inValue = new AddThingRequest();
            inValue.Thing = Thing;
            inValue.Token = Token;
            return ((IOrionPro)(this)).AddThingAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DeleteThingResponse IOrionPro.DeleteThing(DeleteThingRequest request) {
            return base.Channel.DeleteThing(request);
        }
        
        public TOperationResultThing DeleteThing(TThingData Thing, string Token) {
            DeleteThingRequest inValue = new DeleteThingRequest();
            inValue.Thing = Thing;
            inValue.Token = Token;
            DeleteThingResponse retVal = ((IOrionPro)(this)).DeleteThing(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DeleteThingResponse> IOrionPro.DeleteThingAsync(DeleteThingRequest request) {
            return base.Channel.DeleteThingAsync(request);
        }
        
        public System.Threading.Tasks.Task<DeleteThingResponse> DeleteThingAsync(TThingData Thing, string Token) {
            DeleteThingRequest inValue = new DeleteThingRequest();
            inValue.Thing = Thing;
            inValue.Token = Token;
            return ((IOrionPro)(this)).DeleteThingAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        UpdateThingResponse IOrionPro.UpdateThing(UpdateThingRequest request) {
            return base.Channel.UpdateThing(request);
        }
        
        public TOperationResultThing UpdateThing(TThingData Thing, string Token) {
            UpdateThingRequest inValue = new UpdateThingRequest();
            inValue.Thing = Thing;
            inValue.Token = Token;
            UpdateThingResponse retVal = ((IOrionPro)(this)).UpdateThing(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<UpdateThingResponse> IOrionPro.UpdateThingAsync(UpdateThingRequest request) {
            return base.Channel.UpdateThingAsync(request);
        }
        
        public System.Threading.Tasks.Task<UpdateThingResponse> UpdateThingAsync(TThingData Thing, string Token) {
            UpdateThingRequest inValue = new UpdateThingRequest();
            inValue.Thing = Thing;
            inValue.Token = Token;
            return ((IOrionPro)(this)).UpdateThingAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        AddPersonThingResponse IOrionPro.AddPersonThing(AddPersonThingRequest request) {
            return base.Channel.AddPersonThing(request);
        }
        
        public TOperationResultThing AddPersonThing(TThingData Thing, TPersonData Person, string Token) {
            AddPersonThingRequest inValue = new AddPersonThingRequest();
            inValue.Thing = Thing;
            inValue.Person = Person;
            inValue.Token = Token;
            AddPersonThingResponse retVal = ((IOrionPro)(this)).AddPersonThing(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<AddPersonThingResponse> IOrionPro.AddPersonThingAsync(AddPersonThingRequest request) {
            return base.Channel.AddPersonThingAsync(request);
        }
        
        public System.Threading.Tasks.Task<AddPersonThingResponse> AddPersonThingAsync(TThingData Thing, TPersonData Person, string Token) {
            AddPersonThingRequest inValue = new AddPersonThingRequest();
            inValue.Thing = Thing;
            inValue.Person = Person;
            inValue.Token = Token;
            return ((IOrionPro)(this)).AddPersonThingAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DeletePersonThingResponse IOrionPro.DeletePersonThing(DeletePersonThingRequest request) {
            return base.Channel.DeletePersonThing(request);
        }
        
        public TOperationResultThing DeletePersonThing(TThingData Thing, TPersonData Person, string Token) {
            DeletePersonThingRequest inValue = new DeletePersonThingRequest();
            inValue.Thing = Thing;
            inValue.Person = Person;
            inValue.Token = Token;
            DeletePersonThingResponse retVal = ((IOrionPro)(this)).DeletePersonThing(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DeletePersonThingResponse> IOrionPro.DeletePersonThingAsync(DeletePersonThingRequest request) {
            return base.Channel.DeletePersonThingAsync(request);
        }
        
        public System.Threading.Tasks.Task<DeletePersonThingResponse> DeletePersonThingAsync(TThingData Thing, TPersonData Person, string Token) {
            DeletePersonThingRequest inValue = new DeletePersonThingRequest();
            inValue.Thing = Thing;
            inValue.Person = Person;
            inValue.Token = Token;
            return ((IOrionPro)(this)).DeletePersonThingAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetPersonThingsResponse IOrionPro.GetPersonThings(GetPersonThingsRequest request) {
            return base.Channel.GetPersonThings(request);
        }
        
        public TOperationResultThings GetPersonThings(TPersonData Person, string Token) {
            GetPersonThingsRequest inValue = new GetPersonThingsRequest();
            inValue.Person = Person;
            inValue.Token = Token;
            GetPersonThingsResponse retVal = ((IOrionPro)(this)).GetPersonThings(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetPersonThingsResponse> IOrionPro.GetPersonThingsAsync(GetPersonThingsRequest request) {
            return base.Channel.GetPersonThingsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetPersonThingsResponse> GetPersonThingsAsync(TPersonData Person, string Token) {
            GetPersonThingsRequest inValue = new GetPersonThingsRequest();
            inValue.Person = Person;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetPersonThingsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetLoginTokenResponse IOrionPro.GetLoginToken(GetLoginTokenRequest request) {
            return base.Channel.GetLoginToken(request);
        }
        
        public TOperationResultString GetLoginToken(string Login, string Md5Passw) {
            GetLoginTokenRequest inValue = new GetLoginTokenRequest();
            inValue.Login = Login;
            inValue.Md5Passw = Md5Passw;
            GetLoginTokenResponse retVal = ((IOrionPro)(this)).GetLoginToken(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetLoginTokenResponse> IOrionPro.GetLoginTokenAsync(GetLoginTokenRequest request) {
            return System.Threading.Tasks.Task.Run(() => base.Channel.GetLoginToken(request)); // Mono's WCF runs a Task operation as a synchronous one returning a Task
        }
        
        public System.Threading.Tasks.Task<GetLoginTokenResponse> GetLoginTokenAsync(string Login, string Md5Passw) {
            GetLoginTokenRequest inValue = new GetLoginTokenRequest();
            inValue.Login = Login;
            inValue.Md5Passw = Md5Passw;
            return ((IOrionPro)(this)).GetLoginTokenAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ExtendTokenExpirationResponse IOrionPro.ExtendTokenExpiration(ExtendTokenExpirationRequest request) {
            return base.Channel.ExtendTokenExpiration(request);
        }
        
        public TOperationResultString ExtendTokenExpiration(string Token) {
            ExtendTokenExpirationRequest inValue = new ExtendTokenExpirationRequest();
            inValue.Token = Token;
            ExtendTokenExpirationResponse retVal = ((IOrionPro)(this)).ExtendTokenExpiration(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ExtendTokenExpirationResponse> IOrionPro.ExtendTokenExpirationAsync(ExtendTokenExpirationRequest request) {
            return base.Channel.ExtendTokenExpirationAsync(request);
        }
        
        public System.Threading.Tasks.Task<ExtendTokenExpirationResponse> ExtendTokenExpirationAsync(string Token) {
            ExtendTokenExpirationRequest inValue = new ExtendTokenExpirationRequest();
            inValue.Token = Token;
            return ((IOrionPro)(this)).ExtendTokenExpirationAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetItemsForLoginResponse IOrionPro.GetItemsForLogin(GetItemsForLoginRequest request) {
            return base.Channel.GetItemsForLogin(request);
        }
        
        public TOperationResultItems GetItemsForLogin(string Token, string Login, TItem[] Items) {
            GetItemsForLoginRequest inValue = new GetItemsForLoginRequest();
            inValue.Token = Token;
            inValue.Login = Login;
            inValue.Items = Items;
            GetItemsForLoginResponse retVal = ((IOrionPro)(this)).GetItemsForLogin(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetItemsForLoginResponse> IOrionPro.GetItemsForLoginAsync(GetItemsForLoginRequest request) {
            return base.Channel.GetItemsForLoginAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetItemsForLoginResponse> GetItemsForLoginAsync(string Token, string Login, TItem[] Items) {
            GetItemsForLoginRequest inValue = new GetItemsForLoginRequest();
            inValue.Token = Token;
            inValue.Login = Login;
            inValue.Items = Items;
            return ((IOrionPro)(this)).GetItemsForLoginAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetItemsStatesResponse IOrionPro.GetItemsStates(GetItemsStatesRequest request) {
            return base.Channel.GetItemsStates(request);
        }
        
        public TOperationResultItems GetItemsStates(string Token, TItem[] Items) {
            GetItemsStatesRequest inValue = new GetItemsStatesRequest();
            inValue.Token = Token;
            inValue.Items = Items;
            GetItemsStatesResponse retVal = ((IOrionPro)(this)).GetItemsStates(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetItemsStatesResponse> IOrionPro.GetItemsStatesAsync(GetItemsStatesRequest request) {
            return base.Channel.GetItemsStatesAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetItemsStatesResponse> GetItemsStatesAsync(string Token, TItem[] Items) {
            GetItemsStatesRequest inValue = new GetItemsStatesRequest();
            inValue.Token = Token;
            inValue.Items = Items;
            return ((IOrionPro)(this)).GetItemsStatesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ControlItemsResponse IOrionPro.ControlItems(ControlItemsRequest request) {
            return base.Channel.ControlItems(request);
        }
        
        public TOperationResultItems ControlItems(string Token, TItem[] Items, int Command, int Action, int PersonId) {
            ControlItemsRequest inValue = new ControlItemsRequest();
            inValue.Token = Token;
            inValue.Items = Items;
            inValue.Command = Command;
            inValue.Action = Action;
            inValue.PersonId = PersonId;
            ControlItemsResponse retVal = ((IOrionPro)(this)).ControlItems(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ControlItemsResponse> IOrionPro.ControlItemsAsync(ControlItemsRequest request) {
            return System.Threading.Tasks.Task.Run(() => base.Channel.ControlItems(request)); // Mono's WCF runs a Task operation as a synchronous one returning a Task
        }
        
        public System.Threading.Tasks.Task<ControlItemsResponse> ControlItemsAsync(string Token, TItem[] Items, int Command, int Action, int PersonId) {
            ControlItemsRequest inValue = new ControlItemsRequest();
            inValue.Token = Token;
            inValue.Items = Items;
            inValue.Command = Command;
            inValue.Action = Action;
            inValue.PersonId = PersonId;
            return ((IOrionPro)(this)).ControlItemsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetADCValuesResponse IOrionPro.GetADCValues(GetADCValuesRequest request) {
            return base.Channel.GetADCValues(request);
        }
        
        public TOperationResultItemADCValues GetADCValues(System.DateTime BeginTime, System.DateTime EndTime, TItem[] Items, string Token) {
            GetADCValuesRequest inValue = new GetADCValuesRequest();
            inValue.BeginTime = BeginTime;
            inValue.EndTime = EndTime;
            inValue.Items = Items;
            inValue.Token = Token;
            GetADCValuesResponse retVal = ((IOrionPro)(this)).GetADCValues(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetADCValuesResponse> IOrionPro.GetADCValuesAsync(GetADCValuesRequest request) {
            return base.Channel.GetADCValuesAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetADCValuesResponse> GetADCValuesAsync(System.DateTime BeginTime, System.DateTime EndTime, TItem[] Items, string Token) {
            GetADCValuesRequest inValue = new GetADCValuesRequest();
            inValue.BeginTime = BeginTime;
            inValue.EndTime = EndTime;
            inValue.Items = Items;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetADCValuesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetScriptsResponse IOrionPro.GetScripts(GetScriptsRequest request) {
            return base.Channel.GetScripts(request);
        }
        
        public TOperationResultScripts GetScripts(string Token) {
            GetScriptsRequest inValue = new GetScriptsRequest();
            inValue.Token = Token;
            GetScriptsResponse retVal = ((IOrionPro)(this)).GetScripts(inValue);
            return retVal.@return;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetScriptsResponse> IOrionPro.GetScriptsAsync(GetScriptsRequest request) {
            return base.Channel.GetScriptsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetScriptsResponse> GetScriptsAsync(string Token) {
            GetScriptsRequest inValue = new GetScriptsRequest();
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetScriptsAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetReaderItemsResponse IOrionPro.GetReaderItems(GetReaderItemsRequest request)
        {
            return base.Channel.GetReaderItems(request);
        }

        public TOperationResultReaderItems GetReaderItems(int ReaderId, int Offset, int Count, string Token)
        {
            GetReaderItemsRequest inValue = new GetReaderItemsRequest();
            inValue.ReaderId = ReaderId;
            inValue.Offset = Offset;
            inValue.Count = Count;
            inValue.Token = Token;
            GetReaderItemsResponse retVal = ((IOrionPro)(this)).GetReaderItems(inValue);
            return retVal.@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetReaderItemsResponse> IOrionPro.GetReaderItemsAsync(GetReaderItemsRequest request)
        {
            return base.Channel.GetReaderItemsAsync(request);
        }

        public System.Threading.Tasks.Task<GetReaderItemsResponse> GetReaderItemsAsync(int ReaderId, int Offset, int Count, string Token)
        {
            GetReaderItemsRequest inValue = new GetReaderItemsRequest();
            inValue.ReaderId = ReaderId;
            inValue.Offset = Offset;
            inValue.Count = Count;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetReaderItemsAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetReaderItemsCountResponse IOrionPro.GetReaderItemsCount(GetReaderItemsCountRequest request)
        {
            return base.Channel.GetReaderItemsCount(request);
        }

        public TOperationResultInt GetReaderItemsCount(int ReaderId, string Token)
        {
            GetReaderItemsCountRequest inValue = new GetReaderItemsCountRequest();
            inValue.ReaderId = ReaderId;
            inValue.Token = Token;
            GetReaderItemsCountResponse retVal = ((IOrionPro)(this)).GetReaderItemsCount(inValue);
            return retVal.@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetReaderItemsCountResponse> IOrionPro.GetReaderItemsCountAsync(GetReaderItemsCountRequest request)
        {
            return base.Channel.GetReaderItemsCountAsync(request);
        }

        public System.Threading.Tasks.Task<GetReaderItemsCountResponse> GetReaderItemsCountAsync(int ReaderId, string Token)
        {
            GetReaderItemsCountRequest inValue = new GetReaderItemsCountRequest();
            inValue.ReaderId = ReaderId;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetReaderItemsCountAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetRecognitionChannelsResponse IOrionPro.GetRecognitionChannels(GetRecognitionChannelsRequest request)
        {
            return base.Channel.GetRecognitionChannels(request);
        }

        public TOperationResultRecognitionChannels GetRecognitionChannels(int Offset, int Count, string Token)
        {
            GetRecognitionChannelsRequest inValue = new GetRecognitionChannelsRequest();
            inValue.Offset = Offset;
            inValue.Count = Count;
            inValue.Token = Token;
            GetRecognitionChannelsResponse retVal = ((IOrionPro)(this)).GetRecognitionChannels(inValue);
            return retVal.@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetRecognitionChannelsResponse> IOrionPro.GetRecognitionChannelsAsync(GetRecognitionChannelsRequest request)
        {
            return base.Channel.GetRecognitionChannelsAsync(request);
        }

        public System.Threading.Tasks.Task<GetRecognitionChannelsResponse> GetRecognitionChannelsAsync(int Offset, int Count, string Token)
        {
            GetRecognitionChannelsRequest inValue = new GetRecognitionChannelsRequest();
            inValue.Offset = Offset;
            inValue.Count = Count;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetRecognitionChannelsAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetRecognitionChannelsCountResponse IOrionPro.GetRecognitionChannelsCount(GetRecognitionChannelsCountRequest request)
        {
            return base.Channel.GetRecognitionChannelsCount(request);
        }

        public TOperationResultInt GetRecognitionChannelsCount(string Token)
        {
            GetRecognitionChannelsCountRequest inValue = new GetRecognitionChannelsCountRequest();
            inValue.Token = Token;
            GetRecognitionChannelsCountResponse retVal = ((IOrionPro)(this)).GetRecognitionChannelsCount(inValue);
            return retVal.@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetRecognitionChannelsCountResponse> IOrionPro.GetRecognitionChannelsCountAsync(GetRecognitionChannelsCountRequest request)
        {
            return base.Channel.GetRecognitionChannelsCountAsync(request);
        }

        public System.Threading.Tasks.Task<GetRecognitionChannelsCountResponse> GetRecognitionChannelsCountAsync(string Token)
        {
            GetRecognitionChannelsCountRequest inValue = new GetRecognitionChannelsCountRequest();
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetRecognitionChannelsCountAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetRecognitionChannelByIdResponse IOrionPro.GetRecognitionChannelById(GetRecognitionChannelByIdRequest request)
        {
            return base.Channel.GetRecognitionChannelById(request);
        }

        public TOperationResultRecognitionChannel GetRecognitionChannelById(int Id, string Token)
        {
            GetRecognitionChannelByIdRequest inValue = new GetRecognitionChannelByIdRequest();
            inValue.Id = Id;
            inValue.Token = Token;
            GetRecognitionChannelByIdResponse retVal = ((IOrionPro)(this)).GetRecognitionChannelById(inValue);
            return retVal.@return;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetRecognitionChannelByIdResponse> IOrionPro.GetRecognitionChannelByIdAsync(GetRecognitionChannelByIdRequest request)
        {
            return base.Channel.GetRecognitionChannelByIdAsync(request);
        }

        public System.Threading.Tasks.Task<GetRecognitionChannelByIdResponse> GetRecognitionChannelByIdAsync(int Id, string Token)
        {
            GetRecognitionChannelByIdRequest inValue = new GetRecognitionChannelByIdRequest();
            inValue.Id = Id;
            inValue.Token = Token;
            return ((IOrionPro)(this)).GetRecognitionChannelByIdAsync(inValue);
        }
    }
}
