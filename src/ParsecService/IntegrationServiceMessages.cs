#pragma warning disable 1591
// The message contracts of IntegrationServiceSoapClient's operations (as the client calls them: each
// operation's request body holds its arguments, its response body its result and out values).
namespace ParsecService {
    using System.ServiceModel;
    using System.Runtime.Serialization;

    [MessageContract(IsWrapped=false)]
    public class GetVersionRequest {
        [MessageBodyMember(Name="GetVersion", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetVersionRequestBody Body;
        public GetVersionRequest() { }
        public GetVersionRequest(ParsecService.GetVersionRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetVersionRequestBody {
    }

    [MessageContract(IsWrapped=false)]
    public class GetVersionResponse {
        [MessageBodyMember(Name="GetVersionResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetVersionResponseBody Body;
        public GetVersionResponse() { }
        public GetVersionResponse(ParsecService.GetVersionResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetVersionResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string GetVersionResult;
    }

    [MessageContract(IsWrapped=false)]
    public class OpenSessionRequest {
        [MessageBodyMember(Name="OpenSession", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.OpenSessionRequestBody Body;
        public OpenSessionRequest() { }
        public OpenSessionRequest(ParsecService.OpenSessionRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class OpenSessionRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string domain;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public string userName;
        [DataMember(EmitDefaultValue=false, Order=2)]
        public string password;
    }

    [MessageContract(IsWrapped=false)]
    public class OpenSessionResponse {
        [MessageBodyMember(Name="OpenSessionResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.OpenSessionResponseBody Body;
        public OpenSessionResponse() { }
        public OpenSessionResponse(ParsecService.OpenSessionResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class OpenSessionResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.SessionResult OpenSessionResult;
    }

    [MessageContract(IsWrapped=false)]
    public class OpenSessionWithInLocaleRequest {
        [MessageBodyMember(Name="OpenSessionWithInLocale", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.OpenSessionWithInLocaleRequestBody Body;
        public OpenSessionWithInLocaleRequest() { }
        public OpenSessionWithInLocaleRequest(ParsecService.OpenSessionWithInLocaleRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class OpenSessionWithInLocaleRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public string domain;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public string userName;
        [DataMember(EmitDefaultValue=false, Order=2)]
        public string password;
        [DataMember(EmitDefaultValue=false, Order=3)]
        public string locale;
    }

    [MessageContract(IsWrapped=false)]
    public class OpenSessionWithInLocaleResponse {
        [MessageBodyMember(Name="OpenSessionWithInLocaleResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.OpenSessionWithInLocaleResponseBody Body;
        public OpenSessionWithInLocaleResponse() { }
        public OpenSessionWithInLocaleResponse(ParsecService.OpenSessionWithInLocaleResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class OpenSessionWithInLocaleResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.SessionResult OpenSessionWithInLocaleResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetOrgUnitRequest {
        [MessageBodyMember(Name="GetOrgUnit", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetOrgUnitRequestBody Body;
        public GetOrgUnitRequest() { }
        public GetOrgUnitRequest(ParsecService.GetOrgUnitRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetOrgUnitRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid orgUnitID;
    }

    [MessageContract(IsWrapped=false)]
    public class GetOrgUnitResponse {
        [MessageBodyMember(Name="GetOrgUnitResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetOrgUnitResponseBody Body;
        public GetOrgUnitResponse() { }
        public GetOrgUnitResponse(ParsecService.GetOrgUnitResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetOrgUnitResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.OrgUnit GetOrgUnitResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetOrgUnitSubItemsRequest {
        [MessageBodyMember(Name="GetOrgUnitSubItems", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetOrgUnitSubItemsRequestBody Body;
        public GetOrgUnitSubItemsRequest() { }
        public GetOrgUnitSubItemsRequest(ParsecService.GetOrgUnitSubItemsRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetOrgUnitSubItemsRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid orgUnitID;
    }

    [MessageContract(IsWrapped=false)]
    public class GetOrgUnitSubItemsResponse {
        [MessageBodyMember(Name="GetOrgUnitSubItemsResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetOrgUnitSubItemsResponseBody Body;
        public GetOrgUnitSubItemsResponse() { }
        public GetOrgUnitSubItemsResponse(ParsecService.GetOrgUnitSubItemsResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetOrgUnitSubItemsResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseObject[] GetOrgUnitSubItemsResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetOrgUnitsHierarhyRequest {
        [MessageBodyMember(Name="GetOrgUnitsHierarhy", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetOrgUnitsHierarhyRequestBody Body;
        public GetOrgUnitsHierarhyRequest() { }
        public GetOrgUnitsHierarhyRequest(ParsecService.GetOrgUnitsHierarhyRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetOrgUnitsHierarhyRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
    }

    [MessageContract(IsWrapped=false)]
    public class GetOrgUnitsHierarhyResponse {
        [MessageBodyMember(Name="GetOrgUnitsHierarhyResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetOrgUnitsHierarhyResponseBody Body;
        public GetOrgUnitsHierarhyResponse() { }
        public GetOrgUnitsHierarhyResponse(ParsecService.GetOrgUnitsHierarhyResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetOrgUnitsHierarhyResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.OrgUnit[] GetOrgUnitsHierarhyResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetOrgUnitsHierarhyWithPersonsRequest {
        [MessageBodyMember(Name="GetOrgUnitsHierarhyWithPersons", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetOrgUnitsHierarhyWithPersonsRequestBody Body;
        public GetOrgUnitsHierarhyWithPersonsRequest() { }
        public GetOrgUnitsHierarhyWithPersonsRequest(ParsecService.GetOrgUnitsHierarhyWithPersonsRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetOrgUnitsHierarhyWithPersonsRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
    }

    [MessageContract(IsWrapped=false)]
    public class GetOrgUnitsHierarhyWithPersonsResponse {
        [MessageBodyMember(Name="GetOrgUnitsHierarhyWithPersonsResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetOrgUnitsHierarhyWithPersonsResponseBody Body;
        public GetOrgUnitsHierarhyWithPersonsResponse() { }
        public GetOrgUnitsHierarhyWithPersonsResponse(ParsecService.GetOrgUnitsHierarhyWithPersonsResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetOrgUnitsHierarhyWithPersonsResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseObject[] GetOrgUnitsHierarhyWithPersonsResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetOrgUnitsHierarhyWithVisitorsRequest {
        [MessageBodyMember(Name="GetOrgUnitsHierarhyWithVisitors", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetOrgUnitsHierarhyWithVisitorsRequestBody Body;
        public GetOrgUnitsHierarhyWithVisitorsRequest() { }
        public GetOrgUnitsHierarhyWithVisitorsRequest(ParsecService.GetOrgUnitsHierarhyWithVisitorsRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetOrgUnitsHierarhyWithVisitorsRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
    }

    [MessageContract(IsWrapped=false)]
    public class GetOrgUnitsHierarhyWithVisitorsResponse {
        [MessageBodyMember(Name="GetOrgUnitsHierarhyWithVisitorsResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetOrgUnitsHierarhyWithVisitorsResponseBody Body;
        public GetOrgUnitsHierarhyWithVisitorsResponse() { }
        public GetOrgUnitsHierarhyWithVisitorsResponse(ParsecService.GetOrgUnitsHierarhyWithVisitorsResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetOrgUnitsHierarhyWithVisitorsResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseObject[] GetOrgUnitsHierarhyWithVisitorsResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetOrgUnitsHierarhyWithVehicleRequest {
        [MessageBodyMember(Name="GetOrgUnitsHierarhyWithVehicle", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetOrgUnitsHierarhyWithVehicleRequestBody Body;
        public GetOrgUnitsHierarhyWithVehicleRequest() { }
        public GetOrgUnitsHierarhyWithVehicleRequest(ParsecService.GetOrgUnitsHierarhyWithVehicleRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetOrgUnitsHierarhyWithVehicleRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
    }

    [MessageContract(IsWrapped=false)]
    public class GetOrgUnitsHierarhyWithVehicleResponse {
        [MessageBodyMember(Name="GetOrgUnitsHierarhyWithVehicleResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetOrgUnitsHierarhyWithVehicleResponseBody Body;
        public GetOrgUnitsHierarhyWithVehicleResponse() { }
        public GetOrgUnitsHierarhyWithVehicleResponse(ParsecService.GetOrgUnitsHierarhyWithVehicleResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetOrgUnitsHierarhyWithVehicleResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseObject[] GetOrgUnitsHierarhyWithVehicleResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetOrgUnitSubItemsHierarhyWithPersonsRequest {
        [MessageBodyMember(Name="GetOrgUnitSubItemsHierarhyWithPersons", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetOrgUnitSubItemsHierarhyWithPersonsRequestBody Body;
        public GetOrgUnitSubItemsHierarhyWithPersonsRequest() { }
        public GetOrgUnitSubItemsHierarhyWithPersonsRequest(ParsecService.GetOrgUnitSubItemsHierarhyWithPersonsRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetOrgUnitSubItemsHierarhyWithPersonsRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid orgUnitID;
    }

    [MessageContract(IsWrapped=false)]
    public class GetOrgUnitSubItemsHierarhyWithPersonsResponse {
        [MessageBodyMember(Name="GetOrgUnitSubItemsHierarhyWithPersonsResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetOrgUnitSubItemsHierarhyWithPersonsResponseBody Body;
        public GetOrgUnitSubItemsHierarhyWithPersonsResponse() { }
        public GetOrgUnitSubItemsHierarhyWithPersonsResponse(ParsecService.GetOrgUnitSubItemsHierarhyWithPersonsResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetOrgUnitSubItemsHierarhyWithPersonsResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseObject[] GetOrgUnitSubItemsHierarhyWithPersonsResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetOrgUnitSubItemsHierarhyWithVisitorsRequest {
        [MessageBodyMember(Name="GetOrgUnitSubItemsHierarhyWithVisitors", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetOrgUnitSubItemsHierarhyWithVisitorsRequestBody Body;
        public GetOrgUnitSubItemsHierarhyWithVisitorsRequest() { }
        public GetOrgUnitSubItemsHierarhyWithVisitorsRequest(ParsecService.GetOrgUnitSubItemsHierarhyWithVisitorsRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetOrgUnitSubItemsHierarhyWithVisitorsRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid orgUnitID;
    }

    [MessageContract(IsWrapped=false)]
    public class GetOrgUnitSubItemsHierarhyWithVisitorsResponse {
        [MessageBodyMember(Name="GetOrgUnitSubItemsHierarhyWithVisitorsResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetOrgUnitSubItemsHierarhyWithVisitorsResponseBody Body;
        public GetOrgUnitSubItemsHierarhyWithVisitorsResponse() { }
        public GetOrgUnitSubItemsHierarhyWithVisitorsResponse(ParsecService.GetOrgUnitSubItemsHierarhyWithVisitorsResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetOrgUnitSubItemsHierarhyWithVisitorsResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseObject[] GetOrgUnitSubItemsHierarhyWithVisitorsResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetOrgUnitSubItemsHierarhyWithVehicleRequest {
        [MessageBodyMember(Name="GetOrgUnitSubItemsHierarhyWithVehicle", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetOrgUnitSubItemsHierarhyWithVehicleRequestBody Body;
        public GetOrgUnitSubItemsHierarhyWithVehicleRequest() { }
        public GetOrgUnitSubItemsHierarhyWithVehicleRequest(ParsecService.GetOrgUnitSubItemsHierarhyWithVehicleRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetOrgUnitSubItemsHierarhyWithVehicleRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid orgUnitID;
    }

    [MessageContract(IsWrapped=false)]
    public class GetOrgUnitSubItemsHierarhyWithVehicleResponse {
        [MessageBodyMember(Name="GetOrgUnitSubItemsHierarhyWithVehicleResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetOrgUnitSubItemsHierarhyWithVehicleResponseBody Body;
        public GetOrgUnitSubItemsHierarhyWithVehicleResponse() { }
        public GetOrgUnitSubItemsHierarhyWithVehicleResponse(ParsecService.GetOrgUnitSubItemsHierarhyWithVehicleResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetOrgUnitSubItemsHierarhyWithVehicleResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseObject[] GetOrgUnitSubItemsHierarhyWithVehicleResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetPersonRequest {
        [MessageBodyMember(Name="GetPerson", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetPersonRequestBody Body;
        public GetPersonRequest() { }
        public GetPersonRequest(ParsecService.GetPersonRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetPersonRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid personID;
    }

    [MessageContract(IsWrapped=false)]
    public class GetPersonResponse {
        [MessageBodyMember(Name="GetPersonResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetPersonResponseBody Body;
        public GetPersonResponse() { }
        public GetPersonResponse(ParsecService.GetPersonResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetPersonResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.PersonWithPhoto GetPersonResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetPersonIdentifiersRequest {
        [MessageBodyMember(Name="GetPersonIdentifiers", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetPersonIdentifiersRequestBody Body;
        public GetPersonIdentifiersRequest() { }
        public GetPersonIdentifiersRequest(ParsecService.GetPersonIdentifiersRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetPersonIdentifiersRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid personID;
    }

    [MessageContract(IsWrapped=false)]
    public class GetPersonIdentifiersResponse {
        [MessageBodyMember(Name="GetPersonIdentifiersResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetPersonIdentifiersResponseBody Body;
        public GetPersonIdentifiersResponse() { }
        public GetPersonIdentifiersResponse(ParsecService.GetPersonIdentifiersResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetPersonIdentifiersResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.Identifier[] GetPersonIdentifiersResult;
    }

    [MessageContract(IsWrapped=false)]
    public class CreatePersonRequest {
        [MessageBodyMember(Name="CreatePerson", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.CreatePersonRequestBody Body;
        public CreatePersonRequest() { }
        public CreatePersonRequest(ParsecService.CreatePersonRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class CreatePersonRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public ParsecService.Person person;
    }

    [MessageContract(IsWrapped=false)]
    public class CreatePersonResponse {
        [MessageBodyMember(Name="CreatePersonResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.CreatePersonResponseBody Body;
        public CreatePersonResponse() { }
        public CreatePersonResponse(ParsecService.CreatePersonResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class CreatePersonResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.GuidResult CreatePersonResult;
    }

    [MessageContract(IsWrapped=false)]
    public class CreateVisitorRequest {
        [MessageBodyMember(Name="CreateVisitor", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.CreateVisitorRequestBody Body;
        public CreateVisitorRequest() { }
        public CreateVisitorRequest(ParsecService.CreateVisitorRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class CreateVisitorRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public ParsecService.Person person;
    }

    [MessageContract(IsWrapped=false)]
    public class CreateVisitorResponse {
        [MessageBodyMember(Name="CreateVisitorResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.CreateVisitorResponseBody Body;
        public CreateVisitorResponse() { }
        public CreateVisitorResponse(ParsecService.CreateVisitorResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class CreateVisitorResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.GuidResult CreateVisitorResult;
    }

    [MessageContract(IsWrapped=false)]
    public class CreateVehicleRequest {
        [MessageBodyMember(Name="CreateVehicle", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.CreateVehicleRequestBody Body;
        public CreateVehicleRequest() { }
        public CreateVehicleRequest(ParsecService.CreateVehicleRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class CreateVehicleRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public ParsecService.Person person;
    }

    [MessageContract(IsWrapped=false)]
    public class CreateVehicleResponse {
        [MessageBodyMember(Name="CreateVehicleResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.CreateVehicleResponseBody Body;
        public CreateVehicleResponse() { }
        public CreateVehicleResponse(ParsecService.CreateVehicleResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class CreateVehicleResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.GuidResult CreateVehicleResult;
    }

    [MessageContract(IsWrapped=false)]
    public class OpenPersonEditingSessionRequest {
        [MessageBodyMember(Name="OpenPersonEditingSession", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.OpenPersonEditingSessionRequestBody Body;
        public OpenPersonEditingSessionRequest() { }
        public OpenPersonEditingSessionRequest(ParsecService.OpenPersonEditingSessionRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class OpenPersonEditingSessionRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid personID;
    }

    [MessageContract(IsWrapped=false)]
    public class OpenPersonEditingSessionResponse {
        [MessageBodyMember(Name="OpenPersonEditingSessionResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.OpenPersonEditingSessionResponseBody Body;
        public OpenPersonEditingSessionResponse() { }
        public OpenPersonEditingSessionResponse(ParsecService.OpenPersonEditingSessionResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class OpenPersonEditingSessionResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.GuidResult OpenPersonEditingSessionResult;
    }

    [MessageContract(IsWrapped=false)]
    public class SavePersonRequest {
        [MessageBodyMember(Name="SavePerson", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.SavePersonRequestBody Body;
        public SavePersonRequest() { }
        public SavePersonRequest(ParsecService.SavePersonRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class SavePersonRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid personEditSessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public ParsecService.BasePerson person;
    }

    [MessageContract(IsWrapped=false)]
    public class SavePersonResponse {
        [MessageBodyMember(Name="SavePersonResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.SavePersonResponseBody Body;
        public SavePersonResponse() { }
        public SavePersonResponse(ParsecService.SavePersonResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class SavePersonResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseResult SavePersonResult;
    }

    [MessageContract(IsWrapped=false)]
    public class SetPersonPhotoRequest {
        [MessageBodyMember(Name="SetPersonPhoto", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.SetPersonPhotoRequestBody Body;
        public SetPersonPhotoRequest() { }
        public SetPersonPhotoRequest(ParsecService.SetPersonPhotoRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class SetPersonPhotoRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid personEditSessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public byte[] photoByteArray;
    }

    [MessageContract(IsWrapped=false)]
    public class SetPersonPhotoResponse {
        [MessageBodyMember(Name="SetPersonPhotoResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.SetPersonPhotoResponseBody Body;
        public SetPersonPhotoResponse() { }
        public SetPersonPhotoResponse(ParsecService.SetPersonPhotoResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class SetPersonPhotoResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseResult SetPersonPhotoResult;
    }

    [MessageContract(IsWrapped=false)]
    public class SetPersonOrgUnitRequest {
        [MessageBodyMember(Name="SetPersonOrgUnit", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.SetPersonOrgUnitRequestBody Body;
        public SetPersonOrgUnitRequest() { }
        public SetPersonOrgUnitRequest(ParsecService.SetPersonOrgUnitRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class SetPersonOrgUnitRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid personEditSessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid orgUnitID;
    }

    [MessageContract(IsWrapped=false)]
    public class SetPersonOrgUnitResponse {
        [MessageBodyMember(Name="SetPersonOrgUnitResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.SetPersonOrgUnitResponseBody Body;
        public SetPersonOrgUnitResponse() { }
        public SetPersonOrgUnitResponse(ParsecService.SetPersonOrgUnitResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class SetPersonOrgUnitResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseResult SetPersonOrgUnitResult;
    }

    [MessageContract(IsWrapped=false)]
    public class DeletePersonRequest {
        [MessageBodyMember(Name="DeletePerson", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.DeletePersonRequestBody Body;
        public DeletePersonRequest() { }
        public DeletePersonRequest(ParsecService.DeletePersonRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class DeletePersonRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid personID;
    }

    [MessageContract(IsWrapped=false)]
    public class DeletePersonResponse {
        [MessageBodyMember(Name="DeletePersonResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.DeletePersonResponseBody Body;
        public DeletePersonResponse() { }
        public DeletePersonResponse(ParsecService.DeletePersonResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class DeletePersonResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseResult DeletePersonResult;
    }

    [MessageContract(IsWrapped=false)]
    public class CreateOrgUnitRequest {
        [MessageBodyMember(Name="CreateOrgUnit", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.CreateOrgUnitRequestBody Body;
        public CreateOrgUnitRequest() { }
        public CreateOrgUnitRequest(ParsecService.CreateOrgUnitRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class CreateOrgUnitRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public ParsecService.OrgUnit orgUnit;
    }

    [MessageContract(IsWrapped=false)]
    public class CreateOrgUnitResponse {
        [MessageBodyMember(Name="CreateOrgUnitResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.CreateOrgUnitResponseBody Body;
        public CreateOrgUnitResponse() { }
        public CreateOrgUnitResponse(ParsecService.CreateOrgUnitResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class CreateOrgUnitResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.GuidResult CreateOrgUnitResult;
    }

    [MessageContract(IsWrapped=false)]
    public class OpenOrgUnitEditingSessionRequest {
        [MessageBodyMember(Name="OpenOrgUnitEditingSession", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.OpenOrgUnitEditingSessionRequestBody Body;
        public OpenOrgUnitEditingSessionRequest() { }
        public OpenOrgUnitEditingSessionRequest(ParsecService.OpenOrgUnitEditingSessionRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class OpenOrgUnitEditingSessionRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid orgUnitID;
    }

    [MessageContract(IsWrapped=false)]
    public class OpenOrgUnitEditingSessionResponse {
        [MessageBodyMember(Name="OpenOrgUnitEditingSessionResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.OpenOrgUnitEditingSessionResponseBody Body;
        public OpenOrgUnitEditingSessionResponse() { }
        public OpenOrgUnitEditingSessionResponse(ParsecService.OpenOrgUnitEditingSessionResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class OpenOrgUnitEditingSessionResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.GuidResult OpenOrgUnitEditingSessionResult;
    }

    [MessageContract(IsWrapped=false)]
    public class SaveOrgUnitRequest {
        [MessageBodyMember(Name="SaveOrgUnit", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.SaveOrgUnitRequestBody Body;
        public SaveOrgUnitRequest() { }
        public SaveOrgUnitRequest(ParsecService.SaveOrgUnitRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class SaveOrgUnitRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid orgUnitEditSessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public ParsecService.BaseOrgUnit orgUnit;
    }

    [MessageContract(IsWrapped=false)]
    public class SaveOrgUnitResponse {
        [MessageBodyMember(Name="SaveOrgUnitResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.SaveOrgUnitResponseBody Body;
        public SaveOrgUnitResponse() { }
        public SaveOrgUnitResponse(ParsecService.SaveOrgUnitResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class SaveOrgUnitResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseResult SaveOrgUnitResult;
    }

    [MessageContract(IsWrapped=false)]
    public class DeleteOrgUnitRequest {
        [MessageBodyMember(Name="DeleteOrgUnit", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.DeleteOrgUnitRequestBody Body;
        public DeleteOrgUnitRequest() { }
        public DeleteOrgUnitRequest(ParsecService.DeleteOrgUnitRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class DeleteOrgUnitRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid orgUnitID;
    }

    [MessageContract(IsWrapped=false)]
    public class DeleteOrgUnitResponse {
        [MessageBodyMember(Name="DeleteOrgUnitResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.DeleteOrgUnitResponseBody Body;
        public DeleteOrgUnitResponse() { }
        public DeleteOrgUnitResponse(ParsecService.DeleteOrgUnitResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class DeleteOrgUnitResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseResult DeleteOrgUnitResult;
    }

    [MessageContract(IsWrapped=false)]
    public class DeleteIdentifierRequest {
        [MessageBodyMember(Name="DeleteIdentifier", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.DeleteIdentifierRequestBody Body;
        public DeleteIdentifierRequest() { }
        public DeleteIdentifierRequest(ParsecService.DeleteIdentifierRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class DeleteIdentifierRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public string Code;
    }

    [MessageContract(IsWrapped=false)]
    public class DeleteIdentifierResponse {
        [MessageBodyMember(Name="DeleteIdentifierResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.DeleteIdentifierResponseBody Body;
        public DeleteIdentifierResponse() { }
        public DeleteIdentifierResponse(ParsecService.DeleteIdentifierResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class DeleteIdentifierResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseResult DeleteIdentifierResult;
    }

    [MessageContract(IsWrapped=false)]
    public class SetIdentifierPrivilegesRequest {
        [MessageBodyMember(Name="SetIdentifierPrivileges", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.SetIdentifierPrivilegesRequestBody Body;
        public SetIdentifierPrivilegesRequest() { }
        public SetIdentifierPrivilegesRequest(ParsecService.SetIdentifierPrivilegesRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class SetIdentifierPrivilegesRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public string cardCode;
        [DataMember(EmitDefaultValue=false, Order=2)]
        public long privilegesMask;
    }

    [MessageContract(IsWrapped=false)]
    public class SetIdentifierPrivilegesResponse {
        [MessageBodyMember(Name="SetIdentifierPrivilegesResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.SetIdentifierPrivilegesResponseBody Body;
        public SetIdentifierPrivilegesResponse() { }
        public SetIdentifierPrivilegesResponse(ParsecService.SetIdentifierPrivilegesResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class SetIdentifierPrivilegesResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseResult SetIdentifierPrivilegesResult;
    }

    [MessageContract(IsWrapped=false)]
    public class AddPersonIdentifierRequest {
        [MessageBodyMember(Name="AddPersonIdentifier", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.AddPersonIdentifierRequestBody Body;
        public AddPersonIdentifierRequest() { }
        public AddPersonIdentifierRequest(ParsecService.AddPersonIdentifierRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class AddPersonIdentifierRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid personEditSessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public ParsecService.BaseIdentifier identifier;
    }

    [MessageContract(IsWrapped=false)]
    public class AddPersonIdentifierResponse {
        [MessageBodyMember(Name="AddPersonIdentifierResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.AddPersonIdentifierResponseBody Body;
        public AddPersonIdentifierResponse() { }
        public AddPersonIdentifierResponse(ParsecService.AddPersonIdentifierResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class AddPersonIdentifierResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseResult AddPersonIdentifierResult;
    }

    [MessageContract(IsWrapped=false)]
    public class ChangePersonIdentifierRequest {
        [MessageBodyMember(Name="ChangePersonIdentifier", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.ChangePersonIdentifierRequestBody Body;
        public ChangePersonIdentifierRequest() { }
        public ChangePersonIdentifierRequest(ParsecService.ChangePersonIdentifierRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class ChangePersonIdentifierRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid personEditSessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public ParsecService.BaseIdentifier identifier;
    }

    [MessageContract(IsWrapped=false)]
    public class ChangePersonIdentifierResponse {
        [MessageBodyMember(Name="ChangePersonIdentifierResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.ChangePersonIdentifierResponseBody Body;
        public ChangePersonIdentifierResponse() { }
        public ChangePersonIdentifierResponse(ParsecService.ChangePersonIdentifierResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class ChangePersonIdentifierResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseResult ChangePersonIdentifierResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetTerritoriesHierarhyRequest {
        [MessageBodyMember(Name="GetTerritoriesHierarhy", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetTerritoriesHierarhyRequestBody Body;
        public GetTerritoriesHierarhyRequest() { }
        public GetTerritoriesHierarhyRequest(ParsecService.GetTerritoriesHierarhyRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetTerritoriesHierarhyRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
    }

    [MessageContract(IsWrapped=false)]
    public class GetTerritoriesHierarhyResponse {
        [MessageBodyMember(Name="GetTerritoriesHierarhyResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetTerritoriesHierarhyResponseBody Body;
        public GetTerritoriesHierarhyResponse() { }
        public GetTerritoriesHierarhyResponse(ParsecService.GetTerritoriesHierarhyResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetTerritoriesHierarhyResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.Territory[] GetTerritoriesHierarhyResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetTerritorySubItemsRequest {
        [MessageBodyMember(Name="GetTerritorySubItems", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetTerritorySubItemsRequestBody Body;
        public GetTerritorySubItemsRequest() { }
        public GetTerritorySubItemsRequest(ParsecService.GetTerritorySubItemsRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetTerritorySubItemsRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid TerraID;
    }

    [MessageContract(IsWrapped=false)]
    public class GetTerritorySubItemsResponse {
        [MessageBodyMember(Name="GetTerritorySubItemsResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetTerritorySubItemsResponseBody Body;
        public GetTerritorySubItemsResponse() { }
        public GetTerritorySubItemsResponse(ParsecService.GetTerritorySubItemsResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetTerritorySubItemsResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseTerritory[] GetTerritorySubItemsResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetEventsRequest {
        [MessageBodyMember(Name="GetEvents", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetEventsRequestBody Body;
        public GetEventsRequest() { }
        public GetEventsRequest(ParsecService.GetEventsRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetEventsRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid TerritoryID;
        [DataMember(EmitDefaultValue=false, Order=2)]
        public System.Guid PersNodeID;
        [DataMember(EmitDefaultValue=false, Order=3)]
        public System.DateTime dtFrom;
        [DataMember(EmitDefaultValue=false, Order=4)]
        public System.DateTime dtTo;
    }

    [MessageContract(IsWrapped=false)]
    public class GetEventsResponse {
        [MessageBodyMember(Name="GetEventsResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetEventsResponseBody Body;
        public GetEventsResponse() { }
        public GetEventsResponse(ParsecService.GetEventsResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetEventsResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.EventsHistoryResult GetEventsResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetPersonExtraFieldTemplatesRequest {
        [MessageBodyMember(Name="GetPersonExtraFieldTemplates", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetPersonExtraFieldTemplatesRequestBody Body;
        public GetPersonExtraFieldTemplatesRequest() { }
        public GetPersonExtraFieldTemplatesRequest(ParsecService.GetPersonExtraFieldTemplatesRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetPersonExtraFieldTemplatesRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
    }

    [MessageContract(IsWrapped=false)]
    public class GetPersonExtraFieldTemplatesResponse {
        [MessageBodyMember(Name="GetPersonExtraFieldTemplatesResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetPersonExtraFieldTemplatesResponseBody Body;
        public GetPersonExtraFieldTemplatesResponse() { }
        public GetPersonExtraFieldTemplatesResponse(ParsecService.GetPersonExtraFieldTemplatesResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetPersonExtraFieldTemplatesResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.PersonExtraFieldTemplate[] GetPersonExtraFieldTemplatesResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetVisitorExtraFieldTemplatesRequest {
        [MessageBodyMember(Name="GetVisitorExtraFieldTemplates", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetVisitorExtraFieldTemplatesRequestBody Body;
        public GetVisitorExtraFieldTemplatesRequest() { }
        public GetVisitorExtraFieldTemplatesRequest(ParsecService.GetVisitorExtraFieldTemplatesRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetVisitorExtraFieldTemplatesRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
    }

    [MessageContract(IsWrapped=false)]
    public class GetVisitorExtraFieldTemplatesResponse {
        [MessageBodyMember(Name="GetVisitorExtraFieldTemplatesResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetVisitorExtraFieldTemplatesResponseBody Body;
        public GetVisitorExtraFieldTemplatesResponse() { }
        public GetVisitorExtraFieldTemplatesResponse(ParsecService.GetVisitorExtraFieldTemplatesResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetVisitorExtraFieldTemplatesResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.PersonExtraFieldTemplate[] GetVisitorExtraFieldTemplatesResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetVehicleExtraFieldTemplatesRequest {
        [MessageBodyMember(Name="GetVehicleExtraFieldTemplates", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetVehicleExtraFieldTemplatesRequestBody Body;
        public GetVehicleExtraFieldTemplatesRequest() { }
        public GetVehicleExtraFieldTemplatesRequest(ParsecService.GetVehicleExtraFieldTemplatesRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetVehicleExtraFieldTemplatesRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
    }

    [MessageContract(IsWrapped=false)]
    public class GetVehicleExtraFieldTemplatesResponse {
        [MessageBodyMember(Name="GetVehicleExtraFieldTemplatesResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetVehicleExtraFieldTemplatesResponseBody Body;
        public GetVehicleExtraFieldTemplatesResponse() { }
        public GetVehicleExtraFieldTemplatesResponse(ParsecService.GetVehicleExtraFieldTemplatesResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetVehicleExtraFieldTemplatesResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.PersonExtraFieldTemplate[] GetVehicleExtraFieldTemplatesResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetPersonExtraFieldValueRequest {
        [MessageBodyMember(Name="GetPersonExtraFieldValue", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetPersonExtraFieldValueRequestBody Body;
        public GetPersonExtraFieldValueRequest() { }
        public GetPersonExtraFieldValueRequest(ParsecService.GetPersonExtraFieldValueRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetPersonExtraFieldValueRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid personID;
        [DataMember(EmitDefaultValue=false, Order=2)]
        public System.Guid templateID;
    }

    [MessageContract(IsWrapped=false)]
    public class GetPersonExtraFieldValueResponse {
        [MessageBodyMember(Name="GetPersonExtraFieldValueResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetPersonExtraFieldValueResponseBody Body;
        public GetPersonExtraFieldValueResponse() { }
        public GetPersonExtraFieldValueResponse(ParsecService.GetPersonExtraFieldValueResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetPersonExtraFieldValueResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.ObjectResult GetPersonExtraFieldValueResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetPersonExtraFieldValueStringRequest {
        [MessageBodyMember(Name="GetPersonExtraFieldValueString", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetPersonExtraFieldValueStringRequestBody Body;
        public GetPersonExtraFieldValueStringRequest() { }
        public GetPersonExtraFieldValueStringRequest(ParsecService.GetPersonExtraFieldValueStringRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetPersonExtraFieldValueStringRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid personID;
        [DataMember(EmitDefaultValue=false, Order=2)]
        public System.Guid templateID;
    }

    [MessageContract(IsWrapped=false)]
    public class GetPersonExtraFieldValueStringResponse {
        [MessageBodyMember(Name="GetPersonExtraFieldValueStringResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetPersonExtraFieldValueStringResponseBody Body;
        public GetPersonExtraFieldValueStringResponse() { }
        public GetPersonExtraFieldValueStringResponse(ParsecService.GetPersonExtraFieldValueStringResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetPersonExtraFieldValueStringResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.StringResult GetPersonExtraFieldValueStringResult;
    }

    [MessageContract(IsWrapped=false)]
    public class SetPersonExtraFieldValueRequest {
        [MessageBodyMember(Name="SetPersonExtraFieldValue", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.SetPersonExtraFieldValueRequestBody Body;
        public SetPersonExtraFieldValueRequest() { }
        public SetPersonExtraFieldValueRequest(ParsecService.SetPersonExtraFieldValueRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class SetPersonExtraFieldValueRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid personEditSessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid templateID;
        [DataMember(EmitDefaultValue=false, Order=2)]
        public object value;
    }

    [MessageContract(IsWrapped=false)]
    public class SetPersonExtraFieldValueResponse {
        [MessageBodyMember(Name="SetPersonExtraFieldValueResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.SetPersonExtraFieldValueResponseBody Body;
        public SetPersonExtraFieldValueResponse() { }
        public SetPersonExtraFieldValueResponse(ParsecService.SetPersonExtraFieldValueResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class SetPersonExtraFieldValueResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseResult SetPersonExtraFieldValueResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetPersonExtraFieldValuesRequest {
        [MessageBodyMember(Name="GetPersonExtraFieldValues", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetPersonExtraFieldValuesRequestBody Body;
        public GetPersonExtraFieldValuesRequest() { }
        public GetPersonExtraFieldValuesRequest(ParsecService.GetPersonExtraFieldValuesRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetPersonExtraFieldValuesRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid personID;
    }

    [MessageContract(IsWrapped=false)]
    public class GetPersonExtraFieldValuesResponse {
        [MessageBodyMember(Name="GetPersonExtraFieldValuesResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetPersonExtraFieldValuesResponseBody Body;
        public GetPersonExtraFieldValuesResponse() { }
        public GetPersonExtraFieldValuesResponse(ParsecService.GetPersonExtraFieldValuesResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetPersonExtraFieldValuesResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.ExtraFieldValue[] GetPersonExtraFieldValuesResult;
    }

    [MessageContract(IsWrapped=false)]
    public class SetPersonExtraFieldValuesRequest {
        [MessageBodyMember(Name="SetPersonExtraFieldValues", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.SetPersonExtraFieldValuesRequestBody Body;
        public SetPersonExtraFieldValuesRequest() { }
        public SetPersonExtraFieldValuesRequest(ParsecService.SetPersonExtraFieldValuesRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class SetPersonExtraFieldValuesRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid personEditSessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public ParsecService.ExtraFieldValue[] values;
    }

    [MessageContract(IsWrapped=false)]
    public class SetPersonExtraFieldValuesResponse {
        [MessageBodyMember(Name="SetPersonExtraFieldValuesResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.SetPersonExtraFieldValuesResponseBody Body;
        public SetPersonExtraFieldValuesResponse() { }
        public SetPersonExtraFieldValuesResponse(ParsecService.SetPersonExtraFieldValuesResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class SetPersonExtraFieldValuesResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseResult SetPersonExtraFieldValuesResult;
    }

    [MessageContract(IsWrapped=false)]
    public class ValidateExtraFieldValueRequest {
        [MessageBodyMember(Name="ValidateExtraFieldValue", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.ValidateExtraFieldValueRequestBody Body;
        public ValidateExtraFieldValueRequest() { }
        public ValidateExtraFieldValueRequest(ParsecService.ValidateExtraFieldValueRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class ValidateExtraFieldValueRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public ParsecService.ExtraFieldValue value;
    }

    [MessageContract(IsWrapped=false)]
    public class ValidateExtraFieldValueResponse {
        [MessageBodyMember(Name="ValidateExtraFieldValueResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.ValidateExtraFieldValueResponseBody Body;
        public ValidateExtraFieldValueResponse() { }
        public ValidateExtraFieldValueResponse(ParsecService.ValidateExtraFieldValueResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class ValidateExtraFieldValueResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseResult ValidateExtraFieldValueResult;
    }

    [MessageContract(IsWrapped=false)]
    public class FindVisitorRequestRequest {
        [MessageBodyMember(Name="FindVisitorRequest", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.FindVisitorRequestRequestBody Body;
        public FindVisitorRequestRequest() { }
        public FindVisitorRequestRequest(ParsecService.FindVisitorRequestRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class FindVisitorRequestRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public int requestNumber;
    }

    [MessageContract(IsWrapped=false)]
    public class FindVisitorRequestResponse {
        [MessageBodyMember(Name="FindVisitorRequestResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.FindVisitorRequestResponseBody Body;
        public FindVisitorRequestResponse() { }
        public FindVisitorRequestResponse(ParsecService.FindVisitorRequestResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class FindVisitorRequestResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.VisitorRequest FindVisitorRequestResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetAcceptedVisitorRequestsRequest {
        [MessageBodyMember(Name="GetAcceptedVisitorRequests", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetAcceptedVisitorRequestsRequestBody Body;
        public GetAcceptedVisitorRequestsRequest() { }
        public GetAcceptedVisitorRequestsRequest(ParsecService.GetAcceptedVisitorRequestsRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetAcceptedVisitorRequestsRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
    }

    [MessageContract(IsWrapped=false)]
    public class GetAcceptedVisitorRequestsResponse {
        [MessageBodyMember(Name="GetAcceptedVisitorRequestsResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetAcceptedVisitorRequestsResponseBody Body;
        public GetAcceptedVisitorRequestsResponse() { }
        public GetAcceptedVisitorRequestsResponse(ParsecService.GetAcceptedVisitorRequestsResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetAcceptedVisitorRequestsResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.VisitorRequest[] GetAcceptedVisitorRequestsResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetPersonVisitorRequestsRequest {
        [MessageBodyMember(Name="GetPersonVisitorRequests", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetPersonVisitorRequestsRequestBody Body;
        public GetPersonVisitorRequestsRequest() { }
        public GetPersonVisitorRequestsRequest(ParsecService.GetPersonVisitorRequestsRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetPersonVisitorRequestsRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid visitorID;
        [DataMember(EmitDefaultValue=false, Order=2)]
        public bool issued;
        [DataMember(EmitDefaultValue=false, Order=3)]
        public bool accepted;
        [DataMember(EmitDefaultValue=false, Order=4)]
        public bool declined;
        [DataMember(EmitDefaultValue=false, Order=5)]
        public bool active;
        [DataMember(EmitDefaultValue=false, Order=6)]
        public bool completed;
    }

    [MessageContract(IsWrapped=false)]
    public class GetPersonVisitorRequestsResponse {
        [MessageBodyMember(Name="GetPersonVisitorRequestsResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetPersonVisitorRequestsResponseBody Body;
        public GetPersonVisitorRequestsResponse() { }
        public GetPersonVisitorRequestsResponse(ParsecService.GetPersonVisitorRequestsResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetPersonVisitorRequestsResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.VisitorRequest[] GetPersonVisitorRequestsResult;
    }

    [MessageContract(IsWrapped=false)]
    public class ActivateVisitorRequestRequest {
        [MessageBodyMember(Name="ActivateVisitorRequest", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.ActivateVisitorRequestRequestBody Body;
        public ActivateVisitorRequestRequest() { }
        public ActivateVisitorRequestRequest(ParsecService.ActivateVisitorRequestRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class ActivateVisitorRequestRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid requestID;
        [DataMember(EmitDefaultValue=false, Order=2)]
        public string cardCode;
    }

    [MessageContract(IsWrapped=false)]
    public class ActivateVisitorRequestResponse {
        [MessageBodyMember(Name="ActivateVisitorRequestResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.ActivateVisitorRequestResponseBody Body;
        public ActivateVisitorRequestResponse() { }
        public ActivateVisitorRequestResponse(ParsecService.ActivateVisitorRequestResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class ActivateVisitorRequestResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseResult ActivateVisitorRequestResult;
    }

    [MessageContract(IsWrapped=false)]
    public class CloseVisitorRequestRequest {
        [MessageBodyMember(Name="CloseVisitorRequest", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.CloseVisitorRequestRequestBody Body;
        public CloseVisitorRequestRequest() { }
        public CloseVisitorRequestRequest(ParsecService.CloseVisitorRequestRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class CloseVisitorRequestRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid requestID;
    }

    [MessageContract(IsWrapped=false)]
    public class CloseVisitorRequestResponse {
        [MessageBodyMember(Name="CloseVisitorRequestResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.CloseVisitorRequestResponseBody Body;
        public CloseVisitorRequestResponse() { }
        public CloseVisitorRequestResponse(ParsecService.CloseVisitorRequestResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class CloseVisitorRequestResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseResult CloseVisitorRequestResult;
    }

    [MessageContract(IsWrapped=false)]
    public class CloseAllActiveVisitorRequestsRequest {
        [MessageBodyMember(Name="CloseAllActiveVisitorRequests", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.CloseAllActiveVisitorRequestsRequestBody Body;
        public CloseAllActiveVisitorRequestsRequest() { }
        public CloseAllActiveVisitorRequestsRequest(ParsecService.CloseAllActiveVisitorRequestsRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class CloseAllActiveVisitorRequestsRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid visitorID;
    }

    [MessageContract(IsWrapped=false)]
    public class CloseAllActiveVisitorRequestsResponse {
        [MessageBodyMember(Name="CloseAllActiveVisitorRequestsResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.CloseAllActiveVisitorRequestsResponseBody Body;
        public CloseAllActiveVisitorRequestsResponse() { }
        public CloseAllActiveVisitorRequestsResponse(ParsecService.CloseAllActiveVisitorRequestsResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class CloseAllActiveVisitorRequestsResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseResult CloseAllActiveVisitorRequestsResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetPersonsChangedAfterRequest {
        [MessageBodyMember(Name="GetPersonsChangedAfter", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetPersonsChangedAfterRequestBody Body;
        public GetPersonsChangedAfterRequest() { }
        public GetPersonsChangedAfterRequest(ParsecService.GetPersonsChangedAfterRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetPersonsChangedAfterRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid orgID;
        [DataMember(EmitDefaultValue=false, Order=2)]
        public System.DateTime dateFrom;
        [DataMember(EmitDefaultValue=false, Order=3)]
        public bool includeSubOrg;
    }

    [MessageContract(IsWrapped=false)]
    public class GetPersonsChangedAfterResponse {
        [MessageBodyMember(Name="GetPersonsChangedAfterResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetPersonsChangedAfterResponseBody Body;
        public GetPersonsChangedAfterResponse() { }
        public GetPersonsChangedAfterResponse(ParsecService.GetPersonsChangedAfterResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetPersonsChangedAfterResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.Person[] GetPersonsChangedAfterResult;
    }

    [MessageContract(IsWrapped=false)]
    public class FindPeopleRequest {
        [MessageBodyMember(Name="FindPeople", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.FindPeopleRequestBody Body;
        public FindPeopleRequest() { }
        public FindPeopleRequest(ParsecService.FindPeopleRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class FindPeopleRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public string lastname;
        [DataMember(EmitDefaultValue=false, Order=2)]
        public string firstname;
        [DataMember(EmitDefaultValue=false, Order=3)]
        public string middlename;
    }

    [MessageContract(IsWrapped=false)]
    public class FindPeopleResponse {
        [MessageBodyMember(Name="FindPeopleResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.FindPeopleResponseBody Body;
        public FindPeopleResponse() { }
        public FindPeopleResponse(ParsecService.FindPeopleResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class FindPeopleResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.Person[] FindPeopleResult;
    }

    [MessageContract(IsWrapped=false)]
    public class FindVisitorsRequest {
        [MessageBodyMember(Name="FindVisitors", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.FindVisitorsRequestBody Body;
        public FindVisitorsRequest() { }
        public FindVisitorsRequest(ParsecService.FindVisitorsRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class FindVisitorsRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public string lastname;
        [DataMember(EmitDefaultValue=false, Order=2)]
        public string firstname;
        [DataMember(EmitDefaultValue=false, Order=3)]
        public string middlename;
    }

    [MessageContract(IsWrapped=false)]
    public class FindVisitorsResponse {
        [MessageBodyMember(Name="FindVisitorsResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.FindVisitorsResponseBody Body;
        public FindVisitorsResponse() { }
        public FindVisitorsResponse(ParsecService.FindVisitorsResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class FindVisitorsResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.Person[] FindVisitorsResult;
    }

    [MessageContract(IsWrapped=false)]
    public class FindVehicleRequest {
        [MessageBodyMember(Name="FindVehicle", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.FindVehicleRequestBody Body;
        public FindVehicleRequest() { }
        public FindVehicleRequest(ParsecService.FindVehicleRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class FindVehicleRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public string number;
        [DataMember(EmitDefaultValue=false, Order=2)]
        public string model;
        [DataMember(EmitDefaultValue=false, Order=3)]
        public string color;
    }

    [MessageContract(IsWrapped=false)]
    public class FindVehicleResponse {
        [MessageBodyMember(Name="FindVehicleResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.FindVehicleResponseBody Body;
        public FindVehicleResponse() { }
        public FindVehicleResponse(ParsecService.FindVehicleResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class FindVehicleResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.Person[] FindVehicleResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetAccessSchedulesRequest {
        [MessageBodyMember(Name="GetAccessSchedules", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetAccessSchedulesRequestBody Body;
        public GetAccessSchedulesRequest() { }
        public GetAccessSchedulesRequest(ParsecService.GetAccessSchedulesRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetAccessSchedulesRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
    }

    [MessageContract(IsWrapped=false)]
    public class GetAccessSchedulesResponse {
        [MessageBodyMember(Name="GetAccessSchedulesResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetAccessSchedulesResponseBody Body;
        public GetAccessSchedulesResponse() { }
        public GetAccessSchedulesResponse(ParsecService.GetAccessSchedulesResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetAccessSchedulesResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.Schedule[] GetAccessSchedulesResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetWorktimeSchedulesRequest {
        [MessageBodyMember(Name="GetWorktimeSchedules", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetWorktimeSchedulesRequestBody Body;
        public GetWorktimeSchedulesRequest() { }
        public GetWorktimeSchedulesRequest(ParsecService.GetWorktimeSchedulesRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetWorktimeSchedulesRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
    }

    [MessageContract(IsWrapped=false)]
    public class GetWorktimeSchedulesResponse {
        [MessageBodyMember(Name="GetWorktimeSchedulesResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetWorktimeSchedulesResponseBody Body;
        public GetWorktimeSchedulesResponse() { }
        public GetWorktimeSchedulesResponse(ParsecService.GetWorktimeSchedulesResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetWorktimeSchedulesResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.Schedule[] GetWorktimeSchedulesResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetScheduleIntervalsRequest {
        [MessageBodyMember(Name="GetScheduleIntervals", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetScheduleIntervalsRequestBody Body;
        public GetScheduleIntervalsRequest() { }
        public GetScheduleIntervalsRequest(ParsecService.GetScheduleIntervalsRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetScheduleIntervalsRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid scheduleID;
        [DataMember(EmitDefaultValue=false, Order=2)]
        public System.DateTime from;
        [DataMember(EmitDefaultValue=false, Order=3)]
        public System.DateTime to;
    }

    [MessageContract(IsWrapped=false)]
    public class GetScheduleIntervalsResponse {
        [MessageBodyMember(Name="GetScheduleIntervalsResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetScheduleIntervalsResponseBody Body;
        public GetScheduleIntervalsResponse() { }
        public GetScheduleIntervalsResponse(ParsecService.GetScheduleIntervalsResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetScheduleIntervalsResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.TimeInterval[] GetScheduleIntervalsResult;
    }

    [MessageContract(IsWrapped=false)]
    public class CreateAccessScheduleRequest {
        [MessageBodyMember(Name="CreateAccessSchedule", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.CreateAccessScheduleRequestBody Body;
        public CreateAccessScheduleRequest() { }
        public CreateAccessScheduleRequest(ParsecService.CreateAccessScheduleRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class CreateAccessScheduleRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public ParsecService.AccessSchedule schedule;
        [DataMember(EmitDefaultValue=false, Order=2)]
        public ParsecService.ScheduleDay[] days;
    }

    [MessageContract(IsWrapped=false)]
    public class CreateAccessScheduleResponse {
        [MessageBodyMember(Name="CreateAccessScheduleResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.CreateAccessScheduleResponseBody Body;
        public CreateAccessScheduleResponse() { }
        public CreateAccessScheduleResponse(ParsecService.CreateAccessScheduleResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class CreateAccessScheduleResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.GuidResult CreateAccessScheduleResult;
    }

    [MessageContract(IsWrapped=false)]
    public class CreateWorktimeScheduleRequest {
        [MessageBodyMember(Name="CreateWorktimeSchedule", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.CreateWorktimeScheduleRequestBody Body;
        public CreateWorktimeScheduleRequest() { }
        public CreateWorktimeScheduleRequest(ParsecService.CreateWorktimeScheduleRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class CreateWorktimeScheduleRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public ParsecService.WorktimeSchedule schedule;
        [DataMember(EmitDefaultValue=false, Order=2)]
        public ParsecService.ScheduleDay[] days;
    }

    [MessageContract(IsWrapped=false)]
    public class CreateWorktimeScheduleResponse {
        [MessageBodyMember(Name="CreateWorktimeScheduleResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.CreateWorktimeScheduleResponseBody Body;
        public CreateWorktimeScheduleResponse() { }
        public CreateWorktimeScheduleResponse(ParsecService.CreateWorktimeScheduleResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class CreateWorktimeScheduleResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.GuidResult CreateWorktimeScheduleResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetScheduleRequest {
        [MessageBodyMember(Name="GetSchedule", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetScheduleRequestBody Body;
        public GetScheduleRequest() { }
        public GetScheduleRequest(ParsecService.GetScheduleRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetScheduleRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid scheduleID;
    }

    [MessageContract(IsWrapped=false)]
    public class GetScheduleResponse {
        [MessageBodyMember(Name="GetScheduleResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetScheduleResponseBody Body;
        public GetScheduleResponse() { }
        public GetScheduleResponse(ParsecService.GetScheduleResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetScheduleResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.Schedule GetScheduleResult;
    }

    [MessageContract(IsWrapped=false)]
    public class SaveScheduleRequest {
        [MessageBodyMember(Name="SaveSchedule", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.SaveScheduleRequestBody Body;
        public SaveScheduleRequest() { }
        public SaveScheduleRequest(ParsecService.SaveScheduleRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class SaveScheduleRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public ParsecService.Schedule schedule;
    }

    [MessageContract(IsWrapped=false)]
    public class SaveScheduleResponse {
        [MessageBodyMember(Name="SaveScheduleResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.SaveScheduleResponseBody Body;
        public SaveScheduleResponse() { }
        public SaveScheduleResponse(ParsecService.SaveScheduleResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class SaveScheduleResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseResult SaveScheduleResult;
    }

    [MessageContract(IsWrapped=false)]
    public class DeleteScheduleRequest {
        [MessageBodyMember(Name="DeleteSchedule", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.DeleteScheduleRequestBody Body;
        public DeleteScheduleRequest() { }
        public DeleteScheduleRequest(ParsecService.DeleteScheduleRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class DeleteScheduleRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid scheduleID;
    }

    [MessageContract(IsWrapped=false)]
    public class DeleteScheduleResponse {
        [MessageBodyMember(Name="DeleteScheduleResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.DeleteScheduleResponseBody Body;
        public DeleteScheduleResponse() { }
        public DeleteScheduleResponse(ParsecService.DeleteScheduleResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class DeleteScheduleResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseResult DeleteScheduleResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetScheduleDetailsRequest {
        [MessageBodyMember(Name="GetScheduleDetails", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetScheduleDetailsRequestBody Body;
        public GetScheduleDetailsRequest() { }
        public GetScheduleDetailsRequest(ParsecService.GetScheduleDetailsRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetScheduleDetailsRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid scheduleID;
    }

    [MessageContract(IsWrapped=false)]
    public class GetScheduleDetailsResponse {
        [MessageBodyMember(Name="GetScheduleDetailsResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetScheduleDetailsResponseBody Body;
        public GetScheduleDetailsResponse() { }
        public GetScheduleDetailsResponse(ParsecService.GetScheduleDetailsResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetScheduleDetailsResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.ScheduleDay[] GetScheduleDetailsResult;
    }

    [MessageContract(IsWrapped=false)]
    public class SetScheduleDaysRequest {
        [MessageBodyMember(Name="SetScheduleDays", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.SetScheduleDaysRequestBody Body;
        public SetScheduleDaysRequest() { }
        public SetScheduleDaysRequest(ParsecService.SetScheduleDaysRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class SetScheduleDaysRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid scheduleID;
        [DataMember(EmitDefaultValue=false, Order=2)]
        public ParsecService.ScheduleDay[] days;
    }

    [MessageContract(IsWrapped=false)]
    public class SetScheduleDaysResponse {
        [MessageBodyMember(Name="SetScheduleDaysResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.SetScheduleDaysResponseBody Body;
        public SetScheduleDaysResponse() { }
        public SetScheduleDaysResponse(ParsecService.SetScheduleDaysResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class SetScheduleDaysResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseResult SetScheduleDaysResult;
    }

    [MessageContract(IsWrapped=false)]
    public class SetScheduleFixRequest {
        [MessageBodyMember(Name="SetScheduleFix", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.SetScheduleFixRequestBody Body;
        public SetScheduleFixRequest() { }
        public SetScheduleFixRequest(ParsecService.SetScheduleFixRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class SetScheduleFixRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid scheduleID;
        [DataMember(EmitDefaultValue=false, Order=2)]
        public ParsecService.ScheduleFix[] fixes;
    }

    [MessageContract(IsWrapped=false)]
    public class SetScheduleFixResponse {
        [MessageBodyMember(Name="SetScheduleFixResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.SetScheduleFixResponseBody Body;
        public SetScheduleFixResponse() { }
        public SetScheduleFixResponse(ParsecService.SetScheduleFixResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class SetScheduleFixResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseResult SetScheduleFixResult;
    }

    [MessageContract(IsWrapped=false)]
    public class DeleteScheduleDaysRequest {
        [MessageBodyMember(Name="DeleteScheduleDays", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.DeleteScheduleDaysRequestBody Body;
        public DeleteScheduleDaysRequest() { }
        public DeleteScheduleDaysRequest(ParsecService.DeleteScheduleDaysRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class DeleteScheduleDaysRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid scheduleID;
        [DataMember(EmitDefaultValue=false, Order=2)]
        public ParsecService.ArrayOfDateTime days;
    }

    [MessageContract(IsWrapped=false)]
    public class DeleteScheduleDaysResponse {
        [MessageBodyMember(Name="DeleteScheduleDaysResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.DeleteScheduleDaysResponseBody Body;
        public DeleteScheduleDaysResponse() { }
        public DeleteScheduleDaysResponse(ParsecService.DeleteScheduleDaysResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class DeleteScheduleDaysResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseResult DeleteScheduleDaysResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetHolidaysRequest {
        [MessageBodyMember(Name="GetHolidays", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetHolidaysRequestBody Body;
        public GetHolidaysRequest() { }
        public GetHolidaysRequest(ParsecService.GetHolidaysRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetHolidaysRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
    }

    [MessageContract(IsWrapped=false)]
    public class GetHolidaysResponse {
        [MessageBodyMember(Name="GetHolidaysResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetHolidaysResponseBody Body;
        public GetHolidaysResponse() { }
        public GetHolidaysResponse(ParsecService.GetHolidaysResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetHolidaysResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.Holiday[] GetHolidaysResult;
    }

    [MessageContract(IsWrapped=false)]
    public class SetHolidaysRequest {
        [MessageBodyMember(Name="SetHolidays", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.SetHolidaysRequestBody Body;
        public SetHolidaysRequest() { }
        public SetHolidaysRequest(ParsecService.SetHolidaysRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class SetHolidaysRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public ParsecService.Holiday[] holidays;
    }

    [MessageContract(IsWrapped=false)]
    public class SetHolidaysResponse {
        [MessageBodyMember(Name="SetHolidaysResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.SetHolidaysResponseBody Body;
        public SetHolidaysResponse() { }
        public SetHolidaysResponse(ParsecService.SetHolidaysResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class SetHolidaysResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseResult SetHolidaysResult;
    }

    [MessageContract(IsWrapped=false)]
    public class DeleteHolidaysRequest {
        [MessageBodyMember(Name="DeleteHolidays", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.DeleteHolidaysRequestBody Body;
        public DeleteHolidaysRequest() { }
        public DeleteHolidaysRequest(ParsecService.DeleteHolidaysRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class DeleteHolidaysRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public ParsecService.Holiday[] holidays;
    }

    [MessageContract(IsWrapped=false)]
    public class DeleteHolidaysResponse {
        [MessageBodyMember(Name="DeleteHolidaysResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.DeleteHolidaysResponseBody Body;
        public DeleteHolidaysResponse() { }
        public DeleteHolidaysResponse(ParsecService.DeleteHolidaysResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class DeleteHolidaysResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseResult DeleteHolidaysResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetAccessGroupsRequest {
        [MessageBodyMember(Name="GetAccessGroups", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetAccessGroupsRequestBody Body;
        public GetAccessGroupsRequest() { }
        public GetAccessGroupsRequest(ParsecService.GetAccessGroupsRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetAccessGroupsRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
    }

    [MessageContract(IsWrapped=false)]
    public class GetAccessGroupsResponse {
        [MessageBodyMember(Name="GetAccessGroupsResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetAccessGroupsResponseBody Body;
        public GetAccessGroupsResponse() { }
        public GetAccessGroupsResponse(ParsecService.GetAccessGroupsResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetAccessGroupsResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.AccessGroup[] GetAccessGroupsResult;
    }

    [MessageContract(IsWrapped=false)]
    public class CreateAccessGroupRequest {
        [MessageBodyMember(Name="CreateAccessGroup", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.CreateAccessGroupRequestBody Body;
        public CreateAccessGroupRequest() { }
        public CreateAccessGroupRequest(ParsecService.CreateAccessGroupRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class CreateAccessGroupRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public string groupName;
        [DataMember(EmitDefaultValue=false, Order=2)]
        public System.Guid scheduleID;
        [DataMember(EmitDefaultValue=false, Order=3)]
        public ParsecService.ArrayOfGuid territories;
    }

    [MessageContract(IsWrapped=false)]
    public class CreateAccessGroupResponse {
        [MessageBodyMember(Name="CreateAccessGroupResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.CreateAccessGroupResponseBody Body;
        public CreateAccessGroupResponse() { }
        public CreateAccessGroupResponse(ParsecService.CreateAccessGroupResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class CreateAccessGroupResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.GuidResult CreateAccessGroupResult;
    }

    [MessageContract(IsWrapped=false)]
    public class CreateTempAccessGroupRequest {
        [MessageBodyMember(Name="CreateTempAccessGroup", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.CreateTempAccessGroupRequestBody Body;
        public CreateTempAccessGroupRequest() { }
        public CreateTempAccessGroupRequest(ParsecService.CreateTempAccessGroupRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class CreateTempAccessGroupRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid scheduleID;
        [DataMember(EmitDefaultValue=false, Order=2)]
        public ParsecService.ArrayOfGuid territories;
    }

    [MessageContract(IsWrapped=false)]
    public class CreateTempAccessGroupResponse {
        [MessageBodyMember(Name="CreateTempAccessGroupResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.CreateTempAccessGroupResponseBody Body;
        public CreateTempAccessGroupResponse() { }
        public CreateTempAccessGroupResponse(ParsecService.CreateTempAccessGroupResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class CreateTempAccessGroupResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.GuidResult CreateTempAccessGroupResult;
    }

    [MessageContract(IsWrapped=false)]
    public class DeleteAccessGroupRequest {
        [MessageBodyMember(Name="DeleteAccessGroup", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.DeleteAccessGroupRequestBody Body;
        public DeleteAccessGroupRequest() { }
        public DeleteAccessGroupRequest(ParsecService.DeleteAccessGroupRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class DeleteAccessGroupRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid accessGroupID;
    }

    [MessageContract(IsWrapped=false)]
    public class DeleteAccessGroupResponse {
        [MessageBodyMember(Name="DeleteAccessGroupResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.DeleteAccessGroupResponseBody Body;
        public DeleteAccessGroupResponse() { }
        public DeleteAccessGroupResponse(ParsecService.DeleteAccessGroupResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class DeleteAccessGroupResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseResult DeleteAccessGroupResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetSubAccessGroupsRequest {
        [MessageBodyMember(Name="GetSubAccessGroups", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetSubAccessGroupsRequestBody Body;
        public GetSubAccessGroupsRequest() { }
        public GetSubAccessGroupsRequest(ParsecService.GetSubAccessGroupsRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetSubAccessGroupsRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid accessGroupID;
    }

    [MessageContract(IsWrapped=false)]
    public class GetSubAccessGroupsResponse {
        [MessageBodyMember(Name="GetSubAccessGroupsResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetSubAccessGroupsResponseBody Body;
        public GetSubAccessGroupsResponse() { }
        public GetSubAccessGroupsResponse(ParsecService.GetSubAccessGroupsResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetSubAccessGroupsResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.SubAccessGroup[] GetSubAccessGroupsResult;
    }

    [MessageContract(IsWrapped=false)]
    public class AddSubAccessGroupRequest {
        [MessageBodyMember(Name="AddSubAccessGroup", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.AddSubAccessGroupRequestBody Body;
        public AddSubAccessGroupRequest() { }
        public AddSubAccessGroupRequest(ParsecService.AddSubAccessGroupRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class AddSubAccessGroupRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid accessGroupID;
        [DataMember(EmitDefaultValue=false, Order=2)]
        public System.Guid scheduleID;
        [DataMember(EmitDefaultValue=false, Order=3)]
        public ParsecService.ArrayOfGuid territories;
    }

    [MessageContract(IsWrapped=false)]
    public class AddSubAccessGroupResponse {
        [MessageBodyMember(Name="AddSubAccessGroupResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.AddSubAccessGroupResponseBody Body;
        public AddSubAccessGroupResponse() { }
        public AddSubAccessGroupResponse(ParsecService.AddSubAccessGroupResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class AddSubAccessGroupResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.GuidResult AddSubAccessGroupResult;
    }

    [MessageContract(IsWrapped=false)]
    public class DeleteSubAccessGroupRequest {
        [MessageBodyMember(Name="DeleteSubAccessGroup", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.DeleteSubAccessGroupRequestBody Body;
        public DeleteSubAccessGroupRequest() { }
        public DeleteSubAccessGroupRequest(ParsecService.DeleteSubAccessGroupRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class DeleteSubAccessGroupRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid accessGroupID;
        [DataMember(EmitDefaultValue=false, Order=2)]
        public System.Guid subGroupID;
    }

    [MessageContract(IsWrapped=false)]
    public class DeleteSubAccessGroupResponse {
        [MessageBodyMember(Name="DeleteSubAccessGroupResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.DeleteSubAccessGroupResponseBody Body;
        public DeleteSubAccessGroupResponse() { }
        public DeleteSubAccessGroupResponse(ParsecService.DeleteSubAccessGroupResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class DeleteSubAccessGroupResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseResult DeleteSubAccessGroupResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetInheritedAccessGroupsRequest {
        [MessageBodyMember(Name="GetInheritedAccessGroups", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetInheritedAccessGroupsRequestBody Body;
        public GetInheritedAccessGroupsRequest() { }
        public GetInheritedAccessGroupsRequest(ParsecService.GetInheritedAccessGroupsRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetInheritedAccessGroupsRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid accessGroupID;
    }

    [MessageContract(IsWrapped=false)]
    public class GetInheritedAccessGroupsResponse {
        [MessageBodyMember(Name="GetInheritedAccessGroupsResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetInheritedAccessGroupsResponseBody Body;
        public GetInheritedAccessGroupsResponse() { }
        public GetInheritedAccessGroupsResponse(ParsecService.GetInheritedAccessGroupsResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetInheritedAccessGroupsResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.ArrayOfGuid GetInheritedAccessGroupsResult;
    }

    [MessageContract(IsWrapped=false)]
    public class SetInheritedAccessGroupsRequest {
        [MessageBodyMember(Name="SetInheritedAccessGroups", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.SetInheritedAccessGroupsRequestBody Body;
        public SetInheritedAccessGroupsRequest() { }
        public SetInheritedAccessGroupsRequest(ParsecService.SetInheritedAccessGroupsRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class SetInheritedAccessGroupsRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid accessGroupID;
        [DataMember(EmitDefaultValue=false, Order=2)]
        public ParsecService.ArrayOfGuid inheritedGroups;
    }

    [MessageContract(IsWrapped=false)]
    public class SetInheritedAccessGroupsResponse {
        [MessageBodyMember(Name="SetInheritedAccessGroupsResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.SetInheritedAccessGroupsResponseBody Body;
        public SetInheritedAccessGroupsResponse() { }
        public SetInheritedAccessGroupsResponse(ParsecService.SetInheritedAccessGroupsResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class SetInheritedAccessGroupsResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseResult SetInheritedAccessGroupsResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetRootTerritoryRequest {
        [MessageBodyMember(Name="GetRootTerritory", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetRootTerritoryRequestBody Body;
        public GetRootTerritoryRequest() { }
        public GetRootTerritoryRequest(ParsecService.GetRootTerritoryRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetRootTerritoryRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
    }

    [MessageContract(IsWrapped=false)]
    public class GetRootTerritoryResponse {
        [MessageBodyMember(Name="GetRootTerritoryResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetRootTerritoryResponseBody Body;
        public GetRootTerritoryResponse() { }
        public GetRootTerritoryResponse(ParsecService.GetRootTerritoryResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetRootTerritoryResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.Territory GetRootTerritoryResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetTerritoryRequest {
        [MessageBodyMember(Name="GetTerritory", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetTerritoryRequestBody Body;
        public GetTerritoryRequest() { }
        public GetTerritoryRequest(ParsecService.GetTerritoryRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetTerritoryRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid territoryID;
    }

    [MessageContract(IsWrapped=false)]
    public class GetTerritoryResponse {
        [MessageBodyMember(Name="GetTerritoryResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetTerritoryResponseBody Body;
        public GetTerritoryResponse() { }
        public GetTerritoryResponse(ParsecService.GetTerritoryResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetTerritoryResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.Territory GetTerritoryResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetRootOrgUnitRequest {
        [MessageBodyMember(Name="GetRootOrgUnit", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetRootOrgUnitRequestBody Body;
        public GetRootOrgUnitRequest() { }
        public GetRootOrgUnitRequest(ParsecService.GetRootOrgUnitRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetRootOrgUnitRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
    }

    [MessageContract(IsWrapped=false)]
    public class GetRootOrgUnitResponse {
        [MessageBodyMember(Name="GetRootOrgUnitResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetRootOrgUnitResponseBody Body;
        public GetRootOrgUnitResponse() { }
        public GetRootOrgUnitResponse(ParsecService.GetRootOrgUnitResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetRootOrgUnitResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.OrgUnit GetRootOrgUnitResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetDomainsRequest {
        [MessageBodyMember(Name="GetDomains", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetDomainsRequestBody Body;
        public GetDomainsRequest() { }
        public GetDomainsRequest(ParsecService.GetDomainsRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetDomainsRequestBody {
    }

    [MessageContract(IsWrapped=false)]
    public class GetDomainsResponse {
        [MessageBodyMember(Name="GetDomainsResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetDomainsResponseBody Body;
        public GetDomainsResponse() { }
        public GetDomainsResponse(ParsecService.GetDomainsResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetDomainsResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.Domain[] GetDomainsResult;
    }

    [MessageContract(IsWrapped=false)]
    public class CreateVisitorRequestRequest {
        [MessageBodyMember(Name="CreateVisitorRequest", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.CreateVisitorRequestRequestBody Body;
        public CreateVisitorRequestRequest() { }
        public CreateVisitorRequestRequest(ParsecService.CreateVisitorRequestRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class CreateVisitorRequestRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public ParsecService.VisitorRequest request;
    }

    [MessageContract(IsWrapped=false)]
    public class CreateVisitorRequestResponse {
        [MessageBodyMember(Name="CreateVisitorRequestResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.CreateVisitorRequestResponseBody Body;
        public CreateVisitorRequestResponse() { }
        public CreateVisitorRequestResponse(ParsecService.CreateVisitorRequestResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class CreateVisitorRequestResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.VisitorRequest CreateVisitorRequestResult;
    }

    [MessageContract(IsWrapped=false)]
    public class DeleteIssuedVisitorRequestRequest {
        [MessageBodyMember(Name="DeleteIssuedVisitorRequest", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.DeleteIssuedVisitorRequestRequestBody Body;
        public DeleteIssuedVisitorRequestRequest() { }
        public DeleteIssuedVisitorRequestRequest(ParsecService.DeleteIssuedVisitorRequestRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class DeleteIssuedVisitorRequestRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid requestID;
    }

    [MessageContract(IsWrapped=false)]
    public class DeleteIssuedVisitorRequestResponse {
        [MessageBodyMember(Name="DeleteIssuedVisitorRequestResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.DeleteIssuedVisitorRequestResponseBody Body;
        public DeleteIssuedVisitorRequestResponse() { }
        public DeleteIssuedVisitorRequestResponse(ParsecService.DeleteIssuedVisitorRequestResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class DeleteIssuedVisitorRequestResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseResult DeleteIssuedVisitorRequestResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetIssuedVisitorRequestsRequest {
        [MessageBodyMember(Name="GetIssuedVisitorRequests", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetIssuedVisitorRequestsRequestBody Body;
        public GetIssuedVisitorRequestsRequest() { }
        public GetIssuedVisitorRequestsRequest(ParsecService.GetIssuedVisitorRequestsRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetIssuedVisitorRequestsRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
    }

    [MessageContract(IsWrapped=false)]
    public class GetIssuedVisitorRequestsResponse {
        [MessageBodyMember(Name="GetIssuedVisitorRequestsResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetIssuedVisitorRequestsResponseBody Body;
        public GetIssuedVisitorRequestsResponse() { }
        public GetIssuedVisitorRequestsResponse(ParsecService.GetIssuedVisitorRequestsResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetIssuedVisitorRequestsResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.VisitorRequest[] GetIssuedVisitorRequestsResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetVisitorRequestsRequest {
        [MessageBodyMember(Name="GetVisitorRequests", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetVisitorRequestsRequestBody Body;
        public GetVisitorRequestsRequest() { }
        public GetVisitorRequestsRequest(ParsecService.GetVisitorRequestsRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetVisitorRequestsRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid orgUnitID;
        [DataMember(EmitDefaultValue=false, Order=2)]
        public System.DateTime from;
        [DataMember(EmitDefaultValue=false, Order=3)]
        public bool issued;
        [DataMember(EmitDefaultValue=false, Order=4)]
        public bool accepted;
        [DataMember(EmitDefaultValue=false, Order=5)]
        public bool declined;
        [DataMember(EmitDefaultValue=false, Order=6)]
        public bool active;
        [DataMember(EmitDefaultValue=false, Order=7)]
        public bool completed;
    }

    [MessageContract(IsWrapped=false)]
    public class GetVisitorRequestsResponse {
        [MessageBodyMember(Name="GetVisitorRequestsResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetVisitorRequestsResponseBody Body;
        public GetVisitorRequestsResponse() { }
        public GetVisitorRequestsResponse(ParsecService.GetVisitorRequestsResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetVisitorRequestsResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.VisitorRequest[] GetVisitorRequestsResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetVisitorRequestRequest {
        [MessageBodyMember(Name="GetVisitorRequest", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetVisitorRequestRequestBody Body;
        public GetVisitorRequestRequest() { }
        public GetVisitorRequestRequest(ParsecService.GetVisitorRequestRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetVisitorRequestRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid requestID;
    }

    [MessageContract(IsWrapped=false)]
    public class GetVisitorRequestResponse {
        [MessageBodyMember(Name="GetVisitorRequestResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetVisitorRequestResponseBody Body;
        public GetVisitorRequestResponse() { }
        public GetVisitorRequestResponse(ParsecService.GetVisitorRequestResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetVisitorRequestResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.VisitorRequest GetVisitorRequestResult;
    }

    [MessageContract(IsWrapped=false)]
    public class SaveVisitorRequestRequest {
        [MessageBodyMember(Name="SaveVisitorRequest", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.SaveVisitorRequestRequestBody Body;
        public SaveVisitorRequestRequest() { }
        public SaveVisitorRequestRequest(ParsecService.SaveVisitorRequestRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class SaveVisitorRequestRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public ParsecService.VisitorRequest request;
    }

    [MessageContract(IsWrapped=false)]
    public class SaveVisitorRequestResponse {
        [MessageBodyMember(Name="SaveVisitorRequestResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.SaveVisitorRequestResponseBody Body;
        public SaveVisitorRequestResponse() { }
        public SaveVisitorRequestResponse(ParsecService.SaveVisitorRequestResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class SaveVisitorRequestResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseResult SaveVisitorRequestResult;
    }

    [MessageContract(IsWrapped=false)]
    public class OpenEventHistorySessionRequest {
        [MessageBodyMember(Name="OpenEventHistorySession", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.OpenEventHistorySessionRequestBody Body;
        public OpenEventHistorySessionRequest() { }
        public OpenEventHistorySessionRequest(ParsecService.OpenEventHistorySessionRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class OpenEventHistorySessionRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public ParsecService.EventHistoryQueryParams parameters;
    }

    [MessageContract(IsWrapped=false)]
    public class OpenEventHistorySessionResponse {
        [MessageBodyMember(Name="OpenEventHistorySessionResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.OpenEventHistorySessionResponseBody Body;
        public OpenEventHistorySessionResponse() { }
        public OpenEventHistorySessionResponse(ParsecService.OpenEventHistorySessionResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class OpenEventHistorySessionResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.GuidResult OpenEventHistorySessionResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetEventHistoryResultRequest {
        [MessageBodyMember(Name="GetEventHistoryResult", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetEventHistoryResultRequestBody Body;
        public GetEventHistoryResultRequest() { }
        public GetEventHistoryResultRequest(ParsecService.GetEventHistoryResultRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetEventHistoryResultRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public System.Guid eventHistorySessionID;
        [DataMember(EmitDefaultValue=false, Order=2)]
        public ParsecService.ArrayOfGuid fields;
        [DataMember(EmitDefaultValue=false, Order=3)]
        public int offset;
        [DataMember(EmitDefaultValue=false, Order=4)]
        public int count;
    }

    [MessageContract(IsWrapped=false)]
    public class GetEventHistoryResultResponse {
        [MessageBodyMember(Name="GetEventHistoryResultResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetEventHistoryResultResponseBody Body;
        public GetEventHistoryResultResponse() { }
        public GetEventHistoryResultResponse(ParsecService.GetEventHistoryResultResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetEventHistoryResultResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.EventObject[] GetEventHistoryResultResult;
    }

    [MessageContract(IsWrapped=false)]
    public class FindPersonByIdentifierRequest {
        [MessageBodyMember(Name="FindPersonByIdentifier", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.FindPersonByIdentifierRequestBody Body;
        public FindPersonByIdentifierRequest() { }
        public FindPersonByIdentifierRequest(ParsecService.FindPersonByIdentifierRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class FindPersonByIdentifierRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid sessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public string cardCode;
    }

    [MessageContract(IsWrapped=false)]
    public class FindPersonByIdentifierResponse {
        [MessageBodyMember(Name="FindPersonByIdentifierResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.FindPersonByIdentifierResponseBody Body;
        public FindPersonByIdentifierResponse() { }
        public FindPersonByIdentifierResponse(ParsecService.FindPersonByIdentifierResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class FindPersonByIdentifierResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.Person FindPersonByIdentifierResult;
    }

    [MessageContract(IsWrapped=false)]
    public class BlockPersonRequest {
        [MessageBodyMember(Name="BlockPerson", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.BlockPersonRequestBody Body;
        public BlockPersonRequest() { }
        public BlockPersonRequest(ParsecService.BlockPersonRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class BlockPersonRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid personEditSessionID;
        [DataMember(EmitDefaultValue=false, Order=1)]
        public int typeBlock;
    }

    [MessageContract(IsWrapped=false)]
    public class BlockPersonResponse {
        [MessageBodyMember(Name="BlockPersonResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.BlockPersonResponseBody Body;
        public BlockPersonResponse() { }
        public BlockPersonResponse(ParsecService.BlockPersonResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class BlockPersonResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseResult BlockPersonResult;
    }

    [MessageContract(IsWrapped=false)]
    public class UnblockPersonRequest {
        [MessageBodyMember(Name="UnblockPerson", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.UnblockPersonRequestBody Body;
        public UnblockPersonRequest() { }
        public UnblockPersonRequest(ParsecService.UnblockPersonRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class UnblockPersonRequestBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public System.Guid personEditSessionID;
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class CheckRoleResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseResult CheckRoleResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetPersonScheduleFixesRequest {
        [MessageBodyMember(Name="GetPersonScheduleFixes", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetPersonScheduleFixesRequestBody Body;
        public GetPersonScheduleFixesRequest() { }
        public GetPersonScheduleFixesRequest(ParsecService.GetPersonScheduleFixesRequestBody Body) { this.Body = Body; }
    }

    [MessageContract(IsWrapped=false)]
    public class GetPersonScheduleFixesResponse {
        [MessageBodyMember(Name="GetPersonScheduleFixesResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetPersonScheduleFixesResponseBody Body;
        public GetPersonScheduleFixesResponse() { }
        public GetPersonScheduleFixesResponse(ParsecService.GetPersonScheduleFixesResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetPersonScheduleFixesResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.PersonScheduleFix[] GetPersonScheduleFixesResult;
    }

    [MessageContract(IsWrapped=false)]
    public class AddPersonScheduleFixRequest {
        [MessageBodyMember(Name="AddPersonScheduleFix", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.AddPersonScheduleFixRequestBody Body;
        public AddPersonScheduleFixRequest() { }
        public AddPersonScheduleFixRequest(ParsecService.AddPersonScheduleFixRequestBody Body) { this.Body = Body; }
    }

    [MessageContract(IsWrapped=false)]
    public class SavePersonScheduleFixRequest {
        [MessageBodyMember(Name="SavePersonScheduleFix", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.SavePersonScheduleFixRequestBody Body;
        public SavePersonScheduleFixRequest() { }
        public SavePersonScheduleFixRequest(ParsecService.SavePersonScheduleFixRequestBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class SavePersonScheduleFixResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseResult SavePersonScheduleFixResult;
    }

    [MessageContract(IsWrapped=false)]
    public class DeletePersonScheduleFixRequest {
        [MessageBodyMember(Name="DeletePersonScheduleFix", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.DeletePersonScheduleFixRequestBody Body;
        public DeletePersonScheduleFixRequest() { }
        public DeletePersonScheduleFixRequest(ParsecService.DeletePersonScheduleFixRequestBody Body) { this.Body = Body; }
    }

    [MessageContract(IsWrapped=false)]
    public class DeletePersonScheduleFixResponse {
        [MessageBodyMember(Name="DeletePersonScheduleFixResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.DeletePersonScheduleFixResponseBody Body;
        public DeletePersonScheduleFixResponse() { }
        public DeletePersonScheduleFixResponse(ParsecService.DeletePersonScheduleFixResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class DeletePersonScheduleFixResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.BaseResult DeletePersonScheduleFixResult;
    }

    [MessageContract(IsWrapped=false)]
    public class GetHardwareStateResponse {
        [MessageBodyMember(Name="GetHardwareStateResponse", Namespace="http://parsec.ru/Parsec3IntergationService", Order=0)]
        public ParsecService.GetHardwareStateResponseBody Body;
        public GetHardwareStateResponse() { }
        public GetHardwareStateResponse(ParsecService.GetHardwareStateResponseBody Body) { this.Body = Body; }
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetHardwareStateResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.HardwareState[] GetHardwareStateResult;
    }

    [DataContract(Namespace="http://parsec.ru/Parsec3IntergationService")]
    public class GetHardwareEventsResolvedResponseBody {
        [DataMember(EmitDefaultValue=false, Order=0)]
        public ParsecService.ArrayOfString GetHardwareEventsResolvedResult;
    }

}