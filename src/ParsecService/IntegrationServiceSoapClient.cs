#pragma warning disable 1591

namespace ParsecService {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class IntegrationServiceSoapClient : System.ServiceModel.ClientBase<ParsecService.IntegrationServiceSoap>, ParsecService.IntegrationServiceSoap {
        
        public IntegrationServiceSoapClient() {
        }
        
        public IntegrationServiceSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public IntegrationServiceSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public IntegrationServiceSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public IntegrationServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetVersionResponse ParsecService.IntegrationServiceSoap.GetVersion(ParsecService.GetVersionRequest request) {
            return base.Channel.GetVersion(request);
        }
        
        public string GetVersion() {
            ParsecService.GetVersionRequest inValue = new ParsecService.GetVersionRequest();
            inValue.Body = new ParsecService.GetVersionRequestBody();
            ParsecService.GetVersionResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetVersion(inValue);
            return retVal.Body.GetVersionResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetVersionResponse> ParsecService.IntegrationServiceSoap.GetVersionAsync(ParsecService.GetVersionRequest request) {
            return base.Channel.GetVersionAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetVersionResponse> GetVersionAsync() {
            ParsecService.GetVersionRequest inValue = new ParsecService.GetVersionRequest();
            inValue.Body = new ParsecService.GetVersionRequestBody();
            return ((ParsecService.IntegrationServiceSoap)(this)).GetVersionAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.OpenSessionResponse ParsecService.IntegrationServiceSoap.OpenSession(ParsecService.OpenSessionRequest request) {
            return base.Channel.OpenSession(request);
        }
        
        public ParsecService.SessionResult OpenSession(string domain, string userName, string password) {
            ParsecService.OpenSessionRequest inValue = new ParsecService.OpenSessionRequest();
            inValue.Body = new ParsecService.OpenSessionRequestBody();
            inValue.Body.domain = domain;
            inValue.Body.userName = userName;
            inValue.Body.password = password;
            ParsecService.OpenSessionResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).OpenSession(inValue);
            return retVal.Body.OpenSessionResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.OpenSessionResponse> ParsecService.IntegrationServiceSoap.OpenSessionAsync(ParsecService.OpenSessionRequest request) {
            return System.Threading.Tasks.Task.Run(() => base.Channel.OpenSession(request)); // Mono's WCF runs a Task operation as a synchronous one returning a Task
        }
        
        public System.Threading.Tasks.Task<ParsecService.OpenSessionResponse> OpenSessionAsync(string domain, string userName, string password) {
            ParsecService.OpenSessionRequest inValue = new ParsecService.OpenSessionRequest();
            inValue.Body = new ParsecService.OpenSessionRequestBody();
            inValue.Body.domain = domain;
            inValue.Body.userName = userName;
            inValue.Body.password = password;
            return ((ParsecService.IntegrationServiceSoap)(this)).OpenSessionAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.OpenSessionWithInLocaleResponse ParsecService.IntegrationServiceSoap.OpenSessionWithInLocale(ParsecService.OpenSessionWithInLocaleRequest request) {
            return base.Channel.OpenSessionWithInLocale(request);
        }
        
        public ParsecService.SessionResult OpenSessionWithInLocale(string domain, string userName, string password, string locale) {
            ParsecService.OpenSessionWithInLocaleRequest inValue = new ParsecService.OpenSessionWithInLocaleRequest();
            inValue.Body = new ParsecService.OpenSessionWithInLocaleRequestBody();
            inValue.Body.domain = domain;
            inValue.Body.userName = userName;
            inValue.Body.password = password;
            inValue.Body.locale = locale;
            ParsecService.OpenSessionWithInLocaleResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).OpenSessionWithInLocale(inValue);
            return retVal.Body.OpenSessionWithInLocaleResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.OpenSessionWithInLocaleResponse> ParsecService.IntegrationServiceSoap.OpenSessionWithInLocaleAsync(ParsecService.OpenSessionWithInLocaleRequest request) {
            return base.Channel.OpenSessionWithInLocaleAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.OpenSessionWithInLocaleResponse> OpenSessionWithInLocaleAsync(string domain, string userName, string password, string locale) {
            ParsecService.OpenSessionWithInLocaleRequest inValue = new ParsecService.OpenSessionWithInLocaleRequest();
            inValue.Body = new ParsecService.OpenSessionWithInLocaleRequestBody();
            inValue.Body.domain = domain;
            inValue.Body.userName = userName;
            inValue.Body.password = password;
            inValue.Body.locale = locale;
            return ((ParsecService.IntegrationServiceSoap)(this)).OpenSessionWithInLocaleAsync(inValue);
        }
        
        public int ContinueSession(System.Guid sessionID) {
            return base.Channel.ContinueSession(sessionID);
        }
        
        public System.Threading.Tasks.Task<int> ContinueSessionAsync(System.Guid sessionID) {
            return base.Channel.ContinueSessionAsync(sessionID);
        }
        
        public void CloseSession(System.Guid sessionID) {
            base.Channel.CloseSession(sessionID);
        }
        
        public System.Threading.Tasks.Task CloseSessionAsync(System.Guid sessionID) {
            return base.Channel.CloseSessionAsync(sessionID);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetOrgUnitResponse ParsecService.IntegrationServiceSoap.GetOrgUnit(ParsecService.GetOrgUnitRequest request) {
            return base.Channel.GetOrgUnit(request);
        }
        
        public ParsecService.OrgUnit GetOrgUnit(System.Guid sessionID, System.Guid orgUnitID) {
            ParsecService.GetOrgUnitRequest inValue = new ParsecService.GetOrgUnitRequest();
            inValue.Body = new ParsecService.GetOrgUnitRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.orgUnitID = orgUnitID;
            ParsecService.GetOrgUnitResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetOrgUnit(inValue);
            return retVal.Body.GetOrgUnitResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetOrgUnitResponse> ParsecService.IntegrationServiceSoap.GetOrgUnitAsync(ParsecService.GetOrgUnitRequest request) {
            return System.Threading.Tasks.Task.Run(() => base.Channel.GetOrgUnit(request)); // Mono's WCF runs a Task operation as a synchronous one returning a Task
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetOrgUnitResponse> GetOrgUnitAsync(System.Guid sessionID, System.Guid orgUnitID) {
            ParsecService.GetOrgUnitRequest inValue = new ParsecService.GetOrgUnitRequest();
            inValue.Body = new ParsecService.GetOrgUnitRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.orgUnitID = orgUnitID;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetOrgUnitAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetOrgUnitSubItemsResponse ParsecService.IntegrationServiceSoap.GetOrgUnitSubItems(ParsecService.GetOrgUnitSubItemsRequest request) {
            return base.Channel.GetOrgUnitSubItems(request);
        }
        
        public ParsecService.BaseObject[] GetOrgUnitSubItems(System.Guid sessionID, System.Guid orgUnitID) {
            ParsecService.GetOrgUnitSubItemsRequest inValue = new ParsecService.GetOrgUnitSubItemsRequest();
            inValue.Body = new ParsecService.GetOrgUnitSubItemsRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.orgUnitID = orgUnitID;
            ParsecService.GetOrgUnitSubItemsResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetOrgUnitSubItems(inValue);
            return retVal.Body.GetOrgUnitSubItemsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetOrgUnitSubItemsResponse> ParsecService.IntegrationServiceSoap.GetOrgUnitSubItemsAsync(ParsecService.GetOrgUnitSubItemsRequest request) {
            return base.Channel.GetOrgUnitSubItemsAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetOrgUnitSubItemsResponse> GetOrgUnitSubItemsAsync(System.Guid sessionID, System.Guid orgUnitID) {
            ParsecService.GetOrgUnitSubItemsRequest inValue = new ParsecService.GetOrgUnitSubItemsRequest();
            inValue.Body = new ParsecService.GetOrgUnitSubItemsRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.orgUnitID = orgUnitID;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetOrgUnitSubItemsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetOrgUnitsHierarhyResponse ParsecService.IntegrationServiceSoap.GetOrgUnitsHierarhy(ParsecService.GetOrgUnitsHierarhyRequest request) {
            return base.Channel.GetOrgUnitsHierarhy(request);
        }
        
        public ParsecService.OrgUnit[] GetOrgUnitsHierarhy(System.Guid sessionID) {
            ParsecService.GetOrgUnitsHierarhyRequest inValue = new ParsecService.GetOrgUnitsHierarhyRequest();
            inValue.Body = new ParsecService.GetOrgUnitsHierarhyRequestBody();
            inValue.Body.sessionID = sessionID;
            ParsecService.GetOrgUnitsHierarhyResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetOrgUnitsHierarhy(inValue);
            return retVal.Body.GetOrgUnitsHierarhyResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetOrgUnitsHierarhyResponse> ParsecService.IntegrationServiceSoap.GetOrgUnitsHierarhyAsync(ParsecService.GetOrgUnitsHierarhyRequest request) {
            return System.Threading.Tasks.Task.Run(() => base.Channel.GetOrgUnitsHierarhy(request)); // Mono's WCF runs a Task operation as a synchronous one returning a Task
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetOrgUnitsHierarhyResponse> GetOrgUnitsHierarhyAsync(System.Guid sessionID) {
            ParsecService.GetOrgUnitsHierarhyRequest inValue = new ParsecService.GetOrgUnitsHierarhyRequest();
            inValue.Body = new ParsecService.GetOrgUnitsHierarhyRequestBody();
            inValue.Body.sessionID = sessionID;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetOrgUnitsHierarhyAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetOrgUnitsHierarhyWithPersonsResponse ParsecService.IntegrationServiceSoap.GetOrgUnitsHierarhyWithPersons(ParsecService.GetOrgUnitsHierarhyWithPersonsRequest request) {
            return base.Channel.GetOrgUnitsHierarhyWithPersons(request);
        }
        
        public ParsecService.BaseObject[] GetOrgUnitsHierarhyWithPersons(System.Guid sessionID) {
            ParsecService.GetOrgUnitsHierarhyWithPersonsRequest inValue = new ParsecService.GetOrgUnitsHierarhyWithPersonsRequest();
            inValue.Body = new ParsecService.GetOrgUnitsHierarhyWithPersonsRequestBody();
            inValue.Body.sessionID = sessionID;
            ParsecService.GetOrgUnitsHierarhyWithPersonsResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetOrgUnitsHierarhyWithPersons(inValue);
            return retVal.Body.GetOrgUnitsHierarhyWithPersonsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetOrgUnitsHierarhyWithPersonsResponse> ParsecService.IntegrationServiceSoap.GetOrgUnitsHierarhyWithPersonsAsync(ParsecService.GetOrgUnitsHierarhyWithPersonsRequest request) {
            return System.Threading.Tasks.Task.Run(() => base.Channel.GetOrgUnitsHierarhyWithPersons(request)); // Mono's WCF runs a Task operation as a synchronous one returning a Task
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetOrgUnitsHierarhyWithPersonsResponse> GetOrgUnitsHierarhyWithPersonsAsync(System.Guid sessionID) {
            ParsecService.GetOrgUnitsHierarhyWithPersonsRequest inValue = new ParsecService.GetOrgUnitsHierarhyWithPersonsRequest();
            inValue.Body = new ParsecService.GetOrgUnitsHierarhyWithPersonsRequestBody();
            inValue.Body.sessionID = sessionID;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetOrgUnitsHierarhyWithPersonsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetOrgUnitsHierarhyWithVisitorsResponse ParsecService.IntegrationServiceSoap.GetOrgUnitsHierarhyWithVisitors(ParsecService.GetOrgUnitsHierarhyWithVisitorsRequest request) {
            return base.Channel.GetOrgUnitsHierarhyWithVisitors(request);
        }
        
        public ParsecService.BaseObject[] GetOrgUnitsHierarhyWithVisitors(System.Guid sessionID) {
            ParsecService.GetOrgUnitsHierarhyWithVisitorsRequest inValue = new ParsecService.GetOrgUnitsHierarhyWithVisitorsRequest();
            inValue.Body = new ParsecService.GetOrgUnitsHierarhyWithVisitorsRequestBody();
            inValue.Body.sessionID = sessionID;
            ParsecService.GetOrgUnitsHierarhyWithVisitorsResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetOrgUnitsHierarhyWithVisitors(inValue);
            return retVal.Body.GetOrgUnitsHierarhyWithVisitorsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetOrgUnitsHierarhyWithVisitorsResponse> ParsecService.IntegrationServiceSoap.GetOrgUnitsHierarhyWithVisitorsAsync(ParsecService.GetOrgUnitsHierarhyWithVisitorsRequest request) {
            return base.Channel.GetOrgUnitsHierarhyWithVisitorsAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetOrgUnitsHierarhyWithVisitorsResponse> GetOrgUnitsHierarhyWithVisitorsAsync(System.Guid sessionID) {
            ParsecService.GetOrgUnitsHierarhyWithVisitorsRequest inValue = new ParsecService.GetOrgUnitsHierarhyWithVisitorsRequest();
            inValue.Body = new ParsecService.GetOrgUnitsHierarhyWithVisitorsRequestBody();
            inValue.Body.sessionID = sessionID;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetOrgUnitsHierarhyWithVisitorsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetOrgUnitsHierarhyWithVehicleResponse ParsecService.IntegrationServiceSoap.GetOrgUnitsHierarhyWithVehicle(ParsecService.GetOrgUnitsHierarhyWithVehicleRequest request) {
            return base.Channel.GetOrgUnitsHierarhyWithVehicle(request);
        }
        
        public ParsecService.BaseObject[] GetOrgUnitsHierarhyWithVehicle(System.Guid sessionID) {
            ParsecService.GetOrgUnitsHierarhyWithVehicleRequest inValue = new ParsecService.GetOrgUnitsHierarhyWithVehicleRequest();
            inValue.Body = new ParsecService.GetOrgUnitsHierarhyWithVehicleRequestBody();
            inValue.Body.sessionID = sessionID;
            ParsecService.GetOrgUnitsHierarhyWithVehicleResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetOrgUnitsHierarhyWithVehicle(inValue);
            return retVal.Body.GetOrgUnitsHierarhyWithVehicleResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetOrgUnitsHierarhyWithVehicleResponse> ParsecService.IntegrationServiceSoap.GetOrgUnitsHierarhyWithVehicleAsync(ParsecService.GetOrgUnitsHierarhyWithVehicleRequest request) {
            return base.Channel.GetOrgUnitsHierarhyWithVehicleAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetOrgUnitsHierarhyWithVehicleResponse> GetOrgUnitsHierarhyWithVehicleAsync(System.Guid sessionID) {
            ParsecService.GetOrgUnitsHierarhyWithVehicleRequest inValue = new ParsecService.GetOrgUnitsHierarhyWithVehicleRequest();
            inValue.Body = new ParsecService.GetOrgUnitsHierarhyWithVehicleRequestBody();
            inValue.Body.sessionID = sessionID;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetOrgUnitsHierarhyWithVehicleAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetOrgUnitSubItemsHierarhyWithPersonsResponse ParsecService.IntegrationServiceSoap.GetOrgUnitSubItemsHierarhyWithPersons(ParsecService.GetOrgUnitSubItemsHierarhyWithPersonsRequest request) {
            return base.Channel.GetOrgUnitSubItemsHierarhyWithPersons(request);
        }
        
        public ParsecService.BaseObject[] GetOrgUnitSubItemsHierarhyWithPersons(System.Guid sessionID, System.Guid orgUnitID) {
            ParsecService.GetOrgUnitSubItemsHierarhyWithPersonsRequest inValue = new ParsecService.GetOrgUnitSubItemsHierarhyWithPersonsRequest();
            inValue.Body = new ParsecService.GetOrgUnitSubItemsHierarhyWithPersonsRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.orgUnitID = orgUnitID;
            ParsecService.GetOrgUnitSubItemsHierarhyWithPersonsResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetOrgUnitSubItemsHierarhyWithPersons(inValue);
            return retVal.Body.GetOrgUnitSubItemsHierarhyWithPersonsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetOrgUnitSubItemsHierarhyWithPersonsResponse> ParsecService.IntegrationServiceSoap.GetOrgUnitSubItemsHierarhyWithPersonsAsync(ParsecService.GetOrgUnitSubItemsHierarhyWithPersonsRequest request) {
            return base.Channel.GetOrgUnitSubItemsHierarhyWithPersonsAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetOrgUnitSubItemsHierarhyWithPersonsResponse> GetOrgUnitSubItemsHierarhyWithPersonsAsync(System.Guid sessionID, System.Guid orgUnitID) {
            ParsecService.GetOrgUnitSubItemsHierarhyWithPersonsRequest inValue = new ParsecService.GetOrgUnitSubItemsHierarhyWithPersonsRequest();
            inValue.Body = new ParsecService.GetOrgUnitSubItemsHierarhyWithPersonsRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.orgUnitID = orgUnitID;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetOrgUnitSubItemsHierarhyWithPersonsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetOrgUnitSubItemsHierarhyWithVisitorsResponse ParsecService.IntegrationServiceSoap.GetOrgUnitSubItemsHierarhyWithVisitors(ParsecService.GetOrgUnitSubItemsHierarhyWithVisitorsRequest request) {
            return base.Channel.GetOrgUnitSubItemsHierarhyWithVisitors(request);
        }
        
        public ParsecService.BaseObject[] GetOrgUnitSubItemsHierarhyWithVisitors(System.Guid sessionID, System.Guid orgUnitID) {
            ParsecService.GetOrgUnitSubItemsHierarhyWithVisitorsRequest inValue = new ParsecService.GetOrgUnitSubItemsHierarhyWithVisitorsRequest();
            inValue.Body = new ParsecService.GetOrgUnitSubItemsHierarhyWithVisitorsRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.orgUnitID = orgUnitID;
            ParsecService.GetOrgUnitSubItemsHierarhyWithVisitorsResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetOrgUnitSubItemsHierarhyWithVisitors(inValue);
            return retVal.Body.GetOrgUnitSubItemsHierarhyWithVisitorsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetOrgUnitSubItemsHierarhyWithVisitorsResponse> ParsecService.IntegrationServiceSoap.GetOrgUnitSubItemsHierarhyWithVisitorsAsync(ParsecService.GetOrgUnitSubItemsHierarhyWithVisitorsRequest request) {
            return base.Channel.GetOrgUnitSubItemsHierarhyWithVisitorsAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetOrgUnitSubItemsHierarhyWithVisitorsResponse> GetOrgUnitSubItemsHierarhyWithVisitorsAsync(System.Guid sessionID, System.Guid orgUnitID) {
            ParsecService.GetOrgUnitSubItemsHierarhyWithVisitorsRequest inValue = new ParsecService.GetOrgUnitSubItemsHierarhyWithVisitorsRequest();
            inValue.Body = new ParsecService.GetOrgUnitSubItemsHierarhyWithVisitorsRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.orgUnitID = orgUnitID;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetOrgUnitSubItemsHierarhyWithVisitorsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetOrgUnitSubItemsHierarhyWithVehicleResponse ParsecService.IntegrationServiceSoap.GetOrgUnitSubItemsHierarhyWithVehicle(ParsecService.GetOrgUnitSubItemsHierarhyWithVehicleRequest request) {
            return base.Channel.GetOrgUnitSubItemsHierarhyWithVehicle(request);
        }
        
        public ParsecService.BaseObject[] GetOrgUnitSubItemsHierarhyWithVehicle(System.Guid sessionID, System.Guid orgUnitID) {
            ParsecService.GetOrgUnitSubItemsHierarhyWithVehicleRequest inValue = new ParsecService.GetOrgUnitSubItemsHierarhyWithVehicleRequest();
            inValue.Body = new ParsecService.GetOrgUnitSubItemsHierarhyWithVehicleRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.orgUnitID = orgUnitID;
            ParsecService.GetOrgUnitSubItemsHierarhyWithVehicleResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetOrgUnitSubItemsHierarhyWithVehicle(inValue);
            return retVal.Body.GetOrgUnitSubItemsHierarhyWithVehicleResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetOrgUnitSubItemsHierarhyWithVehicleResponse> ParsecService.IntegrationServiceSoap.GetOrgUnitSubItemsHierarhyWithVehicleAsync(ParsecService.GetOrgUnitSubItemsHierarhyWithVehicleRequest request) {
            return base.Channel.GetOrgUnitSubItemsHierarhyWithVehicleAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetOrgUnitSubItemsHierarhyWithVehicleResponse> GetOrgUnitSubItemsHierarhyWithVehicleAsync(System.Guid sessionID, System.Guid orgUnitID) {
            ParsecService.GetOrgUnitSubItemsHierarhyWithVehicleRequest inValue = new ParsecService.GetOrgUnitSubItemsHierarhyWithVehicleRequest();
            inValue.Body = new ParsecService.GetOrgUnitSubItemsHierarhyWithVehicleRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.orgUnitID = orgUnitID;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetOrgUnitSubItemsHierarhyWithVehicleAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetPersonResponse ParsecService.IntegrationServiceSoap.GetPerson(ParsecService.GetPersonRequest request) {
            return base.Channel.GetPerson(request);
        }
        
        public ParsecService.PersonWithPhoto GetPerson(System.Guid sessionID, System.Guid personID) {
            ParsecService.GetPersonRequest inValue = new ParsecService.GetPersonRequest();
            inValue.Body = new ParsecService.GetPersonRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.personID = personID;
            ParsecService.GetPersonResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetPerson(inValue);
            return retVal.Body.GetPersonResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetPersonResponse> ParsecService.IntegrationServiceSoap.GetPersonAsync(ParsecService.GetPersonRequest request) {
            return System.Threading.Tasks.Task.Run(() => base.Channel.GetPerson(request)); // Mono's WCF runs a Task operation as a synchronous one returning a Task
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetPersonResponse> GetPersonAsync(System.Guid sessionID, System.Guid personID) {
            ParsecService.GetPersonRequest inValue = new ParsecService.GetPersonRequest();
            inValue.Body = new ParsecService.GetPersonRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.personID = personID;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetPersonAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetPersonIdentifiersResponse ParsecService.IntegrationServiceSoap.GetPersonIdentifiers(ParsecService.GetPersonIdentifiersRequest request) {
            return base.Channel.GetPersonIdentifiers(request);
        }
        
        public ParsecService.Identifier[] GetPersonIdentifiers(System.Guid sessionID, System.Guid personID) {
            ParsecService.GetPersonIdentifiersRequest inValue = new ParsecService.GetPersonIdentifiersRequest();
            inValue.Body = new ParsecService.GetPersonIdentifiersRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.personID = personID;
            ParsecService.GetPersonIdentifiersResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetPersonIdentifiers(inValue);
            return retVal.Body.GetPersonIdentifiersResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetPersonIdentifiersResponse> ParsecService.IntegrationServiceSoap.GetPersonIdentifiersAsync(ParsecService.GetPersonIdentifiersRequest request) {
            return base.Channel.GetPersonIdentifiersAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetPersonIdentifiersResponse> GetPersonIdentifiersAsync(System.Guid sessionID, System.Guid personID) {
            ParsecService.GetPersonIdentifiersRequest inValue = new ParsecService.GetPersonIdentifiersRequest();
            inValue.Body = new ParsecService.GetPersonIdentifiersRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.personID = personID;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetPersonIdentifiersAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.CreatePersonResponse ParsecService.IntegrationServiceSoap.CreatePerson(ParsecService.CreatePersonRequest request) {
            return base.Channel.CreatePerson(request);
        }
        
        public ParsecService.GuidResult CreatePerson(System.Guid sessionID, ParsecService.Person person) {
            ParsecService.CreatePersonRequest inValue = new ParsecService.CreatePersonRequest();
            inValue.Body = new ParsecService.CreatePersonRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.person = person;
            ParsecService.CreatePersonResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).CreatePerson(inValue);
            return retVal.Body.CreatePersonResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.CreatePersonResponse> ParsecService.IntegrationServiceSoap.CreatePersonAsync(ParsecService.CreatePersonRequest request) {
            return base.Channel.CreatePersonAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.CreatePersonResponse> CreatePersonAsync(System.Guid sessionID, ParsecService.Person person) {
            ParsecService.CreatePersonRequest inValue = new ParsecService.CreatePersonRequest();
            inValue.Body = new ParsecService.CreatePersonRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.person = person;
            return ((ParsecService.IntegrationServiceSoap)(this)).CreatePersonAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.CreateVisitorResponse ParsecService.IntegrationServiceSoap.CreateVisitor(ParsecService.CreateVisitorRequest request) {
            return base.Channel.CreateVisitor(request);
        }
        
        public ParsecService.GuidResult CreateVisitor(System.Guid sessionID, ParsecService.Person person) {
            ParsecService.CreateVisitorRequest inValue = new ParsecService.CreateVisitorRequest();
            inValue.Body = new ParsecService.CreateVisitorRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.person = person;
            ParsecService.CreateVisitorResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).CreateVisitor(inValue);
            return retVal.Body.CreateVisitorResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.CreateVisitorResponse> ParsecService.IntegrationServiceSoap.CreateVisitorAsync(ParsecService.CreateVisitorRequest request) {
            return base.Channel.CreateVisitorAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.CreateVisitorResponse> CreateVisitorAsync(System.Guid sessionID, ParsecService.Person person) {
            ParsecService.CreateVisitorRequest inValue = new ParsecService.CreateVisitorRequest();
            inValue.Body = new ParsecService.CreateVisitorRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.person = person;
            return ((ParsecService.IntegrationServiceSoap)(this)).CreateVisitorAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.CreateVehicleResponse ParsecService.IntegrationServiceSoap.CreateVehicle(ParsecService.CreateVehicleRequest request) {
            return base.Channel.CreateVehicle(request);
        }
        
        public ParsecService.GuidResult CreateVehicle(System.Guid sessionID, ParsecService.Person person) {
            ParsecService.CreateVehicleRequest inValue = new ParsecService.CreateVehicleRequest();
            inValue.Body = new ParsecService.CreateVehicleRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.person = person;
            ParsecService.CreateVehicleResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).CreateVehicle(inValue);
            return retVal.Body.CreateVehicleResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.CreateVehicleResponse> ParsecService.IntegrationServiceSoap.CreateVehicleAsync(ParsecService.CreateVehicleRequest request) {
            return base.Channel.CreateVehicleAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.CreateVehicleResponse> CreateVehicleAsync(System.Guid sessionID, ParsecService.Person person) {
            ParsecService.CreateVehicleRequest inValue = new ParsecService.CreateVehicleRequest();
            inValue.Body = new ParsecService.CreateVehicleRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.person = person;
            return ((ParsecService.IntegrationServiceSoap)(this)).CreateVehicleAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.OpenPersonEditingSessionResponse ParsecService.IntegrationServiceSoap.OpenPersonEditingSession(ParsecService.OpenPersonEditingSessionRequest request) {
            return base.Channel.OpenPersonEditingSession(request);
        }
        
        public ParsecService.GuidResult OpenPersonEditingSession(System.Guid sessionID, System.Guid personID) {
            ParsecService.OpenPersonEditingSessionRequest inValue = new ParsecService.OpenPersonEditingSessionRequest();
            inValue.Body = new ParsecService.OpenPersonEditingSessionRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.personID = personID;
            ParsecService.OpenPersonEditingSessionResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).OpenPersonEditingSession(inValue);
            return retVal.Body.OpenPersonEditingSessionResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.OpenPersonEditingSessionResponse> ParsecService.IntegrationServiceSoap.OpenPersonEditingSessionAsync(ParsecService.OpenPersonEditingSessionRequest request) {
            return base.Channel.OpenPersonEditingSessionAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.OpenPersonEditingSessionResponse> OpenPersonEditingSessionAsync(System.Guid sessionID, System.Guid personID) {
            ParsecService.OpenPersonEditingSessionRequest inValue = new ParsecService.OpenPersonEditingSessionRequest();
            inValue.Body = new ParsecService.OpenPersonEditingSessionRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.personID = personID;
            return ((ParsecService.IntegrationServiceSoap)(this)).OpenPersonEditingSessionAsync(inValue);
        }
        
        public void ClosePersonEditingSession(System.Guid personEditSessionID) {
            base.Channel.ClosePersonEditingSession(personEditSessionID);
        }
        
        public System.Threading.Tasks.Task ClosePersonEditingSessionAsync(System.Guid personEditSessionID) {
            return base.Channel.ClosePersonEditingSessionAsync(personEditSessionID);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.SavePersonResponse ParsecService.IntegrationServiceSoap.SavePerson(ParsecService.SavePersonRequest request) {
            return base.Channel.SavePerson(request);
        }
        
        public ParsecService.BaseResult SavePerson(System.Guid personEditSessionID, ParsecService.BasePerson person) {
            ParsecService.SavePersonRequest inValue = new ParsecService.SavePersonRequest();
            inValue.Body = new ParsecService.SavePersonRequestBody();
            inValue.Body.personEditSessionID = personEditSessionID;
            inValue.Body.person = person;
            ParsecService.SavePersonResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).SavePerson(inValue);
            return retVal.Body.SavePersonResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.SavePersonResponse> ParsecService.IntegrationServiceSoap.SavePersonAsync(ParsecService.SavePersonRequest request) {
            return base.Channel.SavePersonAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.SavePersonResponse> SavePersonAsync(System.Guid personEditSessionID, ParsecService.BasePerson person) {
            ParsecService.SavePersonRequest inValue = new ParsecService.SavePersonRequest();
            inValue.Body = new ParsecService.SavePersonRequestBody();
            inValue.Body.personEditSessionID = personEditSessionID;
            inValue.Body.person = person;
            return ((ParsecService.IntegrationServiceSoap)(this)).SavePersonAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.SetPersonPhotoResponse ParsecService.IntegrationServiceSoap.SetPersonPhoto(ParsecService.SetPersonPhotoRequest request) {
            return base.Channel.SetPersonPhoto(request);
        }
        
        public ParsecService.BaseResult SetPersonPhoto(System.Guid personEditSessionID, byte[] photoByteArray) {
            ParsecService.SetPersonPhotoRequest inValue = new ParsecService.SetPersonPhotoRequest();
            inValue.Body = new ParsecService.SetPersonPhotoRequestBody();
            inValue.Body.personEditSessionID = personEditSessionID;
            inValue.Body.photoByteArray = photoByteArray;
            ParsecService.SetPersonPhotoResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).SetPersonPhoto(inValue);
            return retVal.Body.SetPersonPhotoResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.SetPersonPhotoResponse> ParsecService.IntegrationServiceSoap.SetPersonPhotoAsync(ParsecService.SetPersonPhotoRequest request) {
            return base.Channel.SetPersonPhotoAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.SetPersonPhotoResponse> SetPersonPhotoAsync(System.Guid personEditSessionID, byte[] photoByteArray) {
            ParsecService.SetPersonPhotoRequest inValue = new ParsecService.SetPersonPhotoRequest();
            inValue.Body = new ParsecService.SetPersonPhotoRequestBody();
            inValue.Body.personEditSessionID = personEditSessionID;
            inValue.Body.photoByteArray = photoByteArray;
            return ((ParsecService.IntegrationServiceSoap)(this)).SetPersonPhotoAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.SetPersonOrgUnitResponse ParsecService.IntegrationServiceSoap.SetPersonOrgUnit(ParsecService.SetPersonOrgUnitRequest request) {
            return base.Channel.SetPersonOrgUnit(request);
        }
        
        public ParsecService.BaseResult SetPersonOrgUnit(System.Guid personEditSessionID, System.Guid orgUnitID) {
            ParsecService.SetPersonOrgUnitRequest inValue = new ParsecService.SetPersonOrgUnitRequest();
            inValue.Body = new ParsecService.SetPersonOrgUnitRequestBody();
            inValue.Body.personEditSessionID = personEditSessionID;
            inValue.Body.orgUnitID = orgUnitID;
            ParsecService.SetPersonOrgUnitResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).SetPersonOrgUnit(inValue);
            return retVal.Body.SetPersonOrgUnitResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.SetPersonOrgUnitResponse> ParsecService.IntegrationServiceSoap.SetPersonOrgUnitAsync(ParsecService.SetPersonOrgUnitRequest request) {
            return base.Channel.SetPersonOrgUnitAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.SetPersonOrgUnitResponse> SetPersonOrgUnitAsync(System.Guid personEditSessionID, System.Guid orgUnitID) {
            ParsecService.SetPersonOrgUnitRequest inValue = new ParsecService.SetPersonOrgUnitRequest();
            inValue.Body = new ParsecService.SetPersonOrgUnitRequestBody();
            inValue.Body.personEditSessionID = personEditSessionID;
            inValue.Body.orgUnitID = orgUnitID;
            return ((ParsecService.IntegrationServiceSoap)(this)).SetPersonOrgUnitAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.DeletePersonResponse ParsecService.IntegrationServiceSoap.DeletePerson(ParsecService.DeletePersonRequest request) {
            return base.Channel.DeletePerson(request);
        }
        
        public ParsecService.BaseResult DeletePerson(System.Guid sessionID, System.Guid personID) {
            ParsecService.DeletePersonRequest inValue = new ParsecService.DeletePersonRequest();
            inValue.Body = new ParsecService.DeletePersonRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.personID = personID;
            ParsecService.DeletePersonResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).DeletePerson(inValue);
            return retVal.Body.DeletePersonResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.DeletePersonResponse> ParsecService.IntegrationServiceSoap.DeletePersonAsync(ParsecService.DeletePersonRequest request) {
            return base.Channel.DeletePersonAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.DeletePersonResponse> DeletePersonAsync(System.Guid sessionID, System.Guid personID) {
            ParsecService.DeletePersonRequest inValue = new ParsecService.DeletePersonRequest();
            inValue.Body = new ParsecService.DeletePersonRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.personID = personID;
            return ((ParsecService.IntegrationServiceSoap)(this)).DeletePersonAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.CreateOrgUnitResponse ParsecService.IntegrationServiceSoap.CreateOrgUnit(ParsecService.CreateOrgUnitRequest request) {
            return base.Channel.CreateOrgUnit(request);
        }
        
        public ParsecService.GuidResult CreateOrgUnit(System.Guid sessionID, ParsecService.OrgUnit orgUnit) {
            ParsecService.CreateOrgUnitRequest inValue = new ParsecService.CreateOrgUnitRequest();
            inValue.Body = new ParsecService.CreateOrgUnitRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.orgUnit = orgUnit;
            ParsecService.CreateOrgUnitResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).CreateOrgUnit(inValue);
            return retVal.Body.CreateOrgUnitResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.CreateOrgUnitResponse> ParsecService.IntegrationServiceSoap.CreateOrgUnitAsync(ParsecService.CreateOrgUnitRequest request) {
            return base.Channel.CreateOrgUnitAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.CreateOrgUnitResponse> CreateOrgUnitAsync(System.Guid sessionID, ParsecService.OrgUnit orgUnit) {
            ParsecService.CreateOrgUnitRequest inValue = new ParsecService.CreateOrgUnitRequest();
            inValue.Body = new ParsecService.CreateOrgUnitRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.orgUnit = orgUnit;
            return ((ParsecService.IntegrationServiceSoap)(this)).CreateOrgUnitAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.OpenOrgUnitEditingSessionResponse ParsecService.IntegrationServiceSoap.OpenOrgUnitEditingSession(ParsecService.OpenOrgUnitEditingSessionRequest request) {
            return base.Channel.OpenOrgUnitEditingSession(request);
        }
        
        public ParsecService.GuidResult OpenOrgUnitEditingSession(System.Guid sessionID, System.Guid orgUnitID) {
            ParsecService.OpenOrgUnitEditingSessionRequest inValue = new ParsecService.OpenOrgUnitEditingSessionRequest();
            inValue.Body = new ParsecService.OpenOrgUnitEditingSessionRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.orgUnitID = orgUnitID;
            ParsecService.OpenOrgUnitEditingSessionResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).OpenOrgUnitEditingSession(inValue);
            return retVal.Body.OpenOrgUnitEditingSessionResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.OpenOrgUnitEditingSessionResponse> ParsecService.IntegrationServiceSoap.OpenOrgUnitEditingSessionAsync(ParsecService.OpenOrgUnitEditingSessionRequest request) {
            return base.Channel.OpenOrgUnitEditingSessionAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.OpenOrgUnitEditingSessionResponse> OpenOrgUnitEditingSessionAsync(System.Guid sessionID, System.Guid orgUnitID) {
            ParsecService.OpenOrgUnitEditingSessionRequest inValue = new ParsecService.OpenOrgUnitEditingSessionRequest();
            inValue.Body = new ParsecService.OpenOrgUnitEditingSessionRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.orgUnitID = orgUnitID;
            return ((ParsecService.IntegrationServiceSoap)(this)).OpenOrgUnitEditingSessionAsync(inValue);
        }
        
        public void CloseOrgUnitEditingSession(System.Guid orgUnitEditSessionID) {
            base.Channel.CloseOrgUnitEditingSession(orgUnitEditSessionID);
        }
        
        public System.Threading.Tasks.Task CloseOrgUnitEditingSessionAsync(System.Guid orgUnitEditSessionID) {
            return base.Channel.CloseOrgUnitEditingSessionAsync(orgUnitEditSessionID);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.SaveOrgUnitResponse ParsecService.IntegrationServiceSoap.SaveOrgUnit(ParsecService.SaveOrgUnitRequest request) {
            return base.Channel.SaveOrgUnit(request);
        }
        
        public ParsecService.BaseResult SaveOrgUnit(System.Guid orgUnitEditSessionID, ParsecService.BaseOrgUnit orgUnit) {
            ParsecService.SaveOrgUnitRequest inValue = new ParsecService.SaveOrgUnitRequest();
            inValue.Body = new ParsecService.SaveOrgUnitRequestBody();
            inValue.Body.orgUnitEditSessionID = orgUnitEditSessionID;
            inValue.Body.orgUnit = orgUnit;
            ParsecService.SaveOrgUnitResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).SaveOrgUnit(inValue);
            return retVal.Body.SaveOrgUnitResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.SaveOrgUnitResponse> ParsecService.IntegrationServiceSoap.SaveOrgUnitAsync(ParsecService.SaveOrgUnitRequest request) {
            return base.Channel.SaveOrgUnitAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.SaveOrgUnitResponse> SaveOrgUnitAsync(System.Guid orgUnitEditSessionID, ParsecService.BaseOrgUnit orgUnit) {
            ParsecService.SaveOrgUnitRequest inValue = new ParsecService.SaveOrgUnitRequest();
            inValue.Body = new ParsecService.SaveOrgUnitRequestBody();
            inValue.Body.orgUnitEditSessionID = orgUnitEditSessionID;
            inValue.Body.orgUnit = orgUnit;
            return ((ParsecService.IntegrationServiceSoap)(this)).SaveOrgUnitAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.DeleteOrgUnitResponse ParsecService.IntegrationServiceSoap.DeleteOrgUnit(ParsecService.DeleteOrgUnitRequest request) {
            return base.Channel.DeleteOrgUnit(request);
        }
        
        public ParsecService.BaseResult DeleteOrgUnit(System.Guid sessionID, System.Guid orgUnitID) {
            ParsecService.DeleteOrgUnitRequest inValue = new ParsecService.DeleteOrgUnitRequest();
            inValue.Body = new ParsecService.DeleteOrgUnitRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.orgUnitID = orgUnitID;
            ParsecService.DeleteOrgUnitResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).DeleteOrgUnit(inValue);
            return retVal.Body.DeleteOrgUnitResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.DeleteOrgUnitResponse> ParsecService.IntegrationServiceSoap.DeleteOrgUnitAsync(ParsecService.DeleteOrgUnitRequest request) {
            return base.Channel.DeleteOrgUnitAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.DeleteOrgUnitResponse> DeleteOrgUnitAsync(System.Guid sessionID, System.Guid orgUnitID) {
            ParsecService.DeleteOrgUnitRequest inValue = new ParsecService.DeleteOrgUnitRequest();
            inValue.Body = new ParsecService.DeleteOrgUnitRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.orgUnitID = orgUnitID;
            return ((ParsecService.IntegrationServiceSoap)(this)).DeleteOrgUnitAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.DeleteIdentifierResponse ParsecService.IntegrationServiceSoap.DeleteIdentifier(ParsecService.DeleteIdentifierRequest request) {
            return base.Channel.DeleteIdentifier(request);
        }
        
        public ParsecService.BaseResult DeleteIdentifier(System.Guid sessionID, string Code) {
            ParsecService.DeleteIdentifierRequest inValue = new ParsecService.DeleteIdentifierRequest();
            inValue.Body = new ParsecService.DeleteIdentifierRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.Code = Code;
            ParsecService.DeleteIdentifierResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).DeleteIdentifier(inValue);
            return retVal.Body.DeleteIdentifierResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.DeleteIdentifierResponse> ParsecService.IntegrationServiceSoap.DeleteIdentifierAsync(ParsecService.DeleteIdentifierRequest request) {
            return base.Channel.DeleteIdentifierAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.DeleteIdentifierResponse> DeleteIdentifierAsync(System.Guid sessionID, string Code) {
            ParsecService.DeleteIdentifierRequest inValue = new ParsecService.DeleteIdentifierRequest();
            inValue.Body = new ParsecService.DeleteIdentifierRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.Code = Code;
            return ((ParsecService.IntegrationServiceSoap)(this)).DeleteIdentifierAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.SetIdentifierPrivilegesResponse ParsecService.IntegrationServiceSoap.SetIdentifierPrivileges(ParsecService.SetIdentifierPrivilegesRequest request) {
            return base.Channel.SetIdentifierPrivileges(request);
        }
        
        public ParsecService.BaseResult SetIdentifierPrivileges(System.Guid sessionID, string cardCode, long privilegesMask) {
            ParsecService.SetIdentifierPrivilegesRequest inValue = new ParsecService.SetIdentifierPrivilegesRequest();
            inValue.Body = new ParsecService.SetIdentifierPrivilegesRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.cardCode = cardCode;
            inValue.Body.privilegesMask = privilegesMask;
            ParsecService.SetIdentifierPrivilegesResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).SetIdentifierPrivileges(inValue);
            return retVal.Body.SetIdentifierPrivilegesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.SetIdentifierPrivilegesResponse> ParsecService.IntegrationServiceSoap.SetIdentifierPrivilegesAsync(ParsecService.SetIdentifierPrivilegesRequest request) {
            return base.Channel.SetIdentifierPrivilegesAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.SetIdentifierPrivilegesResponse> SetIdentifierPrivilegesAsync(System.Guid sessionID, string cardCode, long privilegesMask) {
            ParsecService.SetIdentifierPrivilegesRequest inValue = new ParsecService.SetIdentifierPrivilegesRequest();
            inValue.Body = new ParsecService.SetIdentifierPrivilegesRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.cardCode = cardCode;
            inValue.Body.privilegesMask = privilegesMask;
            return ((ParsecService.IntegrationServiceSoap)(this)).SetIdentifierPrivilegesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.AddPersonIdentifierResponse ParsecService.IntegrationServiceSoap.AddPersonIdentifier(ParsecService.AddPersonIdentifierRequest request) {
            return base.Channel.AddPersonIdentifier(request);
        }
        
        public ParsecService.BaseResult AddPersonIdentifier(System.Guid personEditSessionID, ParsecService.BaseIdentifier identifier) {
            ParsecService.AddPersonIdentifierRequest inValue = new ParsecService.AddPersonIdentifierRequest();
            inValue.Body = new ParsecService.AddPersonIdentifierRequestBody();
            inValue.Body.personEditSessionID = personEditSessionID;
            inValue.Body.identifier = identifier;
            ParsecService.AddPersonIdentifierResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).AddPersonIdentifier(inValue);
            return retVal.Body.AddPersonIdentifierResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.AddPersonIdentifierResponse> ParsecService.IntegrationServiceSoap.AddPersonIdentifierAsync(ParsecService.AddPersonIdentifierRequest request) {
            return base.Channel.AddPersonIdentifierAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.AddPersonIdentifierResponse> AddPersonIdentifierAsync(System.Guid personEditSessionID, ParsecService.BaseIdentifier identifier) {
            ParsecService.AddPersonIdentifierRequest inValue = new ParsecService.AddPersonIdentifierRequest();
            inValue.Body = new ParsecService.AddPersonIdentifierRequestBody();
            inValue.Body.personEditSessionID = personEditSessionID;
            inValue.Body.identifier = identifier;
            return ((ParsecService.IntegrationServiceSoap)(this)).AddPersonIdentifierAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.ChangePersonIdentifierResponse ParsecService.IntegrationServiceSoap.ChangePersonIdentifier(ParsecService.ChangePersonIdentifierRequest request) {
            return base.Channel.ChangePersonIdentifier(request);
        }
        
        public ParsecService.BaseResult ChangePersonIdentifier(System.Guid personEditSessionID, ParsecService.BaseIdentifier identifier) {
            ParsecService.ChangePersonIdentifierRequest inValue = new ParsecService.ChangePersonIdentifierRequest();
            inValue.Body = new ParsecService.ChangePersonIdentifierRequestBody();
            inValue.Body.personEditSessionID = personEditSessionID;
            inValue.Body.identifier = identifier;
            ParsecService.ChangePersonIdentifierResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).ChangePersonIdentifier(inValue);
            return retVal.Body.ChangePersonIdentifierResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.ChangePersonIdentifierResponse> ParsecService.IntegrationServiceSoap.ChangePersonIdentifierAsync(ParsecService.ChangePersonIdentifierRequest request) {
            return base.Channel.ChangePersonIdentifierAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.ChangePersonIdentifierResponse> ChangePersonIdentifierAsync(System.Guid personEditSessionID, ParsecService.BaseIdentifier identifier) {
            ParsecService.ChangePersonIdentifierRequest inValue = new ParsecService.ChangePersonIdentifierRequest();
            inValue.Body = new ParsecService.ChangePersonIdentifierRequestBody();
            inValue.Body.personEditSessionID = personEditSessionID;
            inValue.Body.identifier = identifier;
            return ((ParsecService.IntegrationServiceSoap)(this)).ChangePersonIdentifierAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetTerritoriesHierarhyResponse ParsecService.IntegrationServiceSoap.GetTerritoriesHierarhy(ParsecService.GetTerritoriesHierarhyRequest request) {
            return base.Channel.GetTerritoriesHierarhy(request);
        }
        
        public ParsecService.Territory[] GetTerritoriesHierarhy(System.Guid sessionID) {
            ParsecService.GetTerritoriesHierarhyRequest inValue = new ParsecService.GetTerritoriesHierarhyRequest();
            inValue.Body = new ParsecService.GetTerritoriesHierarhyRequestBody();
            inValue.Body.sessionID = sessionID;
            ParsecService.GetTerritoriesHierarhyResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetTerritoriesHierarhy(inValue);
            return retVal.Body.GetTerritoriesHierarhyResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetTerritoriesHierarhyResponse> ParsecService.IntegrationServiceSoap.GetTerritoriesHierarhyAsync(ParsecService.GetTerritoriesHierarhyRequest request) {
            return base.Channel.GetTerritoriesHierarhyAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetTerritoriesHierarhyResponse> GetTerritoriesHierarhyAsync(System.Guid sessionID) {
            ParsecService.GetTerritoriesHierarhyRequest inValue = new ParsecService.GetTerritoriesHierarhyRequest();
            inValue.Body = new ParsecService.GetTerritoriesHierarhyRequestBody();
            inValue.Body.sessionID = sessionID;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetTerritoriesHierarhyAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetTerritorySubItemsResponse ParsecService.IntegrationServiceSoap.GetTerritorySubItems(ParsecService.GetTerritorySubItemsRequest request) {
            return base.Channel.GetTerritorySubItems(request);
        }
        
        public ParsecService.BaseTerritory[] GetTerritorySubItems(System.Guid sessionID, System.Guid TerraID) {
            ParsecService.GetTerritorySubItemsRequest inValue = new ParsecService.GetTerritorySubItemsRequest();
            inValue.Body = new ParsecService.GetTerritorySubItemsRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.TerraID = TerraID;
            ParsecService.GetTerritorySubItemsResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetTerritorySubItems(inValue);
            return retVal.Body.GetTerritorySubItemsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetTerritorySubItemsResponse> ParsecService.IntegrationServiceSoap.GetTerritorySubItemsAsync(ParsecService.GetTerritorySubItemsRequest request) {
            return base.Channel.GetTerritorySubItemsAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetTerritorySubItemsResponse> GetTerritorySubItemsAsync(System.Guid sessionID, System.Guid TerraID) {
            ParsecService.GetTerritorySubItemsRequest inValue = new ParsecService.GetTerritorySubItemsRequest();
            inValue.Body = new ParsecService.GetTerritorySubItemsRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.TerraID = TerraID;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetTerritorySubItemsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetEventsResponse ParsecService.IntegrationServiceSoap.GetEvents(ParsecService.GetEventsRequest request) {
            return base.Channel.GetEvents(request);
        }
        
        public ParsecService.EventsHistoryResult GetEvents(System.Guid sessionID, System.Guid TerritoryID, System.Guid PersNodeID, System.DateTime dtFrom, System.DateTime dtTo) {
            ParsecService.GetEventsRequest inValue = new ParsecService.GetEventsRequest();
            inValue.Body = new ParsecService.GetEventsRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.TerritoryID = TerritoryID;
            inValue.Body.PersNodeID = PersNodeID;
            inValue.Body.dtFrom = dtFrom;
            inValue.Body.dtTo = dtTo;
            ParsecService.GetEventsResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetEvents(inValue);
            return retVal.Body.GetEventsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetEventsResponse> ParsecService.IntegrationServiceSoap.GetEventsAsync(ParsecService.GetEventsRequest request) {
            return base.Channel.GetEventsAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetEventsResponse> GetEventsAsync(System.Guid sessionID, System.Guid TerritoryID, System.Guid PersNodeID, System.DateTime dtFrom, System.DateTime dtTo) {
            ParsecService.GetEventsRequest inValue = new ParsecService.GetEventsRequest();
            inValue.Body = new ParsecService.GetEventsRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.TerritoryID = TerritoryID;
            inValue.Body.PersNodeID = PersNodeID;
            inValue.Body.dtFrom = dtFrom;
            inValue.Body.dtTo = dtTo;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetEventsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetPersonExtraFieldTemplatesResponse ParsecService.IntegrationServiceSoap.GetPersonExtraFieldTemplates(ParsecService.GetPersonExtraFieldTemplatesRequest request) {
            return base.Channel.GetPersonExtraFieldTemplates(request);
        }
        
        public ParsecService.PersonExtraFieldTemplate[] GetPersonExtraFieldTemplates(System.Guid sessionID) {
            ParsecService.GetPersonExtraFieldTemplatesRequest inValue = new ParsecService.GetPersonExtraFieldTemplatesRequest();
            inValue.Body = new ParsecService.GetPersonExtraFieldTemplatesRequestBody();
            inValue.Body.sessionID = sessionID;
            ParsecService.GetPersonExtraFieldTemplatesResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetPersonExtraFieldTemplates(inValue);
            return retVal.Body.GetPersonExtraFieldTemplatesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetPersonExtraFieldTemplatesResponse> ParsecService.IntegrationServiceSoap.GetPersonExtraFieldTemplatesAsync(ParsecService.GetPersonExtraFieldTemplatesRequest request) {
            return base.Channel.GetPersonExtraFieldTemplatesAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetPersonExtraFieldTemplatesResponse> GetPersonExtraFieldTemplatesAsync(System.Guid sessionID) {
            ParsecService.GetPersonExtraFieldTemplatesRequest inValue = new ParsecService.GetPersonExtraFieldTemplatesRequest();
            inValue.Body = new ParsecService.GetPersonExtraFieldTemplatesRequestBody();
            inValue.Body.sessionID = sessionID;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetPersonExtraFieldTemplatesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetVisitorExtraFieldTemplatesResponse ParsecService.IntegrationServiceSoap.GetVisitorExtraFieldTemplates(ParsecService.GetVisitorExtraFieldTemplatesRequest request) {
            return base.Channel.GetVisitorExtraFieldTemplates(request);
        }
        
        public ParsecService.PersonExtraFieldTemplate[] GetVisitorExtraFieldTemplates(System.Guid sessionID) {
            ParsecService.GetVisitorExtraFieldTemplatesRequest inValue = new ParsecService.GetVisitorExtraFieldTemplatesRequest();
            inValue.Body = new ParsecService.GetVisitorExtraFieldTemplatesRequestBody();
            inValue.Body.sessionID = sessionID;
            ParsecService.GetVisitorExtraFieldTemplatesResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetVisitorExtraFieldTemplates(inValue);
            return retVal.Body.GetVisitorExtraFieldTemplatesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetVisitorExtraFieldTemplatesResponse> ParsecService.IntegrationServiceSoap.GetVisitorExtraFieldTemplatesAsync(ParsecService.GetVisitorExtraFieldTemplatesRequest request) {
            return base.Channel.GetVisitorExtraFieldTemplatesAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetVisitorExtraFieldTemplatesResponse> GetVisitorExtraFieldTemplatesAsync(System.Guid sessionID) {
            ParsecService.GetVisitorExtraFieldTemplatesRequest inValue = new ParsecService.GetVisitorExtraFieldTemplatesRequest();
            inValue.Body = new ParsecService.GetVisitorExtraFieldTemplatesRequestBody();
            inValue.Body.sessionID = sessionID;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetVisitorExtraFieldTemplatesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetVehicleExtraFieldTemplatesResponse ParsecService.IntegrationServiceSoap.GetVehicleExtraFieldTemplates(ParsecService.GetVehicleExtraFieldTemplatesRequest request) {
            return base.Channel.GetVehicleExtraFieldTemplates(request);
        }
        
        public ParsecService.PersonExtraFieldTemplate[] GetVehicleExtraFieldTemplates(System.Guid sessionID) {
            ParsecService.GetVehicleExtraFieldTemplatesRequest inValue = new ParsecService.GetVehicleExtraFieldTemplatesRequest();
            inValue.Body = new ParsecService.GetVehicleExtraFieldTemplatesRequestBody();
            inValue.Body.sessionID = sessionID;
            ParsecService.GetVehicleExtraFieldTemplatesResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetVehicleExtraFieldTemplates(inValue);
            return retVal.Body.GetVehicleExtraFieldTemplatesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetVehicleExtraFieldTemplatesResponse> ParsecService.IntegrationServiceSoap.GetVehicleExtraFieldTemplatesAsync(ParsecService.GetVehicleExtraFieldTemplatesRequest request) {
            return base.Channel.GetVehicleExtraFieldTemplatesAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetVehicleExtraFieldTemplatesResponse> GetVehicleExtraFieldTemplatesAsync(System.Guid sessionID) {
            ParsecService.GetVehicleExtraFieldTemplatesRequest inValue = new ParsecService.GetVehicleExtraFieldTemplatesRequest();
            inValue.Body = new ParsecService.GetVehicleExtraFieldTemplatesRequestBody();
            inValue.Body.sessionID = sessionID;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetVehicleExtraFieldTemplatesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetPersonExtraFieldValueResponse ParsecService.IntegrationServiceSoap.GetPersonExtraFieldValue(ParsecService.GetPersonExtraFieldValueRequest request) {
            return base.Channel.GetPersonExtraFieldValue(request);
        }
        
        public ParsecService.ObjectResult GetPersonExtraFieldValue(System.Guid sessionID, System.Guid personID, System.Guid templateID) {
            ParsecService.GetPersonExtraFieldValueRequest inValue = new ParsecService.GetPersonExtraFieldValueRequest();
            inValue.Body = new ParsecService.GetPersonExtraFieldValueRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.personID = personID;
            inValue.Body.templateID = templateID;
            ParsecService.GetPersonExtraFieldValueResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetPersonExtraFieldValue(inValue);
            return retVal.Body.GetPersonExtraFieldValueResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetPersonExtraFieldValueResponse> ParsecService.IntegrationServiceSoap.GetPersonExtraFieldValueAsync(ParsecService.GetPersonExtraFieldValueRequest request) {
            return base.Channel.GetPersonExtraFieldValueAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetPersonExtraFieldValueResponse> GetPersonExtraFieldValueAsync(System.Guid sessionID, System.Guid personID, System.Guid templateID) {
            ParsecService.GetPersonExtraFieldValueRequest inValue = new ParsecService.GetPersonExtraFieldValueRequest();
            inValue.Body = new ParsecService.GetPersonExtraFieldValueRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.personID = personID;
            inValue.Body.templateID = templateID;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetPersonExtraFieldValueAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetPersonExtraFieldValueStringResponse ParsecService.IntegrationServiceSoap.GetPersonExtraFieldValueString(ParsecService.GetPersonExtraFieldValueStringRequest request) {
            return base.Channel.GetPersonExtraFieldValueString(request);
        }
        
        public ParsecService.StringResult GetPersonExtraFieldValueString(System.Guid sessionID, System.Guid personID, System.Guid templateID) {
            ParsecService.GetPersonExtraFieldValueStringRequest inValue = new ParsecService.GetPersonExtraFieldValueStringRequest();
            inValue.Body = new ParsecService.GetPersonExtraFieldValueStringRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.personID = personID;
            inValue.Body.templateID = templateID;
            ParsecService.GetPersonExtraFieldValueStringResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetPersonExtraFieldValueString(inValue);
            return retVal.Body.GetPersonExtraFieldValueStringResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetPersonExtraFieldValueStringResponse> ParsecService.IntegrationServiceSoap.GetPersonExtraFieldValueStringAsync(ParsecService.GetPersonExtraFieldValueStringRequest request) {
            return base.Channel.GetPersonExtraFieldValueStringAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetPersonExtraFieldValueStringResponse> GetPersonExtraFieldValueStringAsync(System.Guid sessionID, System.Guid personID, System.Guid templateID) {
            ParsecService.GetPersonExtraFieldValueStringRequest inValue = new ParsecService.GetPersonExtraFieldValueStringRequest();
            inValue.Body = new ParsecService.GetPersonExtraFieldValueStringRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.personID = personID;
            inValue.Body.templateID = templateID;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetPersonExtraFieldValueStringAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.SetPersonExtraFieldValueResponse ParsecService.IntegrationServiceSoap.SetPersonExtraFieldValue(ParsecService.SetPersonExtraFieldValueRequest request) {
            return base.Channel.SetPersonExtraFieldValue(request);
        }
        
        public ParsecService.BaseResult SetPersonExtraFieldValue(System.Guid personEditSessionID, System.Guid templateID, object value) {
            ParsecService.SetPersonExtraFieldValueRequest inValue = new ParsecService.SetPersonExtraFieldValueRequest();
            inValue.Body = new ParsecService.SetPersonExtraFieldValueRequestBody();
            inValue.Body.personEditSessionID = personEditSessionID;
            inValue.Body.templateID = templateID;
            inValue.Body.value = value;
            ParsecService.SetPersonExtraFieldValueResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).SetPersonExtraFieldValue(inValue);
            return retVal.Body.SetPersonExtraFieldValueResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.SetPersonExtraFieldValueResponse> ParsecService.IntegrationServiceSoap.SetPersonExtraFieldValueAsync(ParsecService.SetPersonExtraFieldValueRequest request) {
            return base.Channel.SetPersonExtraFieldValueAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.SetPersonExtraFieldValueResponse> SetPersonExtraFieldValueAsync(System.Guid personEditSessionID, System.Guid templateID, object value) {
            ParsecService.SetPersonExtraFieldValueRequest inValue = new ParsecService.SetPersonExtraFieldValueRequest();
            inValue.Body = new ParsecService.SetPersonExtraFieldValueRequestBody();
            inValue.Body.personEditSessionID = personEditSessionID;
            inValue.Body.templateID = templateID;
            inValue.Body.value = value;
            return ((ParsecService.IntegrationServiceSoap)(this)).SetPersonExtraFieldValueAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetPersonExtraFieldValuesResponse ParsecService.IntegrationServiceSoap.GetPersonExtraFieldValues(ParsecService.GetPersonExtraFieldValuesRequest request) {
            return base.Channel.GetPersonExtraFieldValues(request);
        }
        
        public ParsecService.ExtraFieldValue[] GetPersonExtraFieldValues(System.Guid sessionID, System.Guid personID) {
            ParsecService.GetPersonExtraFieldValuesRequest inValue = new ParsecService.GetPersonExtraFieldValuesRequest();
            inValue.Body = new ParsecService.GetPersonExtraFieldValuesRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.personID = personID;
            ParsecService.GetPersonExtraFieldValuesResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetPersonExtraFieldValues(inValue);
            return retVal.Body.GetPersonExtraFieldValuesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetPersonExtraFieldValuesResponse> ParsecService.IntegrationServiceSoap.GetPersonExtraFieldValuesAsync(ParsecService.GetPersonExtraFieldValuesRequest request) {
            return base.Channel.GetPersonExtraFieldValuesAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetPersonExtraFieldValuesResponse> GetPersonExtraFieldValuesAsync(System.Guid sessionID, System.Guid personID) {
            ParsecService.GetPersonExtraFieldValuesRequest inValue = new ParsecService.GetPersonExtraFieldValuesRequest();
            inValue.Body = new ParsecService.GetPersonExtraFieldValuesRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.personID = personID;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetPersonExtraFieldValuesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.SetPersonExtraFieldValuesResponse ParsecService.IntegrationServiceSoap.SetPersonExtraFieldValues(ParsecService.SetPersonExtraFieldValuesRequest request) {
            return base.Channel.SetPersonExtraFieldValues(request);
        }
        
        public ParsecService.BaseResult SetPersonExtraFieldValues(System.Guid personEditSessionID, ParsecService.ExtraFieldValue[] values) {
            ParsecService.SetPersonExtraFieldValuesRequest inValue = new ParsecService.SetPersonExtraFieldValuesRequest();
            inValue.Body = new ParsecService.SetPersonExtraFieldValuesRequestBody();
            inValue.Body.personEditSessionID = personEditSessionID;
            inValue.Body.values = values;
            ParsecService.SetPersonExtraFieldValuesResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).SetPersonExtraFieldValues(inValue);
            return retVal.Body.SetPersonExtraFieldValuesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.SetPersonExtraFieldValuesResponse> ParsecService.IntegrationServiceSoap.SetPersonExtraFieldValuesAsync(ParsecService.SetPersonExtraFieldValuesRequest request) {
            return base.Channel.SetPersonExtraFieldValuesAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.SetPersonExtraFieldValuesResponse> SetPersonExtraFieldValuesAsync(System.Guid personEditSessionID, ParsecService.ExtraFieldValue[] values) {
            ParsecService.SetPersonExtraFieldValuesRequest inValue = new ParsecService.SetPersonExtraFieldValuesRequest();
            inValue.Body = new ParsecService.SetPersonExtraFieldValuesRequestBody();
            inValue.Body.personEditSessionID = personEditSessionID;
            inValue.Body.values = values;
            return ((ParsecService.IntegrationServiceSoap)(this)).SetPersonExtraFieldValuesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.ValidateExtraFieldValueResponse ParsecService.IntegrationServiceSoap.ValidateExtraFieldValue(ParsecService.ValidateExtraFieldValueRequest request) {
            return base.Channel.ValidateExtraFieldValue(request);
        }
        
        public ParsecService.BaseResult ValidateExtraFieldValue(System.Guid sessionID, ParsecService.ExtraFieldValue value) {
            ParsecService.ValidateExtraFieldValueRequest inValue = new ParsecService.ValidateExtraFieldValueRequest();
            inValue.Body = new ParsecService.ValidateExtraFieldValueRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.value = value;
            ParsecService.ValidateExtraFieldValueResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).ValidateExtraFieldValue(inValue);
            return retVal.Body.ValidateExtraFieldValueResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.ValidateExtraFieldValueResponse> ParsecService.IntegrationServiceSoap.ValidateExtraFieldValueAsync(ParsecService.ValidateExtraFieldValueRequest request) {
            return base.Channel.ValidateExtraFieldValueAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.ValidateExtraFieldValueResponse> ValidateExtraFieldValueAsync(System.Guid sessionID, ParsecService.ExtraFieldValue value) {
            ParsecService.ValidateExtraFieldValueRequest inValue = new ParsecService.ValidateExtraFieldValueRequest();
            inValue.Body = new ParsecService.ValidateExtraFieldValueRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.value = value;
            return ((ParsecService.IntegrationServiceSoap)(this)).ValidateExtraFieldValueAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.FindVisitorRequestResponse ParsecService.IntegrationServiceSoap.FindVisitorRequest(ParsecService.FindVisitorRequestRequest request) {
            return base.Channel.FindVisitorRequest(request);
        }
        
        public ParsecService.VisitorRequest FindVisitorRequest(System.Guid sessionID, int requestNumber) {
            ParsecService.FindVisitorRequestRequest inValue = new ParsecService.FindVisitorRequestRequest();
            inValue.Body = new ParsecService.FindVisitorRequestRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.requestNumber = requestNumber;
            ParsecService.FindVisitorRequestResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).FindVisitorRequest(inValue);
            return retVal.Body.FindVisitorRequestResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.FindVisitorRequestResponse> ParsecService.IntegrationServiceSoap.FindVisitorRequestAsync(ParsecService.FindVisitorRequestRequest request) {
            return base.Channel.FindVisitorRequestAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.FindVisitorRequestResponse> FindVisitorRequestAsync(System.Guid sessionID, int requestNumber) {
            ParsecService.FindVisitorRequestRequest inValue = new ParsecService.FindVisitorRequestRequest();
            inValue.Body = new ParsecService.FindVisitorRequestRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.requestNumber = requestNumber;
            return ((ParsecService.IntegrationServiceSoap)(this)).FindVisitorRequestAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetAcceptedVisitorRequestsResponse ParsecService.IntegrationServiceSoap.GetAcceptedVisitorRequests(ParsecService.GetAcceptedVisitorRequestsRequest request) {
            return base.Channel.GetAcceptedVisitorRequests(request);
        }
        
        public ParsecService.VisitorRequest[] GetAcceptedVisitorRequests(System.Guid sessionID) {
            ParsecService.GetAcceptedVisitorRequestsRequest inValue = new ParsecService.GetAcceptedVisitorRequestsRequest();
            inValue.Body = new ParsecService.GetAcceptedVisitorRequestsRequestBody();
            inValue.Body.sessionID = sessionID;
            ParsecService.GetAcceptedVisitorRequestsResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetAcceptedVisitorRequests(inValue);
            return retVal.Body.GetAcceptedVisitorRequestsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetAcceptedVisitorRequestsResponse> ParsecService.IntegrationServiceSoap.GetAcceptedVisitorRequestsAsync(ParsecService.GetAcceptedVisitorRequestsRequest request) {
            return base.Channel.GetAcceptedVisitorRequestsAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetAcceptedVisitorRequestsResponse> GetAcceptedVisitorRequestsAsync(System.Guid sessionID) {
            ParsecService.GetAcceptedVisitorRequestsRequest inValue = new ParsecService.GetAcceptedVisitorRequestsRequest();
            inValue.Body = new ParsecService.GetAcceptedVisitorRequestsRequestBody();
            inValue.Body.sessionID = sessionID;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetAcceptedVisitorRequestsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetPersonVisitorRequestsResponse ParsecService.IntegrationServiceSoap.GetPersonVisitorRequests(ParsecService.GetPersonVisitorRequestsRequest request) {
            return base.Channel.GetPersonVisitorRequests(request);
        }
        
        public ParsecService.VisitorRequest[] GetPersonVisitorRequests(System.Guid sessionID, System.Guid visitorID, bool issued, bool accepted, bool declined, bool active, bool completed) {
            ParsecService.GetPersonVisitorRequestsRequest inValue = new ParsecService.GetPersonVisitorRequestsRequest();
            inValue.Body = new ParsecService.GetPersonVisitorRequestsRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.visitorID = visitorID;
            inValue.Body.issued = issued;
            inValue.Body.accepted = accepted;
            inValue.Body.declined = declined;
            inValue.Body.active = active;
            inValue.Body.completed = completed;
            ParsecService.GetPersonVisitorRequestsResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetPersonVisitorRequests(inValue);
            return retVal.Body.GetPersonVisitorRequestsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetPersonVisitorRequestsResponse> ParsecService.IntegrationServiceSoap.GetPersonVisitorRequestsAsync(ParsecService.GetPersonVisitorRequestsRequest request) {
            return base.Channel.GetPersonVisitorRequestsAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetPersonVisitorRequestsResponse> GetPersonVisitorRequestsAsync(System.Guid sessionID, System.Guid visitorID, bool issued, bool accepted, bool declined, bool active, bool completed) {
            ParsecService.GetPersonVisitorRequestsRequest inValue = new ParsecService.GetPersonVisitorRequestsRequest();
            inValue.Body = new ParsecService.GetPersonVisitorRequestsRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.visitorID = visitorID;
            inValue.Body.issued = issued;
            inValue.Body.accepted = accepted;
            inValue.Body.declined = declined;
            inValue.Body.active = active;
            inValue.Body.completed = completed;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetPersonVisitorRequestsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.ActivateVisitorRequestResponse ParsecService.IntegrationServiceSoap.ActivateVisitorRequest(ParsecService.ActivateVisitorRequestRequest request) {
            return base.Channel.ActivateVisitorRequest(request);
        }
        
        public ParsecService.BaseResult ActivateVisitorRequest(System.Guid sessionID, System.Guid requestID, string cardCode) {
            ParsecService.ActivateVisitorRequestRequest inValue = new ParsecService.ActivateVisitorRequestRequest();
            inValue.Body = new ParsecService.ActivateVisitorRequestRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.requestID = requestID;
            inValue.Body.cardCode = cardCode;
            ParsecService.ActivateVisitorRequestResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).ActivateVisitorRequest(inValue);
            return retVal.Body.ActivateVisitorRequestResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.ActivateVisitorRequestResponse> ParsecService.IntegrationServiceSoap.ActivateVisitorRequestAsync(ParsecService.ActivateVisitorRequestRequest request) {
            return base.Channel.ActivateVisitorRequestAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.ActivateVisitorRequestResponse> ActivateVisitorRequestAsync(System.Guid sessionID, System.Guid requestID, string cardCode) {
            ParsecService.ActivateVisitorRequestRequest inValue = new ParsecService.ActivateVisitorRequestRequest();
            inValue.Body = new ParsecService.ActivateVisitorRequestRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.requestID = requestID;
            inValue.Body.cardCode = cardCode;
            return ((ParsecService.IntegrationServiceSoap)(this)).ActivateVisitorRequestAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.CloseVisitorRequestResponse ParsecService.IntegrationServiceSoap.CloseVisitorRequest(ParsecService.CloseVisitorRequestRequest request) {
            return base.Channel.CloseVisitorRequest(request);
        }
        
        public ParsecService.BaseResult CloseVisitorRequest(System.Guid sessionID, System.Guid requestID) {
            ParsecService.CloseVisitorRequestRequest inValue = new ParsecService.CloseVisitorRequestRequest();
            inValue.Body = new ParsecService.CloseVisitorRequestRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.requestID = requestID;
            ParsecService.CloseVisitorRequestResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).CloseVisitorRequest(inValue);
            return retVal.Body.CloseVisitorRequestResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.CloseVisitorRequestResponse> ParsecService.IntegrationServiceSoap.CloseVisitorRequestAsync(ParsecService.CloseVisitorRequestRequest request) {
            return base.Channel.CloseVisitorRequestAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.CloseVisitorRequestResponse> CloseVisitorRequestAsync(System.Guid sessionID, System.Guid requestID) {
            ParsecService.CloseVisitorRequestRequest inValue = new ParsecService.CloseVisitorRequestRequest();
            inValue.Body = new ParsecService.CloseVisitorRequestRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.requestID = requestID;
            return ((ParsecService.IntegrationServiceSoap)(this)).CloseVisitorRequestAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.CloseAllActiveVisitorRequestsResponse ParsecService.IntegrationServiceSoap.CloseAllActiveVisitorRequests(ParsecService.CloseAllActiveVisitorRequestsRequest request) {
            return base.Channel.CloseAllActiveVisitorRequests(request);
        }
        
        public ParsecService.BaseResult CloseAllActiveVisitorRequests(System.Guid sessionID, System.Guid visitorID) {
            ParsecService.CloseAllActiveVisitorRequestsRequest inValue = new ParsecService.CloseAllActiveVisitorRequestsRequest();
            inValue.Body = new ParsecService.CloseAllActiveVisitorRequestsRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.visitorID = visitorID;
            ParsecService.CloseAllActiveVisitorRequestsResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).CloseAllActiveVisitorRequests(inValue);
            return retVal.Body.CloseAllActiveVisitorRequestsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.CloseAllActiveVisitorRequestsResponse> ParsecService.IntegrationServiceSoap.CloseAllActiveVisitorRequestsAsync(ParsecService.CloseAllActiveVisitorRequestsRequest request) {
            return base.Channel.CloseAllActiveVisitorRequestsAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.CloseAllActiveVisitorRequestsResponse> CloseAllActiveVisitorRequestsAsync(System.Guid sessionID, System.Guid visitorID) {
            ParsecService.CloseAllActiveVisitorRequestsRequest inValue = new ParsecService.CloseAllActiveVisitorRequestsRequest();
            inValue.Body = new ParsecService.CloseAllActiveVisitorRequestsRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.visitorID = visitorID;
            return ((ParsecService.IntegrationServiceSoap)(this)).CloseAllActiveVisitorRequestsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetPersonsChangedAfterResponse ParsecService.IntegrationServiceSoap.GetPersonsChangedAfter(ParsecService.GetPersonsChangedAfterRequest request) {
            return base.Channel.GetPersonsChangedAfter(request);
        }
        
        public ParsecService.Person[] GetPersonsChangedAfter(System.Guid sessionID, System.Guid orgID, System.DateTime dateFrom, bool includeSubOrg) {
            ParsecService.GetPersonsChangedAfterRequest inValue = new ParsecService.GetPersonsChangedAfterRequest();
            inValue.Body = new ParsecService.GetPersonsChangedAfterRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.orgID = orgID;
            inValue.Body.dateFrom = dateFrom;
            inValue.Body.includeSubOrg = includeSubOrg;
            ParsecService.GetPersonsChangedAfterResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetPersonsChangedAfter(inValue);
            return retVal.Body.GetPersonsChangedAfterResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetPersonsChangedAfterResponse> ParsecService.IntegrationServiceSoap.GetPersonsChangedAfterAsync(ParsecService.GetPersonsChangedAfterRequest request) {
            return base.Channel.GetPersonsChangedAfterAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetPersonsChangedAfterResponse> GetPersonsChangedAfterAsync(System.Guid sessionID, System.Guid orgID, System.DateTime dateFrom, bool includeSubOrg) {
            ParsecService.GetPersonsChangedAfterRequest inValue = new ParsecService.GetPersonsChangedAfterRequest();
            inValue.Body = new ParsecService.GetPersonsChangedAfterRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.orgID = orgID;
            inValue.Body.dateFrom = dateFrom;
            inValue.Body.includeSubOrg = includeSubOrg;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetPersonsChangedAfterAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.FindPeopleResponse ParsecService.IntegrationServiceSoap.FindPeople(ParsecService.FindPeopleRequest request) {
            return base.Channel.FindPeople(request);
        }
        
        public ParsecService.Person[] FindPeople(System.Guid sessionID, string lastname, string firstname, string middlename) {
            ParsecService.FindPeopleRequest inValue = new ParsecService.FindPeopleRequest();
            inValue.Body = new ParsecService.FindPeopleRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.lastname = lastname;
            inValue.Body.firstname = firstname;
            inValue.Body.middlename = middlename;
            ParsecService.FindPeopleResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).FindPeople(inValue);
            return retVal.Body.FindPeopleResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.FindPeopleResponse> ParsecService.IntegrationServiceSoap.FindPeopleAsync(ParsecService.FindPeopleRequest request) {
            return base.Channel.FindPeopleAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.FindPeopleResponse> FindPeopleAsync(System.Guid sessionID, string lastname, string firstname, string middlename) {
            ParsecService.FindPeopleRequest inValue = new ParsecService.FindPeopleRequest();
            inValue.Body = new ParsecService.FindPeopleRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.lastname = lastname;
            inValue.Body.firstname = firstname;
            inValue.Body.middlename = middlename;
            return ((ParsecService.IntegrationServiceSoap)(this)).FindPeopleAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.FindVisitorsResponse ParsecService.IntegrationServiceSoap.FindVisitors(ParsecService.FindVisitorsRequest request) {
            return base.Channel.FindVisitors(request);
        }
        
        public ParsecService.Person[] FindVisitors(System.Guid sessionID, string lastname, string firstname, string middlename) {
            ParsecService.FindVisitorsRequest inValue = new ParsecService.FindVisitorsRequest();
            inValue.Body = new ParsecService.FindVisitorsRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.lastname = lastname;
            inValue.Body.firstname = firstname;
            inValue.Body.middlename = middlename;
            ParsecService.FindVisitorsResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).FindVisitors(inValue);
            return retVal.Body.FindVisitorsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.FindVisitorsResponse> ParsecService.IntegrationServiceSoap.FindVisitorsAsync(ParsecService.FindVisitorsRequest request) {
            return base.Channel.FindVisitorsAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.FindVisitorsResponse> FindVisitorsAsync(System.Guid sessionID, string lastname, string firstname, string middlename) {
            ParsecService.FindVisitorsRequest inValue = new ParsecService.FindVisitorsRequest();
            inValue.Body = new ParsecService.FindVisitorsRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.lastname = lastname;
            inValue.Body.firstname = firstname;
            inValue.Body.middlename = middlename;
            return ((ParsecService.IntegrationServiceSoap)(this)).FindVisitorsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.FindVehicleResponse ParsecService.IntegrationServiceSoap.FindVehicle(ParsecService.FindVehicleRequest request) {
            return base.Channel.FindVehicle(request);
        }
        
        public ParsecService.Person[] FindVehicle(System.Guid sessionID, string number, string model, string color) {
            ParsecService.FindVehicleRequest inValue = new ParsecService.FindVehicleRequest();
            inValue.Body = new ParsecService.FindVehicleRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.number = number;
            inValue.Body.model = model;
            inValue.Body.color = color;
            ParsecService.FindVehicleResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).FindVehicle(inValue);
            return retVal.Body.FindVehicleResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.FindVehicleResponse> ParsecService.IntegrationServiceSoap.FindVehicleAsync(ParsecService.FindVehicleRequest request) {
            return base.Channel.FindVehicleAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.FindVehicleResponse> FindVehicleAsync(System.Guid sessionID, string number, string model, string color) {
            ParsecService.FindVehicleRequest inValue = new ParsecService.FindVehicleRequest();
            inValue.Body = new ParsecService.FindVehicleRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.number = number;
            inValue.Body.model = model;
            inValue.Body.color = color;
            return ((ParsecService.IntegrationServiceSoap)(this)).FindVehicleAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetAccessSchedulesResponse ParsecService.IntegrationServiceSoap.GetAccessSchedules(ParsecService.GetAccessSchedulesRequest request) {
            return base.Channel.GetAccessSchedules(request);
        }
        
        public ParsecService.Schedule[] GetAccessSchedules(System.Guid sessionID) {
            ParsecService.GetAccessSchedulesRequest inValue = new ParsecService.GetAccessSchedulesRequest();
            inValue.Body = new ParsecService.GetAccessSchedulesRequestBody();
            inValue.Body.sessionID = sessionID;
            ParsecService.GetAccessSchedulesResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetAccessSchedules(inValue);
            return retVal.Body.GetAccessSchedulesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetAccessSchedulesResponse> ParsecService.IntegrationServiceSoap.GetAccessSchedulesAsync(ParsecService.GetAccessSchedulesRequest request) {
            return base.Channel.GetAccessSchedulesAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetAccessSchedulesResponse> GetAccessSchedulesAsync(System.Guid sessionID) {
            ParsecService.GetAccessSchedulesRequest inValue = new ParsecService.GetAccessSchedulesRequest();
            inValue.Body = new ParsecService.GetAccessSchedulesRequestBody();
            inValue.Body.sessionID = sessionID;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetAccessSchedulesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetWorktimeSchedulesResponse ParsecService.IntegrationServiceSoap.GetWorktimeSchedules(ParsecService.GetWorktimeSchedulesRequest request) {
            return base.Channel.GetWorktimeSchedules(request);
        }
        
        public ParsecService.Schedule[] GetWorktimeSchedules(System.Guid sessionID) {
            ParsecService.GetWorktimeSchedulesRequest inValue = new ParsecService.GetWorktimeSchedulesRequest();
            inValue.Body = new ParsecService.GetWorktimeSchedulesRequestBody();
            inValue.Body.sessionID = sessionID;
            ParsecService.GetWorktimeSchedulesResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetWorktimeSchedules(inValue);
            return retVal.Body.GetWorktimeSchedulesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetWorktimeSchedulesResponse> ParsecService.IntegrationServiceSoap.GetWorktimeSchedulesAsync(ParsecService.GetWorktimeSchedulesRequest request) {
            return base.Channel.GetWorktimeSchedulesAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetWorktimeSchedulesResponse> GetWorktimeSchedulesAsync(System.Guid sessionID) {
            ParsecService.GetWorktimeSchedulesRequest inValue = new ParsecService.GetWorktimeSchedulesRequest();
            inValue.Body = new ParsecService.GetWorktimeSchedulesRequestBody();
            inValue.Body.sessionID = sessionID;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetWorktimeSchedulesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetScheduleIntervalsResponse ParsecService.IntegrationServiceSoap.GetScheduleIntervals(ParsecService.GetScheduleIntervalsRequest request) {
            return base.Channel.GetScheduleIntervals(request);
        }
        
        public ParsecService.TimeInterval[] GetScheduleIntervals(System.Guid sessionID, System.Guid scheduleID, System.DateTime from, System.DateTime to) {
            ParsecService.GetScheduleIntervalsRequest inValue = new ParsecService.GetScheduleIntervalsRequest();
            inValue.Body = new ParsecService.GetScheduleIntervalsRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.scheduleID = scheduleID;
            inValue.Body.from = from;
            inValue.Body.to = to;
            ParsecService.GetScheduleIntervalsResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetScheduleIntervals(inValue);
            return retVal.Body.GetScheduleIntervalsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetScheduleIntervalsResponse> ParsecService.IntegrationServiceSoap.GetScheduleIntervalsAsync(ParsecService.GetScheduleIntervalsRequest request) {
            return base.Channel.GetScheduleIntervalsAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetScheduleIntervalsResponse> GetScheduleIntervalsAsync(System.Guid sessionID, System.Guid scheduleID, System.DateTime from, System.DateTime to) {
            ParsecService.GetScheduleIntervalsRequest inValue = new ParsecService.GetScheduleIntervalsRequest();
            inValue.Body = new ParsecService.GetScheduleIntervalsRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.scheduleID = scheduleID;
            inValue.Body.from = from;
            inValue.Body.to = to;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetScheduleIntervalsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.CreateAccessScheduleResponse ParsecService.IntegrationServiceSoap.CreateAccessSchedule(ParsecService.CreateAccessScheduleRequest request) {
            return base.Channel.CreateAccessSchedule(request);
        }
        
        public ParsecService.GuidResult CreateAccessSchedule(System.Guid sessionID, ParsecService.AccessSchedule schedule, ParsecService.ScheduleDay[] days) {
            ParsecService.CreateAccessScheduleRequest inValue = new ParsecService.CreateAccessScheduleRequest();
            inValue.Body = new ParsecService.CreateAccessScheduleRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.schedule = schedule;
            inValue.Body.days = days;
            ParsecService.CreateAccessScheduleResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).CreateAccessSchedule(inValue);
            return retVal.Body.CreateAccessScheduleResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.CreateAccessScheduleResponse> ParsecService.IntegrationServiceSoap.CreateAccessScheduleAsync(ParsecService.CreateAccessScheduleRequest request) {
            return base.Channel.CreateAccessScheduleAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.CreateAccessScheduleResponse> CreateAccessScheduleAsync(System.Guid sessionID, ParsecService.AccessSchedule schedule, ParsecService.ScheduleDay[] days) {
            ParsecService.CreateAccessScheduleRequest inValue = new ParsecService.CreateAccessScheduleRequest();
            inValue.Body = new ParsecService.CreateAccessScheduleRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.schedule = schedule;
            inValue.Body.days = days;
            return ((ParsecService.IntegrationServiceSoap)(this)).CreateAccessScheduleAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.CreateWorktimeScheduleResponse ParsecService.IntegrationServiceSoap.CreateWorktimeSchedule(ParsecService.CreateWorktimeScheduleRequest request) {
            return base.Channel.CreateWorktimeSchedule(request);
        }
        
        public ParsecService.GuidResult CreateWorktimeSchedule(System.Guid sessionID, ParsecService.WorktimeSchedule schedule, ParsecService.ScheduleDay[] days) {
            ParsecService.CreateWorktimeScheduleRequest inValue = new ParsecService.CreateWorktimeScheduleRequest();
            inValue.Body = new ParsecService.CreateWorktimeScheduleRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.schedule = schedule;
            inValue.Body.days = days;
            ParsecService.CreateWorktimeScheduleResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).CreateWorktimeSchedule(inValue);
            return retVal.Body.CreateWorktimeScheduleResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.CreateWorktimeScheduleResponse> ParsecService.IntegrationServiceSoap.CreateWorktimeScheduleAsync(ParsecService.CreateWorktimeScheduleRequest request) {
            return base.Channel.CreateWorktimeScheduleAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.CreateWorktimeScheduleResponse> CreateWorktimeScheduleAsync(System.Guid sessionID, ParsecService.WorktimeSchedule schedule, ParsecService.ScheduleDay[] days) {
            ParsecService.CreateWorktimeScheduleRequest inValue = new ParsecService.CreateWorktimeScheduleRequest();
            inValue.Body = new ParsecService.CreateWorktimeScheduleRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.schedule = schedule;
            inValue.Body.days = days;
            return ((ParsecService.IntegrationServiceSoap)(this)).CreateWorktimeScheduleAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetScheduleResponse ParsecService.IntegrationServiceSoap.GetSchedule(ParsecService.GetScheduleRequest request) {
            return base.Channel.GetSchedule(request);
        }
        
        public ParsecService.Schedule GetSchedule(System.Guid sessionID, System.Guid scheduleID) {
            ParsecService.GetScheduleRequest inValue = new ParsecService.GetScheduleRequest();
            inValue.Body = new ParsecService.GetScheduleRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.scheduleID = scheduleID;
            ParsecService.GetScheduleResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetSchedule(inValue);
            return retVal.Body.GetScheduleResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetScheduleResponse> ParsecService.IntegrationServiceSoap.GetScheduleAsync(ParsecService.GetScheduleRequest request) {
            return base.Channel.GetScheduleAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetScheduleResponse> GetScheduleAsync(System.Guid sessionID, System.Guid scheduleID) {
            ParsecService.GetScheduleRequest inValue = new ParsecService.GetScheduleRequest();
            inValue.Body = new ParsecService.GetScheduleRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.scheduleID = scheduleID;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetScheduleAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.SaveScheduleResponse ParsecService.IntegrationServiceSoap.SaveSchedule(ParsecService.SaveScheduleRequest request) {
            return base.Channel.SaveSchedule(request);
        }
        
        public ParsecService.BaseResult SaveSchedule(System.Guid sessionID, ParsecService.Schedule schedule) {
            ParsecService.SaveScheduleRequest inValue = new ParsecService.SaveScheduleRequest();
            inValue.Body = new ParsecService.SaveScheduleRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.schedule = schedule;
            ParsecService.SaveScheduleResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).SaveSchedule(inValue);
            return retVal.Body.SaveScheduleResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.SaveScheduleResponse> ParsecService.IntegrationServiceSoap.SaveScheduleAsync(ParsecService.SaveScheduleRequest request) {
            return base.Channel.SaveScheduleAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.SaveScheduleResponse> SaveScheduleAsync(System.Guid sessionID, ParsecService.Schedule schedule) {
            ParsecService.SaveScheduleRequest inValue = new ParsecService.SaveScheduleRequest();
            inValue.Body = new ParsecService.SaveScheduleRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.schedule = schedule;
            return ((ParsecService.IntegrationServiceSoap)(this)).SaveScheduleAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.DeleteScheduleResponse ParsecService.IntegrationServiceSoap.DeleteSchedule(ParsecService.DeleteScheduleRequest request) {
            return base.Channel.DeleteSchedule(request);
        }
        
        public ParsecService.BaseResult DeleteSchedule(System.Guid sessionID, System.Guid scheduleID) {
            ParsecService.DeleteScheduleRequest inValue = new ParsecService.DeleteScheduleRequest();
            inValue.Body = new ParsecService.DeleteScheduleRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.scheduleID = scheduleID;
            ParsecService.DeleteScheduleResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).DeleteSchedule(inValue);
            return retVal.Body.DeleteScheduleResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.DeleteScheduleResponse> ParsecService.IntegrationServiceSoap.DeleteScheduleAsync(ParsecService.DeleteScheduleRequest request) {
            return base.Channel.DeleteScheduleAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.DeleteScheduleResponse> DeleteScheduleAsync(System.Guid sessionID, System.Guid scheduleID) {
            ParsecService.DeleteScheduleRequest inValue = new ParsecService.DeleteScheduleRequest();
            inValue.Body = new ParsecService.DeleteScheduleRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.scheduleID = scheduleID;
            return ((ParsecService.IntegrationServiceSoap)(this)).DeleteScheduleAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetScheduleDetailsResponse ParsecService.IntegrationServiceSoap.GetScheduleDetails(ParsecService.GetScheduleDetailsRequest request) {
            return base.Channel.GetScheduleDetails(request);
        }
        
        public ParsecService.ScheduleDay[] GetScheduleDetails(System.Guid sessionID, System.Guid scheduleID) {
            ParsecService.GetScheduleDetailsRequest inValue = new ParsecService.GetScheduleDetailsRequest();
            inValue.Body = new ParsecService.GetScheduleDetailsRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.scheduleID = scheduleID;
            ParsecService.GetScheduleDetailsResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetScheduleDetails(inValue);
            return retVal.Body.GetScheduleDetailsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetScheduleDetailsResponse> ParsecService.IntegrationServiceSoap.GetScheduleDetailsAsync(ParsecService.GetScheduleDetailsRequest request) {
            return base.Channel.GetScheduleDetailsAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetScheduleDetailsResponse> GetScheduleDetailsAsync(System.Guid sessionID, System.Guid scheduleID) {
            ParsecService.GetScheduleDetailsRequest inValue = new ParsecService.GetScheduleDetailsRequest();
            inValue.Body = new ParsecService.GetScheduleDetailsRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.scheduleID = scheduleID;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetScheduleDetailsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.SetScheduleDaysResponse ParsecService.IntegrationServiceSoap.SetScheduleDays(ParsecService.SetScheduleDaysRequest request) {
            return base.Channel.SetScheduleDays(request);
        }
        
        public ParsecService.BaseResult SetScheduleDays(System.Guid sessionID, System.Guid scheduleID, ParsecService.ScheduleDay[] days) {
            ParsecService.SetScheduleDaysRequest inValue = new ParsecService.SetScheduleDaysRequest();
            inValue.Body = new ParsecService.SetScheduleDaysRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.scheduleID = scheduleID;
            inValue.Body.days = days;
            ParsecService.SetScheduleDaysResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).SetScheduleDays(inValue);
            return retVal.Body.SetScheduleDaysResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.SetScheduleDaysResponse> ParsecService.IntegrationServiceSoap.SetScheduleDaysAsync(ParsecService.SetScheduleDaysRequest request) {
            return base.Channel.SetScheduleDaysAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.SetScheduleDaysResponse> SetScheduleDaysAsync(System.Guid sessionID, System.Guid scheduleID, ParsecService.ScheduleDay[] days) {
            ParsecService.SetScheduleDaysRequest inValue = new ParsecService.SetScheduleDaysRequest();
            inValue.Body = new ParsecService.SetScheduleDaysRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.scheduleID = scheduleID;
            inValue.Body.days = days;
            return ((ParsecService.IntegrationServiceSoap)(this)).SetScheduleDaysAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.SetScheduleFixResponse ParsecService.IntegrationServiceSoap.SetScheduleFix(ParsecService.SetScheduleFixRequest request) {
            return base.Channel.SetScheduleFix(request);
        }
        
        public ParsecService.BaseResult SetScheduleFix(System.Guid sessionID, System.Guid scheduleID, ParsecService.ScheduleFix[] fixes) {
            ParsecService.SetScheduleFixRequest inValue = new ParsecService.SetScheduleFixRequest();
            inValue.Body = new ParsecService.SetScheduleFixRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.scheduleID = scheduleID;
            inValue.Body.fixes = fixes;
            ParsecService.SetScheduleFixResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).SetScheduleFix(inValue);
            return retVal.Body.SetScheduleFixResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.SetScheduleFixResponse> ParsecService.IntegrationServiceSoap.SetScheduleFixAsync(ParsecService.SetScheduleFixRequest request) {
            return base.Channel.SetScheduleFixAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.SetScheduleFixResponse> SetScheduleFixAsync(System.Guid sessionID, System.Guid scheduleID, ParsecService.ScheduleFix[] fixes) {
            ParsecService.SetScheduleFixRequest inValue = new ParsecService.SetScheduleFixRequest();
            inValue.Body = new ParsecService.SetScheduleFixRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.scheduleID = scheduleID;
            inValue.Body.fixes = fixes;
            return ((ParsecService.IntegrationServiceSoap)(this)).SetScheduleFixAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.DeleteScheduleDaysResponse ParsecService.IntegrationServiceSoap.DeleteScheduleDays(ParsecService.DeleteScheduleDaysRequest request) {
            return base.Channel.DeleteScheduleDays(request);
        }
        
        public ParsecService.BaseResult DeleteScheduleDays(System.Guid sessionID, System.Guid scheduleID, ParsecService.ArrayOfDateTime days) {
            ParsecService.DeleteScheduleDaysRequest inValue = new ParsecService.DeleteScheduleDaysRequest();
            inValue.Body = new ParsecService.DeleteScheduleDaysRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.scheduleID = scheduleID;
            inValue.Body.days = days;
            ParsecService.DeleteScheduleDaysResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).DeleteScheduleDays(inValue);
            return retVal.Body.DeleteScheduleDaysResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.DeleteScheduleDaysResponse> ParsecService.IntegrationServiceSoap.DeleteScheduleDaysAsync(ParsecService.DeleteScheduleDaysRequest request) {
            return base.Channel.DeleteScheduleDaysAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.DeleteScheduleDaysResponse> DeleteScheduleDaysAsync(System.Guid sessionID, System.Guid scheduleID, ParsecService.ArrayOfDateTime days) {
            ParsecService.DeleteScheduleDaysRequest inValue = new ParsecService.DeleteScheduleDaysRequest();
            inValue.Body = new ParsecService.DeleteScheduleDaysRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.scheduleID = scheduleID;
            inValue.Body.days = days;
            return ((ParsecService.IntegrationServiceSoap)(this)).DeleteScheduleDaysAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetHolidaysResponse ParsecService.IntegrationServiceSoap.GetHolidays(ParsecService.GetHolidaysRequest request) {
            return base.Channel.GetHolidays(request);
        }
        
        public ParsecService.Holiday[] GetHolidays(System.Guid sessionID) {
            ParsecService.GetHolidaysRequest inValue = new ParsecService.GetHolidaysRequest();
            inValue.Body = new ParsecService.GetHolidaysRequestBody();
            inValue.Body.sessionID = sessionID;
            ParsecService.GetHolidaysResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetHolidays(inValue);
            return retVal.Body.GetHolidaysResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetHolidaysResponse> ParsecService.IntegrationServiceSoap.GetHolidaysAsync(ParsecService.GetHolidaysRequest request) {
            return base.Channel.GetHolidaysAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetHolidaysResponse> GetHolidaysAsync(System.Guid sessionID) {
            ParsecService.GetHolidaysRequest inValue = new ParsecService.GetHolidaysRequest();
            inValue.Body = new ParsecService.GetHolidaysRequestBody();
            inValue.Body.sessionID = sessionID;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetHolidaysAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.SetHolidaysResponse ParsecService.IntegrationServiceSoap.SetHolidays(ParsecService.SetHolidaysRequest request) {
            return base.Channel.SetHolidays(request);
        }
        
        public ParsecService.BaseResult SetHolidays(System.Guid sessionID, ParsecService.Holiday[] holidays) {
            ParsecService.SetHolidaysRequest inValue = new ParsecService.SetHolidaysRequest();
            inValue.Body = new ParsecService.SetHolidaysRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.holidays = holidays;
            ParsecService.SetHolidaysResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).SetHolidays(inValue);
            return retVal.Body.SetHolidaysResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.SetHolidaysResponse> ParsecService.IntegrationServiceSoap.SetHolidaysAsync(ParsecService.SetHolidaysRequest request) {
            return base.Channel.SetHolidaysAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.SetHolidaysResponse> SetHolidaysAsync(System.Guid sessionID, ParsecService.Holiday[] holidays) {
            ParsecService.SetHolidaysRequest inValue = new ParsecService.SetHolidaysRequest();
            inValue.Body = new ParsecService.SetHolidaysRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.holidays = holidays;
            return ((ParsecService.IntegrationServiceSoap)(this)).SetHolidaysAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.DeleteHolidaysResponse ParsecService.IntegrationServiceSoap.DeleteHolidays(ParsecService.DeleteHolidaysRequest request) {
            return base.Channel.DeleteHolidays(request);
        }
        
        public ParsecService.BaseResult DeleteHolidays(System.Guid sessionID, ParsecService.Holiday[] holidays) {
            ParsecService.DeleteHolidaysRequest inValue = new ParsecService.DeleteHolidaysRequest();
            inValue.Body = new ParsecService.DeleteHolidaysRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.holidays = holidays;
            ParsecService.DeleteHolidaysResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).DeleteHolidays(inValue);
            return retVal.Body.DeleteHolidaysResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.DeleteHolidaysResponse> ParsecService.IntegrationServiceSoap.DeleteHolidaysAsync(ParsecService.DeleteHolidaysRequest request) {
            return base.Channel.DeleteHolidaysAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.DeleteHolidaysResponse> DeleteHolidaysAsync(System.Guid sessionID, ParsecService.Holiday[] holidays) {
            ParsecService.DeleteHolidaysRequest inValue = new ParsecService.DeleteHolidaysRequest();
            inValue.Body = new ParsecService.DeleteHolidaysRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.holidays = holidays;
            return ((ParsecService.IntegrationServiceSoap)(this)).DeleteHolidaysAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetAccessGroupsResponse ParsecService.IntegrationServiceSoap.GetAccessGroups(ParsecService.GetAccessGroupsRequest request) {
            return base.Channel.GetAccessGroups(request);
        }
        
        public ParsecService.AccessGroup[] GetAccessGroups(System.Guid sessionID) {
            ParsecService.GetAccessGroupsRequest inValue = new ParsecService.GetAccessGroupsRequest();
            inValue.Body = new ParsecService.GetAccessGroupsRequestBody();
            inValue.Body.sessionID = sessionID;
            ParsecService.GetAccessGroupsResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetAccessGroups(inValue);
            return retVal.Body.GetAccessGroupsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetAccessGroupsResponse> ParsecService.IntegrationServiceSoap.GetAccessGroupsAsync(ParsecService.GetAccessGroupsRequest request) {
            return base.Channel.GetAccessGroupsAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetAccessGroupsResponse> GetAccessGroupsAsync(System.Guid sessionID) {
            ParsecService.GetAccessGroupsRequest inValue = new ParsecService.GetAccessGroupsRequest();
            inValue.Body = new ParsecService.GetAccessGroupsRequestBody();
            inValue.Body.sessionID = sessionID;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetAccessGroupsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.CreateAccessGroupResponse ParsecService.IntegrationServiceSoap.CreateAccessGroup(ParsecService.CreateAccessGroupRequest request) {
            return base.Channel.CreateAccessGroup(request);
        }
        
        public ParsecService.GuidResult CreateAccessGroup(System.Guid sessionID, string groupName, System.Guid scheduleID, ParsecService.ArrayOfGuid territories) {
            ParsecService.CreateAccessGroupRequest inValue = new ParsecService.CreateAccessGroupRequest();
            inValue.Body = new ParsecService.CreateAccessGroupRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.groupName = groupName;
            inValue.Body.scheduleID = scheduleID;
            inValue.Body.territories = territories;
            ParsecService.CreateAccessGroupResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).CreateAccessGroup(inValue);
            return retVal.Body.CreateAccessGroupResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.CreateAccessGroupResponse> ParsecService.IntegrationServiceSoap.CreateAccessGroupAsync(ParsecService.CreateAccessGroupRequest request) {
            return base.Channel.CreateAccessGroupAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.CreateAccessGroupResponse> CreateAccessGroupAsync(System.Guid sessionID, string groupName, System.Guid scheduleID, ParsecService.ArrayOfGuid territories) {
            ParsecService.CreateAccessGroupRequest inValue = new ParsecService.CreateAccessGroupRequest();
            inValue.Body = new ParsecService.CreateAccessGroupRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.groupName = groupName;
            inValue.Body.scheduleID = scheduleID;
            inValue.Body.territories = territories;
            return ((ParsecService.IntegrationServiceSoap)(this)).CreateAccessGroupAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.CreateTempAccessGroupResponse ParsecService.IntegrationServiceSoap.CreateTempAccessGroup(ParsecService.CreateTempAccessGroupRequest request) {
            return base.Channel.CreateTempAccessGroup(request);
        }
        
        public ParsecService.GuidResult CreateTempAccessGroup(System.Guid sessionID, System.Guid scheduleID, ParsecService.ArrayOfGuid territories) {
            ParsecService.CreateTempAccessGroupRequest inValue = new ParsecService.CreateTempAccessGroupRequest();
            inValue.Body = new ParsecService.CreateTempAccessGroupRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.scheduleID = scheduleID;
            inValue.Body.territories = territories;
            ParsecService.CreateTempAccessGroupResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).CreateTempAccessGroup(inValue);
            return retVal.Body.CreateTempAccessGroupResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.CreateTempAccessGroupResponse> ParsecService.IntegrationServiceSoap.CreateTempAccessGroupAsync(ParsecService.CreateTempAccessGroupRequest request) {
            return base.Channel.CreateTempAccessGroupAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.CreateTempAccessGroupResponse> CreateTempAccessGroupAsync(System.Guid sessionID, System.Guid scheduleID, ParsecService.ArrayOfGuid territories) {
            ParsecService.CreateTempAccessGroupRequest inValue = new ParsecService.CreateTempAccessGroupRequest();
            inValue.Body = new ParsecService.CreateTempAccessGroupRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.scheduleID = scheduleID;
            inValue.Body.territories = territories;
            return ((ParsecService.IntegrationServiceSoap)(this)).CreateTempAccessGroupAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.DeleteAccessGroupResponse ParsecService.IntegrationServiceSoap.DeleteAccessGroup(ParsecService.DeleteAccessGroupRequest request) {
            return base.Channel.DeleteAccessGroup(request);
        }
        
        public ParsecService.BaseResult DeleteAccessGroup(System.Guid sessionID, System.Guid accessGroupID) {
            ParsecService.DeleteAccessGroupRequest inValue = new ParsecService.DeleteAccessGroupRequest();
            inValue.Body = new ParsecService.DeleteAccessGroupRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.accessGroupID = accessGroupID;
            ParsecService.DeleteAccessGroupResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).DeleteAccessGroup(inValue);
            return retVal.Body.DeleteAccessGroupResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.DeleteAccessGroupResponse> ParsecService.IntegrationServiceSoap.DeleteAccessGroupAsync(ParsecService.DeleteAccessGroupRequest request) {
            return base.Channel.DeleteAccessGroupAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.DeleteAccessGroupResponse> DeleteAccessGroupAsync(System.Guid sessionID, System.Guid accessGroupID) {
            ParsecService.DeleteAccessGroupRequest inValue = new ParsecService.DeleteAccessGroupRequest();
            inValue.Body = new ParsecService.DeleteAccessGroupRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.accessGroupID = accessGroupID;
            return ((ParsecService.IntegrationServiceSoap)(this)).DeleteAccessGroupAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetSubAccessGroupsResponse ParsecService.IntegrationServiceSoap.GetSubAccessGroups(ParsecService.GetSubAccessGroupsRequest request) {
            return base.Channel.GetSubAccessGroups(request);
        }
        
        public ParsecService.SubAccessGroup[] GetSubAccessGroups(System.Guid sessionID, System.Guid accessGroupID) {
            ParsecService.GetSubAccessGroupsRequest inValue = new ParsecService.GetSubAccessGroupsRequest();
            inValue.Body = new ParsecService.GetSubAccessGroupsRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.accessGroupID = accessGroupID;
            ParsecService.GetSubAccessGroupsResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetSubAccessGroups(inValue);
            return retVal.Body.GetSubAccessGroupsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetSubAccessGroupsResponse> ParsecService.IntegrationServiceSoap.GetSubAccessGroupsAsync(ParsecService.GetSubAccessGroupsRequest request) {
            return base.Channel.GetSubAccessGroupsAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetSubAccessGroupsResponse> GetSubAccessGroupsAsync(System.Guid sessionID, System.Guid accessGroupID) {
            ParsecService.GetSubAccessGroupsRequest inValue = new ParsecService.GetSubAccessGroupsRequest();
            inValue.Body = new ParsecService.GetSubAccessGroupsRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.accessGroupID = accessGroupID;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetSubAccessGroupsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.AddSubAccessGroupResponse ParsecService.IntegrationServiceSoap.AddSubAccessGroup(ParsecService.AddSubAccessGroupRequest request) {
            return base.Channel.AddSubAccessGroup(request);
        }
        
        public ParsecService.GuidResult AddSubAccessGroup(System.Guid sessionID, System.Guid accessGroupID, System.Guid scheduleID, ParsecService.ArrayOfGuid territories) {
            ParsecService.AddSubAccessGroupRequest inValue = new ParsecService.AddSubAccessGroupRequest();
            inValue.Body = new ParsecService.AddSubAccessGroupRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.accessGroupID = accessGroupID;
            inValue.Body.scheduleID = scheduleID;
            inValue.Body.territories = territories;
            ParsecService.AddSubAccessGroupResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).AddSubAccessGroup(inValue);
            return retVal.Body.AddSubAccessGroupResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.AddSubAccessGroupResponse> ParsecService.IntegrationServiceSoap.AddSubAccessGroupAsync(ParsecService.AddSubAccessGroupRequest request) {
            return base.Channel.AddSubAccessGroupAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.AddSubAccessGroupResponse> AddSubAccessGroupAsync(System.Guid sessionID, System.Guid accessGroupID, System.Guid scheduleID, ParsecService.ArrayOfGuid territories) {
            ParsecService.AddSubAccessGroupRequest inValue = new ParsecService.AddSubAccessGroupRequest();
            inValue.Body = new ParsecService.AddSubAccessGroupRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.accessGroupID = accessGroupID;
            inValue.Body.scheduleID = scheduleID;
            inValue.Body.territories = territories;
            return ((ParsecService.IntegrationServiceSoap)(this)).AddSubAccessGroupAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.DeleteSubAccessGroupResponse ParsecService.IntegrationServiceSoap.DeleteSubAccessGroup(ParsecService.DeleteSubAccessGroupRequest request) {
            return base.Channel.DeleteSubAccessGroup(request);
        }
        
        public ParsecService.BaseResult DeleteSubAccessGroup(System.Guid sessionID, System.Guid accessGroupID, System.Guid subGroupID) {
            ParsecService.DeleteSubAccessGroupRequest inValue = new ParsecService.DeleteSubAccessGroupRequest();
            inValue.Body = new ParsecService.DeleteSubAccessGroupRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.accessGroupID = accessGroupID;
            inValue.Body.subGroupID = subGroupID;
            ParsecService.DeleteSubAccessGroupResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).DeleteSubAccessGroup(inValue);
            return retVal.Body.DeleteSubAccessGroupResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.DeleteSubAccessGroupResponse> ParsecService.IntegrationServiceSoap.DeleteSubAccessGroupAsync(ParsecService.DeleteSubAccessGroupRequest request) {
            return base.Channel.DeleteSubAccessGroupAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.DeleteSubAccessGroupResponse> DeleteSubAccessGroupAsync(System.Guid sessionID, System.Guid accessGroupID, System.Guid subGroupID) {
            ParsecService.DeleteSubAccessGroupRequest inValue = new ParsecService.DeleteSubAccessGroupRequest();
            inValue.Body = new ParsecService.DeleteSubAccessGroupRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.accessGroupID = accessGroupID;
            inValue.Body.subGroupID = subGroupID;
            return ((ParsecService.IntegrationServiceSoap)(this)).DeleteSubAccessGroupAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetInheritedAccessGroupsResponse ParsecService.IntegrationServiceSoap.GetInheritedAccessGroups(ParsecService.GetInheritedAccessGroupsRequest request) {
            return base.Channel.GetInheritedAccessGroups(request);
        }
        
        public ParsecService.ArrayOfGuid GetInheritedAccessGroups(System.Guid sessionID, System.Guid accessGroupID) {
            ParsecService.GetInheritedAccessGroupsRequest inValue = new ParsecService.GetInheritedAccessGroupsRequest();
            inValue.Body = new ParsecService.GetInheritedAccessGroupsRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.accessGroupID = accessGroupID;
            ParsecService.GetInheritedAccessGroupsResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetInheritedAccessGroups(inValue);
            return retVal.Body.GetInheritedAccessGroupsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetInheritedAccessGroupsResponse> ParsecService.IntegrationServiceSoap.GetInheritedAccessGroupsAsync(ParsecService.GetInheritedAccessGroupsRequest request) {
            return base.Channel.GetInheritedAccessGroupsAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetInheritedAccessGroupsResponse> GetInheritedAccessGroupsAsync(System.Guid sessionID, System.Guid accessGroupID) {
            ParsecService.GetInheritedAccessGroupsRequest inValue = new ParsecService.GetInheritedAccessGroupsRequest();
            inValue.Body = new ParsecService.GetInheritedAccessGroupsRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.accessGroupID = accessGroupID;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetInheritedAccessGroupsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.SetInheritedAccessGroupsResponse ParsecService.IntegrationServiceSoap.SetInheritedAccessGroups(ParsecService.SetInheritedAccessGroupsRequest request) {
            return base.Channel.SetInheritedAccessGroups(request);
        }
        
        public ParsecService.BaseResult SetInheritedAccessGroups(System.Guid sessionID, System.Guid accessGroupID, ParsecService.ArrayOfGuid inheritedGroups) {
            ParsecService.SetInheritedAccessGroupsRequest inValue = new ParsecService.SetInheritedAccessGroupsRequest();
            inValue.Body = new ParsecService.SetInheritedAccessGroupsRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.accessGroupID = accessGroupID;
            inValue.Body.inheritedGroups = inheritedGroups;
            ParsecService.SetInheritedAccessGroupsResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).SetInheritedAccessGroups(inValue);
            return retVal.Body.SetInheritedAccessGroupsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.SetInheritedAccessGroupsResponse> ParsecService.IntegrationServiceSoap.SetInheritedAccessGroupsAsync(ParsecService.SetInheritedAccessGroupsRequest request) {
            return base.Channel.SetInheritedAccessGroupsAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.SetInheritedAccessGroupsResponse> SetInheritedAccessGroupsAsync(System.Guid sessionID, System.Guid accessGroupID, ParsecService.ArrayOfGuid inheritedGroups) {
            ParsecService.SetInheritedAccessGroupsRequest inValue = new ParsecService.SetInheritedAccessGroupsRequest();
            inValue.Body = new ParsecService.SetInheritedAccessGroupsRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.accessGroupID = accessGroupID;
            inValue.Body.inheritedGroups = inheritedGroups;
            return ((ParsecService.IntegrationServiceSoap)(this)).SetInheritedAccessGroupsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetRootTerritoryResponse ParsecService.IntegrationServiceSoap.GetRootTerritory(ParsecService.GetRootTerritoryRequest request) {
            return base.Channel.GetRootTerritory(request);
        }
        
        public ParsecService.Territory GetRootTerritory(System.Guid sessionID) {
            ParsecService.GetRootTerritoryRequest inValue = new ParsecService.GetRootTerritoryRequest();
            inValue.Body = new ParsecService.GetRootTerritoryRequestBody();
            inValue.Body.sessionID = sessionID;
            ParsecService.GetRootTerritoryResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetRootTerritory(inValue);
            return retVal.Body.GetRootTerritoryResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetRootTerritoryResponse> ParsecService.IntegrationServiceSoap.GetRootTerritoryAsync(ParsecService.GetRootTerritoryRequest request) {
            return base.Channel.GetRootTerritoryAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetRootTerritoryResponse> GetRootTerritoryAsync(System.Guid sessionID) {
            ParsecService.GetRootTerritoryRequest inValue = new ParsecService.GetRootTerritoryRequest();
            inValue.Body = new ParsecService.GetRootTerritoryRequestBody();
            inValue.Body.sessionID = sessionID;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetRootTerritoryAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetTerritoryResponse ParsecService.IntegrationServiceSoap.GetTerritory(ParsecService.GetTerritoryRequest request) {
            return base.Channel.GetTerritory(request);
        }
        
        public ParsecService.Territory GetTerritory(System.Guid sessionID, System.Guid territoryID) {
            ParsecService.GetTerritoryRequest inValue = new ParsecService.GetTerritoryRequest();
            inValue.Body = new ParsecService.GetTerritoryRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.territoryID = territoryID;
            ParsecService.GetTerritoryResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetTerritory(inValue);
            return retVal.Body.GetTerritoryResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetTerritoryResponse> ParsecService.IntegrationServiceSoap.GetTerritoryAsync(ParsecService.GetTerritoryRequest request) {
            return base.Channel.GetTerritoryAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetTerritoryResponse> GetTerritoryAsync(System.Guid sessionID, System.Guid territoryID) {
            ParsecService.GetTerritoryRequest inValue = new ParsecService.GetTerritoryRequest();
            inValue.Body = new ParsecService.GetTerritoryRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.territoryID = territoryID;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetTerritoryAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetRootOrgUnitResponse ParsecService.IntegrationServiceSoap.GetRootOrgUnit(ParsecService.GetRootOrgUnitRequest request) {
            return base.Channel.GetRootOrgUnit(request);
        }
        
        public ParsecService.OrgUnit GetRootOrgUnit(System.Guid sessionID) {
            ParsecService.GetRootOrgUnitRequest inValue = new ParsecService.GetRootOrgUnitRequest();
            inValue.Body = new ParsecService.GetRootOrgUnitRequestBody();
            inValue.Body.sessionID = sessionID;
            ParsecService.GetRootOrgUnitResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetRootOrgUnit(inValue);
            return retVal.Body.GetRootOrgUnitResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetRootOrgUnitResponse> ParsecService.IntegrationServiceSoap.GetRootOrgUnitAsync(ParsecService.GetRootOrgUnitRequest request) {
            return base.Channel.GetRootOrgUnitAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetRootOrgUnitResponse> GetRootOrgUnitAsync(System.Guid sessionID) {
            ParsecService.GetRootOrgUnitRequest inValue = new ParsecService.GetRootOrgUnitRequest();
            inValue.Body = new ParsecService.GetRootOrgUnitRequestBody();
            inValue.Body.sessionID = sessionID;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetRootOrgUnitAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetDomainsResponse ParsecService.IntegrationServiceSoap.GetDomains(ParsecService.GetDomainsRequest request) {
            return base.Channel.GetDomains(request);
        }
        
        public ParsecService.Domain[] GetDomains() {
            ParsecService.GetDomainsRequest inValue = new ParsecService.GetDomainsRequest();
            inValue.Body = new ParsecService.GetDomainsRequestBody();
            ParsecService.GetDomainsResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetDomains(inValue);
            return retVal.Body.GetDomainsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetDomainsResponse> ParsecService.IntegrationServiceSoap.GetDomainsAsync(ParsecService.GetDomainsRequest request) {
            return System.Threading.Tasks.Task.Run(() => base.Channel.GetDomains(request)); // Mono's WCF runs a Task operation as a synchronous one returning a Task
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetDomainsResponse> GetDomainsAsync() {
            ParsecService.GetDomainsRequest inValue = new ParsecService.GetDomainsRequest();
            inValue.Body = new ParsecService.GetDomainsRequestBody();
            return ((ParsecService.IntegrationServiceSoap)(this)).GetDomainsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.CreateVisitorRequestResponse ParsecService.IntegrationServiceSoap.CreateVisitorRequest(ParsecService.CreateVisitorRequestRequest request) {
            return base.Channel.CreateVisitorRequest(request);
        }
        
        public ParsecService.VisitorRequest CreateVisitorRequest(System.Guid sessionID, ParsecService.VisitorRequest request) {
            ParsecService.CreateVisitorRequestRequest inValue = new ParsecService.CreateVisitorRequestRequest();
            inValue.Body = new ParsecService.CreateVisitorRequestRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.request = request;
            ParsecService.CreateVisitorRequestResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).CreateVisitorRequest(inValue);
            return retVal.Body.CreateVisitorRequestResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.CreateVisitorRequestResponse> ParsecService.IntegrationServiceSoap.CreateVisitorRequestAsync(ParsecService.CreateVisitorRequestRequest request) {
            return base.Channel.CreateVisitorRequestAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.CreateVisitorRequestResponse> CreateVisitorRequestAsync(System.Guid sessionID, ParsecService.VisitorRequest request) {
            ParsecService.CreateVisitorRequestRequest inValue = new ParsecService.CreateVisitorRequestRequest();
            inValue.Body = new ParsecService.CreateVisitorRequestRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.request = request;
            return ((ParsecService.IntegrationServiceSoap)(this)).CreateVisitorRequestAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.DeleteIssuedVisitorRequestResponse ParsecService.IntegrationServiceSoap.DeleteIssuedVisitorRequest(ParsecService.DeleteIssuedVisitorRequestRequest request) {
            return base.Channel.DeleteIssuedVisitorRequest(request);
        }
        
        public ParsecService.BaseResult DeleteIssuedVisitorRequest(System.Guid sessionID, System.Guid requestID) {
            ParsecService.DeleteIssuedVisitorRequestRequest inValue = new ParsecService.DeleteIssuedVisitorRequestRequest();
            inValue.Body = new ParsecService.DeleteIssuedVisitorRequestRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.requestID = requestID;
            ParsecService.DeleteIssuedVisitorRequestResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).DeleteIssuedVisitorRequest(inValue);
            return retVal.Body.DeleteIssuedVisitorRequestResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.DeleteIssuedVisitorRequestResponse> ParsecService.IntegrationServiceSoap.DeleteIssuedVisitorRequestAsync(ParsecService.DeleteIssuedVisitorRequestRequest request) {
            return base.Channel.DeleteIssuedVisitorRequestAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.DeleteIssuedVisitorRequestResponse> DeleteIssuedVisitorRequestAsync(System.Guid sessionID, System.Guid requestID) {
            ParsecService.DeleteIssuedVisitorRequestRequest inValue = new ParsecService.DeleteIssuedVisitorRequestRequest();
            inValue.Body = new ParsecService.DeleteIssuedVisitorRequestRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.requestID = requestID;
            return ((ParsecService.IntegrationServiceSoap)(this)).DeleteIssuedVisitorRequestAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetIssuedVisitorRequestsResponse ParsecService.IntegrationServiceSoap.GetIssuedVisitorRequests(ParsecService.GetIssuedVisitorRequestsRequest request) {
            return base.Channel.GetIssuedVisitorRequests(request);
        }
        
        public ParsecService.VisitorRequest[] GetIssuedVisitorRequests(System.Guid sessionID) {
            ParsecService.GetIssuedVisitorRequestsRequest inValue = new ParsecService.GetIssuedVisitorRequestsRequest();
            inValue.Body = new ParsecService.GetIssuedVisitorRequestsRequestBody();
            inValue.Body.sessionID = sessionID;
            ParsecService.GetIssuedVisitorRequestsResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetIssuedVisitorRequests(inValue);
            return retVal.Body.GetIssuedVisitorRequestsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetIssuedVisitorRequestsResponse> ParsecService.IntegrationServiceSoap.GetIssuedVisitorRequestsAsync(ParsecService.GetIssuedVisitorRequestsRequest request) {
            return base.Channel.GetIssuedVisitorRequestsAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetIssuedVisitorRequestsResponse> GetIssuedVisitorRequestsAsync(System.Guid sessionID) {
            ParsecService.GetIssuedVisitorRequestsRequest inValue = new ParsecService.GetIssuedVisitorRequestsRequest();
            inValue.Body = new ParsecService.GetIssuedVisitorRequestsRequestBody();
            inValue.Body.sessionID = sessionID;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetIssuedVisitorRequestsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetVisitorRequestsResponse ParsecService.IntegrationServiceSoap.GetVisitorRequests(ParsecService.GetVisitorRequestsRequest request) {
            return base.Channel.GetVisitorRequests(request);
        }
        
        public ParsecService.VisitorRequest[] GetVisitorRequests(System.Guid sessionID, System.Guid orgUnitID, System.DateTime from, bool issued, bool accepted, bool declined, bool active, bool completed) {
            ParsecService.GetVisitorRequestsRequest inValue = new ParsecService.GetVisitorRequestsRequest();
            inValue.Body = new ParsecService.GetVisitorRequestsRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.orgUnitID = orgUnitID;
            inValue.Body.from = from;
            inValue.Body.issued = issued;
            inValue.Body.accepted = accepted;
            inValue.Body.declined = declined;
            inValue.Body.active = active;
            inValue.Body.completed = completed;
            ParsecService.GetVisitorRequestsResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetVisitorRequests(inValue);
            return retVal.Body.GetVisitorRequestsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetVisitorRequestsResponse> ParsecService.IntegrationServiceSoap.GetVisitorRequestsAsync(ParsecService.GetVisitorRequestsRequest request) {
            return base.Channel.GetVisitorRequestsAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetVisitorRequestsResponse> GetVisitorRequestsAsync(System.Guid sessionID, System.Guid orgUnitID, System.DateTime from, bool issued, bool accepted, bool declined, bool active, bool completed) {
            ParsecService.GetVisitorRequestsRequest inValue = new ParsecService.GetVisitorRequestsRequest();
            inValue.Body = new ParsecService.GetVisitorRequestsRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.orgUnitID = orgUnitID;
            inValue.Body.from = from;
            inValue.Body.issued = issued;
            inValue.Body.accepted = accepted;
            inValue.Body.declined = declined;
            inValue.Body.active = active;
            inValue.Body.completed = completed;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetVisitorRequestsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetVisitorRequestResponse ParsecService.IntegrationServiceSoap.GetVisitorRequest(ParsecService.GetVisitorRequestRequest request) {
            return base.Channel.GetVisitorRequest(request);
        }
        
        public ParsecService.VisitorRequest GetVisitorRequest(System.Guid sessionID, System.Guid requestID) {
            ParsecService.GetVisitorRequestRequest inValue = new ParsecService.GetVisitorRequestRequest();
            inValue.Body = new ParsecService.GetVisitorRequestRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.requestID = requestID;
            ParsecService.GetVisitorRequestResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetVisitorRequest(inValue);
            return retVal.Body.GetVisitorRequestResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetVisitorRequestResponse> ParsecService.IntegrationServiceSoap.GetVisitorRequestAsync(ParsecService.GetVisitorRequestRequest request) {
            return base.Channel.GetVisitorRequestAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetVisitorRequestResponse> GetVisitorRequestAsync(System.Guid sessionID, System.Guid requestID) {
            ParsecService.GetVisitorRequestRequest inValue = new ParsecService.GetVisitorRequestRequest();
            inValue.Body = new ParsecService.GetVisitorRequestRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.requestID = requestID;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetVisitorRequestAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.SaveVisitorRequestResponse ParsecService.IntegrationServiceSoap.SaveVisitorRequest(ParsecService.SaveVisitorRequestRequest request) {
            return base.Channel.SaveVisitorRequest(request);
        }
        
        public ParsecService.BaseResult SaveVisitorRequest(System.Guid sessionID, ParsecService.VisitorRequest request) {
            ParsecService.SaveVisitorRequestRequest inValue = new ParsecService.SaveVisitorRequestRequest();
            inValue.Body = new ParsecService.SaveVisitorRequestRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.request = request;
            ParsecService.SaveVisitorRequestResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).SaveVisitorRequest(inValue);
            return retVal.Body.SaveVisitorRequestResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.SaveVisitorRequestResponse> ParsecService.IntegrationServiceSoap.SaveVisitorRequestAsync(ParsecService.SaveVisitorRequestRequest request) {
            return base.Channel.SaveVisitorRequestAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.SaveVisitorRequestResponse> SaveVisitorRequestAsync(System.Guid sessionID, ParsecService.VisitorRequest request) {
            ParsecService.SaveVisitorRequestRequest inValue = new ParsecService.SaveVisitorRequestRequest();
            inValue.Body = new ParsecService.SaveVisitorRequestRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.request = request;
            return ((ParsecService.IntegrationServiceSoap)(this)).SaveVisitorRequestAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.OpenEventHistorySessionResponse ParsecService.IntegrationServiceSoap.OpenEventHistorySession(ParsecService.OpenEventHistorySessionRequest request) {
            return base.Channel.OpenEventHistorySession(request);
        }
        
        public ParsecService.GuidResult OpenEventHistorySession(System.Guid sessionID, ParsecService.EventHistoryQueryParams parameters) {
            ParsecService.OpenEventHistorySessionRequest inValue = new ParsecService.OpenEventHistorySessionRequest();
            inValue.Body = new ParsecService.OpenEventHistorySessionRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.parameters = parameters;
            ParsecService.OpenEventHistorySessionResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).OpenEventHistorySession(inValue);
            return retVal.Body.OpenEventHistorySessionResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.OpenEventHistorySessionResponse> ParsecService.IntegrationServiceSoap.OpenEventHistorySessionAsync(ParsecService.OpenEventHistorySessionRequest request) {
            return base.Channel.OpenEventHistorySessionAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.OpenEventHistorySessionResponse> OpenEventHistorySessionAsync(System.Guid sessionID, ParsecService.EventHistoryQueryParams parameters) {
            ParsecService.OpenEventHistorySessionRequest inValue = new ParsecService.OpenEventHistorySessionRequest();
            inValue.Body = new ParsecService.OpenEventHistorySessionRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.parameters = parameters;
            return ((ParsecService.IntegrationServiceSoap)(this)).OpenEventHistorySessionAsync(inValue);
        }
        
        public void CloseEventHistorySession(System.Guid sessionID, System.Guid eventHistorySessionID) {
            base.Channel.CloseEventHistorySession(sessionID, eventHistorySessionID);
        }
        
        public System.Threading.Tasks.Task CloseEventHistorySessionAsync(System.Guid sessionID, System.Guid eventHistorySessionID) {
            return base.Channel.CloseEventHistorySessionAsync(sessionID, eventHistorySessionID);
        }
        
        public int GetEventHistoryResultCount(System.Guid sessionID, System.Guid eventHistorySessionID) {
            return base.Channel.GetEventHistoryResultCount(sessionID, eventHistorySessionID);
        }
        
        public System.Threading.Tasks.Task<int> GetEventHistoryResultCountAsync(System.Guid sessionID, System.Guid eventHistorySessionID) {
            return base.Channel.GetEventHistoryResultCountAsync(sessionID, eventHistorySessionID);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetEventHistoryResultResponse ParsecService.IntegrationServiceSoap.GetEventHistoryResult(ParsecService.GetEventHistoryResultRequest request) {
            return base.Channel.GetEventHistoryResult(request);
        }
        
        public ParsecService.EventObject[] GetEventHistoryResult(System.Guid sessionID, System.Guid eventHistorySessionID, ParsecService.ArrayOfGuid fields, int offset, int count) {
            ParsecService.GetEventHistoryResultRequest inValue = new ParsecService.GetEventHistoryResultRequest();
            inValue.Body = new ParsecService.GetEventHistoryResultRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.eventHistorySessionID = eventHistorySessionID;
            inValue.Body.fields = fields;
            inValue.Body.offset = offset;
            inValue.Body.count = count;
            ParsecService.GetEventHistoryResultResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetEventHistoryResult(inValue);
            return retVal.Body.GetEventHistoryResultResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetEventHistoryResultResponse> ParsecService.IntegrationServiceSoap.GetEventHistoryResultAsync(ParsecService.GetEventHistoryResultRequest request) {
            return base.Channel.GetEventHistoryResultAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetEventHistoryResultResponse> GetEventHistoryResultAsync(System.Guid sessionID, System.Guid eventHistorySessionID, ParsecService.ArrayOfGuid fields, int offset, int count) {
            ParsecService.GetEventHistoryResultRequest inValue = new ParsecService.GetEventHistoryResultRequest();
            inValue.Body = new ParsecService.GetEventHistoryResultRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.eventHistorySessionID = eventHistorySessionID;
            inValue.Body.fields = fields;
            inValue.Body.offset = offset;
            inValue.Body.count = count;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetEventHistoryResultAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.FindPersonByIdentifierResponse ParsecService.IntegrationServiceSoap.FindPersonByIdentifier(ParsecService.FindPersonByIdentifierRequest request) {
            return base.Channel.FindPersonByIdentifier(request);
        }
        
        public ParsecService.Person FindPersonByIdentifier(System.Guid sessionID, string cardCode) {
            ParsecService.FindPersonByIdentifierRequest inValue = new ParsecService.FindPersonByIdentifierRequest();
            inValue.Body = new ParsecService.FindPersonByIdentifierRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.cardCode = cardCode;
            ParsecService.FindPersonByIdentifierResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).FindPersonByIdentifier(inValue);
            return retVal.Body.FindPersonByIdentifierResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.FindPersonByIdentifierResponse> ParsecService.IntegrationServiceSoap.FindPersonByIdentifierAsync(ParsecService.FindPersonByIdentifierRequest request) {
            return base.Channel.FindPersonByIdentifierAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.FindPersonByIdentifierResponse> FindPersonByIdentifierAsync(System.Guid sessionID, string cardCode) {
            ParsecService.FindPersonByIdentifierRequest inValue = new ParsecService.FindPersonByIdentifierRequest();
            inValue.Body = new ParsecService.FindPersonByIdentifierRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.cardCode = cardCode;
            return ((ParsecService.IntegrationServiceSoap)(this)).FindPersonByIdentifierAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.BlockPersonResponse ParsecService.IntegrationServiceSoap.BlockPerson(ParsecService.BlockPersonRequest request) {
            return base.Channel.BlockPerson(request);
        }
        
        public ParsecService.BaseResult BlockPerson(System.Guid personEditSessionID, int typeBlock) {
            ParsecService.BlockPersonRequest inValue = new ParsecService.BlockPersonRequest();
            inValue.Body = new ParsecService.BlockPersonRequestBody();
            inValue.Body.personEditSessionID = personEditSessionID;
            inValue.Body.typeBlock = typeBlock;
            ParsecService.BlockPersonResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).BlockPerson(inValue);
            return retVal.Body.BlockPersonResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.BlockPersonResponse> ParsecService.IntegrationServiceSoap.BlockPersonAsync(ParsecService.BlockPersonRequest request) {
            return base.Channel.BlockPersonAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.BlockPersonResponse> BlockPersonAsync(System.Guid personEditSessionID, int typeBlock) {
            ParsecService.BlockPersonRequest inValue = new ParsecService.BlockPersonRequest();
            inValue.Body = new ParsecService.BlockPersonRequestBody();
            inValue.Body.personEditSessionID = personEditSessionID;
            inValue.Body.typeBlock = typeBlock;
            return ((ParsecService.IntegrationServiceSoap)(this)).BlockPersonAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.UnblockPersonResponse ParsecService.IntegrationServiceSoap.UnblockPerson(ParsecService.UnblockPersonRequest request) {
            return base.Channel.UnblockPerson(request);
        }
        
        public ParsecService.BaseResult UnblockPerson(System.Guid personEditSessionID) {
            ParsecService.UnblockPersonRequest inValue = new ParsecService.UnblockPersonRequest();
            inValue.Body = new ParsecService.UnblockPersonRequestBody();
            inValue.Body.personEditSessionID = personEditSessionID;
            ParsecService.UnblockPersonResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).UnblockPerson(inValue);
            return retVal.Body.UnblockPersonResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.UnblockPersonResponse> ParsecService.IntegrationServiceSoap.UnblockPersonAsync(ParsecService.UnblockPersonRequest request) {
            return base.Channel.UnblockPersonAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.UnblockPersonResponse> UnblockPersonAsync(System.Guid personEditSessionID) {
            ParsecService.UnblockPersonRequest inValue = new ParsecService.UnblockPersonRequest();
            inValue.Body = new ParsecService.UnblockPersonRequestBody();
            inValue.Body.personEditSessionID = personEditSessionID;
            return ((ParsecService.IntegrationServiceSoap)(this)).UnblockPersonAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.CheckRoleResponse ParsecService.IntegrationServiceSoap.CheckRole(ParsecService.CheckRoleRequest request) {
            return base.Channel.CheckRole(request);
        }
        
        public ParsecService.BaseResult CheckRole(System.Guid sessionID, string roleName) {
            ParsecService.CheckRoleRequest inValue = new ParsecService.CheckRoleRequest();
            inValue.Body = new ParsecService.CheckRoleRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.roleName = roleName;
            ParsecService.CheckRoleResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).CheckRole(inValue);
            return retVal.Body.CheckRoleResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.CheckRoleResponse> ParsecService.IntegrationServiceSoap.CheckRoleAsync(ParsecService.CheckRoleRequest request) {
            return base.Channel.CheckRoleAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.CheckRoleResponse> CheckRoleAsync(System.Guid sessionID, string roleName) {
            ParsecService.CheckRoleRequest inValue = new ParsecService.CheckRoleRequest();
            inValue.Body = new ParsecService.CheckRoleRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.roleName = roleName;
            return ((ParsecService.IntegrationServiceSoap)(this)).CheckRoleAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetPersonScheduleFixesResponse ParsecService.IntegrationServiceSoap.GetPersonScheduleFixes(ParsecService.GetPersonScheduleFixesRequest request) {
            return base.Channel.GetPersonScheduleFixes(request);
        }
        
        public ParsecService.PersonScheduleFix[] GetPersonScheduleFixes(System.Guid sessionID, System.Guid personID) {
            ParsecService.GetPersonScheduleFixesRequest inValue = new ParsecService.GetPersonScheduleFixesRequest();
            inValue.Body = new ParsecService.GetPersonScheduleFixesRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.personID = personID;
            ParsecService.GetPersonScheduleFixesResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetPersonScheduleFixes(inValue);
            return retVal.Body.GetPersonScheduleFixesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetPersonScheduleFixesResponse> ParsecService.IntegrationServiceSoap.GetPersonScheduleFixesAsync(ParsecService.GetPersonScheduleFixesRequest request) {
            return System.Threading.Tasks.Task.Run(() => base.Channel.GetPersonScheduleFixes(request)); // Mono's WCF runs a Task operation as a synchronous one returning a Task
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetPersonScheduleFixesResponse> GetPersonScheduleFixesAsync(System.Guid sessionID, System.Guid personID) {
            ParsecService.GetPersonScheduleFixesRequest inValue = new ParsecService.GetPersonScheduleFixesRequest();
            inValue.Body = new ParsecService.GetPersonScheduleFixesRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.personID = personID;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetPersonScheduleFixesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.AddPersonScheduleFixResponse ParsecService.IntegrationServiceSoap.AddPersonScheduleFix(ParsecService.AddPersonScheduleFixRequest request) {
            return base.Channel.AddPersonScheduleFix(request);
        }
        
        public ParsecService.GuidResult AddPersonScheduleFix(System.Guid sessionID, ParsecService.PersonScheduleFix fix) {
            ParsecService.AddPersonScheduleFixRequest inValue = new ParsecService.AddPersonScheduleFixRequest();
            inValue.Body = new ParsecService.AddPersonScheduleFixRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.fix = fix;
            ParsecService.AddPersonScheduleFixResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).AddPersonScheduleFix(inValue);
            return retVal.Body.AddPersonScheduleFixResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.AddPersonScheduleFixResponse> ParsecService.IntegrationServiceSoap.AddPersonScheduleFixAsync(ParsecService.AddPersonScheduleFixRequest request) {
            return base.Channel.AddPersonScheduleFixAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.AddPersonScheduleFixResponse> AddPersonScheduleFixAsync(System.Guid sessionID, ParsecService.PersonScheduleFix fix) {
            ParsecService.AddPersonScheduleFixRequest inValue = new ParsecService.AddPersonScheduleFixRequest();
            inValue.Body = new ParsecService.AddPersonScheduleFixRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.fix = fix;
            return ((ParsecService.IntegrationServiceSoap)(this)).AddPersonScheduleFixAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.SavePersonScheduleFixResponse ParsecService.IntegrationServiceSoap.SavePersonScheduleFix(ParsecService.SavePersonScheduleFixRequest request) {
            return base.Channel.SavePersonScheduleFix(request);
        }
        
        public ParsecService.BaseResult SavePersonScheduleFix(System.Guid sessionID, ParsecService.PersonScheduleFix fix) {
            ParsecService.SavePersonScheduleFixRequest inValue = new ParsecService.SavePersonScheduleFixRequest();
            inValue.Body = new ParsecService.SavePersonScheduleFixRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.fix = fix;
            ParsecService.SavePersonScheduleFixResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).SavePersonScheduleFix(inValue);
            return retVal.Body.SavePersonScheduleFixResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.SavePersonScheduleFixResponse> ParsecService.IntegrationServiceSoap.SavePersonScheduleFixAsync(ParsecService.SavePersonScheduleFixRequest request) {
            return base.Channel.SavePersonScheduleFixAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.SavePersonScheduleFixResponse> SavePersonScheduleFixAsync(System.Guid sessionID, ParsecService.PersonScheduleFix fix) {
            ParsecService.SavePersonScheduleFixRequest inValue = new ParsecService.SavePersonScheduleFixRequest();
            inValue.Body = new ParsecService.SavePersonScheduleFixRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.fix = fix;
            return ((ParsecService.IntegrationServiceSoap)(this)).SavePersonScheduleFixAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.DeletePersonScheduleFixResponse ParsecService.IntegrationServiceSoap.DeletePersonScheduleFix(ParsecService.DeletePersonScheduleFixRequest request) {
            return base.Channel.DeletePersonScheduleFix(request);
        }
        
        public ParsecService.BaseResult DeletePersonScheduleFix(System.Guid sessionID, System.Guid personID, System.Guid fixID) {
            ParsecService.DeletePersonScheduleFixRequest inValue = new ParsecService.DeletePersonScheduleFixRequest();
            inValue.Body = new ParsecService.DeletePersonScheduleFixRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.personID = personID;
            inValue.Body.fixID = fixID;
            ParsecService.DeletePersonScheduleFixResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).DeletePersonScheduleFix(inValue);
            return retVal.Body.DeletePersonScheduleFixResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.DeletePersonScheduleFixResponse> ParsecService.IntegrationServiceSoap.DeletePersonScheduleFixAsync(ParsecService.DeletePersonScheduleFixRequest request) {
            return base.Channel.DeletePersonScheduleFixAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.DeletePersonScheduleFixResponse> DeletePersonScheduleFixAsync(System.Guid sessionID, System.Guid personID, System.Guid fixID) {
            ParsecService.DeletePersonScheduleFixRequest inValue = new ParsecService.DeletePersonScheduleFixRequest();
            inValue.Body = new ParsecService.DeletePersonScheduleFixRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.personID = personID;
            inValue.Body.fixID = fixID;
            return ((ParsecService.IntegrationServiceSoap)(this)).DeletePersonScheduleFixAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.SendHardwareCommandResponse ParsecService.IntegrationServiceSoap.SendHardwareCommand(ParsecService.SendHardwareCommandRequest request) {
            return base.Channel.SendHardwareCommand(request);
        }
        
        public ParsecService.BaseResult SendHardwareCommand(System.Guid sessionID, System.Guid territoryID, int command) {
            ParsecService.SendHardwareCommandRequest inValue = new ParsecService.SendHardwareCommandRequest();
            inValue.Body = new ParsecService.SendHardwareCommandRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.territoryID = territoryID;
            inValue.Body.command = command;
            ParsecService.SendHardwareCommandResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).SendHardwareCommand(inValue);
            return retVal.Body.SendHardwareCommandResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.SendHardwareCommandResponse> ParsecService.IntegrationServiceSoap.SendHardwareCommandAsync(ParsecService.SendHardwareCommandRequest request) {
            return base.Channel.SendHardwareCommandAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.SendHardwareCommandResponse> SendHardwareCommandAsync(System.Guid sessionID, System.Guid territoryID, int command) {
            ParsecService.SendHardwareCommandRequest inValue = new ParsecService.SendHardwareCommandRequest();
            inValue.Body = new ParsecService.SendHardwareCommandRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.territoryID = territoryID;
            inValue.Body.command = command;
            return ((ParsecService.IntegrationServiceSoap)(this)).SendHardwareCommandAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetHardwareStateResponse ParsecService.IntegrationServiceSoap.GetHardwareState(ParsecService.GetHardwareStateRequest request) {
            return base.Channel.GetHardwareState(request);
        }
        
        public ParsecService.HardwareState[] GetHardwareState(System.Guid sessionID, ParsecService.ArrayOfGuid territoryIDs) {
            ParsecService.GetHardwareStateRequest inValue = new ParsecService.GetHardwareStateRequest();
            inValue.Body = new ParsecService.GetHardwareStateRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.territoryIDs = territoryIDs;
            ParsecService.GetHardwareStateResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetHardwareState(inValue);
            return retVal.Body.GetHardwareStateResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetHardwareStateResponse> ParsecService.IntegrationServiceSoap.GetHardwareStateAsync(ParsecService.GetHardwareStateRequest request) {
            return base.Channel.GetHardwareStateAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetHardwareStateResponse> GetHardwareStateAsync(System.Guid sessionID, ParsecService.ArrayOfGuid territoryIDs) {
            ParsecService.GetHardwareStateRequest inValue = new ParsecService.GetHardwareStateRequest();
            inValue.Body = new ParsecService.GetHardwareStateRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.territoryIDs = territoryIDs;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetHardwareStateAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetHardwareEventsResponse ParsecService.IntegrationServiceSoap.GetHardwareEvents(ParsecService.GetHardwareEventsRequest request) {
            return base.Channel.GetHardwareEvents(request);
        }
        
        public ParsecService.ArrayOfString GetHardwareEvents(System.Guid sessionID, int fromIndex) {
            ParsecService.GetHardwareEventsRequest inValue = new ParsecService.GetHardwareEventsRequest();
            inValue.Body = new ParsecService.GetHardwareEventsRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.fromIndex = fromIndex;
            ParsecService.GetHardwareEventsResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetHardwareEvents(inValue);
            return retVal.Body.GetHardwareEventsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetHardwareEventsResponse> ParsecService.IntegrationServiceSoap.GetHardwareEventsAsync(ParsecService.GetHardwareEventsRequest request) {
            return base.Channel.GetHardwareEventsAsync(request);
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetHardwareEventsResponse> GetHardwareEventsAsync(System.Guid sessionID, int fromIndex) {
            ParsecService.GetHardwareEventsRequest inValue = new ParsecService.GetHardwareEventsRequest();
            inValue.Body = new ParsecService.GetHardwareEventsRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.fromIndex = fromIndex;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetHardwareEventsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ParsecService.GetHardwareEventsResolvedResponse ParsecService.IntegrationServiceSoap.GetHardwareEventsResolved(ParsecService.GetHardwareEventsResolvedRequest request) {
            return base.Channel.GetHardwareEventsResolved(request);
        }
        
        public ParsecService.ArrayOfString GetHardwareEventsResolved(System.Guid sessionID, int fromIndex) {
            ParsecService.GetHardwareEventsResolvedRequest inValue = new ParsecService.GetHardwareEventsResolvedRequest();
            inValue.Body = new ParsecService.GetHardwareEventsResolvedRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.fromIndex = fromIndex;
            ParsecService.GetHardwareEventsResolvedResponse retVal = ((ParsecService.IntegrationServiceSoap)(this)).GetHardwareEventsResolved(inValue);
            return retVal.Body.GetHardwareEventsResolvedResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ParsecService.GetHardwareEventsResolvedResponse> ParsecService.IntegrationServiceSoap.GetHardwareEventsResolvedAsync(ParsecService.GetHardwareEventsResolvedRequest request) {
            return System.Threading.Tasks.Task.Run(() => base.Channel.GetHardwareEventsResolved(request)); // as OpenSessionAsync
        }
        
        public System.Threading.Tasks.Task<ParsecService.GetHardwareEventsResolvedResponse> GetHardwareEventsResolvedAsync(System.Guid sessionID, int fromIndex) {
            ParsecService.GetHardwareEventsResolvedRequest inValue = new ParsecService.GetHardwareEventsResolvedRequest();
            inValue.Body = new ParsecService.GetHardwareEventsResolvedRequestBody();
            inValue.Body.sessionID = sessionID;
            inValue.Body.fromIndex = fromIndex;
            return ((ParsecService.IntegrationServiceSoap)(this)).GetHardwareEventsResolvedAsync(inValue);
        }
    }
}
#pragma warning restore 1591
