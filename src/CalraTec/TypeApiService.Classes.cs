/*
 * Exposes a typed WCF client for a networking service as part of a partial LNetworkServiceClient
 * that derives from ClientBase<ILNetworkService>. Most operations have an explicit
 * ILNetworkService member that takes a message-style request object and hands it unchanged to
 * base.Channel. Each also has a public overload that takes plain arguments, copies them into a new
 * request and calls the explicit member by casting this to the interface. Synchronous overloads
 * unwrap the operation's Result member from the response. Asynchronous overloads return the
 * channel's Task of the whole response without awaiting or unwrapping it. All members share the
 * single channel owned by this ClientBase instance, and none validates arguments or catches
 * exceptions.
 */
namespace CalraTec {
    using SyteLin.BeltaNo.DAL.Entities.Entity;
    using SyteLin.BeltaNo.DAL.Entities.Entity.ContactInformation;
    using SyteLin.BeltaNo.Net.Services.Entities;
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System.ServiceModel;
    
    
    public partial class LNetworkServiceClient : System.ServiceModel.ClientBase<ILNetworkService>, ILNetworkService {
        
        /// <summary>
        /// This is an explicit interface member, so it can only be called through an
        /// ILNetworkService reference; that is why the public overloads cast this first. The
        /// EditorBrowsable Advanced attribute only hides it from editors that honour that setting
        /// and changes nothing at run time.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetEmailAddressesIncludeRemovedEmployeesResponse> ILNetworkService.GetEmailAddressesIncludeRemovedEmployeesAsync(GetEmailAddressesIncludeRemovedEmployeesRequest request) {
            // Forwards the request to the channel and returns its Task as is, without awaiting it.
            // Completion, and any fault raised by the service, are observed by whoever awaits the
            // Task.
            return base.Channel.GetEmailAddressesIncludeRemovedEmployeesAsync(request);
        }

        /// <summary>
        /// Builds a fresh request object on every call, so concurrent calls never share request
        /// state. For example, (owner, "7", true) produces a request with that owner, ownerId "7"
        /// and includeRemovedEmployees true. The returned Task yields the whole response, and the
        /// caller must read the result member from it.
        /// </summary>
        public System.Threading.Tasks.Task<GetEmailAddressesIncludeRemovedEmployeesResponse> GetEmailAddressesIncludeRemovedEmployeesAsync(EmailAddressOwner owner, string ownerId, bool includeRemovedEmployees) {
            GetEmailAddressesIncludeRemovedEmployeesRequest inValue = new GetEmailAddressesIncludeRemovedEmployeesRequest();
            inValue.owner = owner;
            inValue.ownerId = ownerId;
            inValue.includeRemovedEmployees = includeRemovedEmployees;
            // The cast is required because the request-taking overload is an explicit
            // implementation. Without the cast, the call would not compile, since explicit members
            // are not visible through the class type.
            return ((ILNetworkService)(this)).GetEmailAddressesIncludeRemovedEmployeesAsync(inValue);
        }
        
        /// <summary>
        /// Synchronous counterpart of the phone number lookup. It blocks the calling thread until
        /// the channel returns a response or throws.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetPhoneNumbersResponse ILNetworkService.GetPhoneNumbers(GetPhoneNumbersRequest request) {
            return base.Channel.GetPhoneNumbers(request);
        }

        /// <summary>
        /// Convenience overload that unwraps the result. For example, GetPhoneNumbers(owner, "42")
        /// sends a request carrying those two values and returns response.GetPhoneNumbersResult,
        /// the PhoneNumberInfo array, discarding the wrapper. Whatever the service deserializes
        /// into that member, whether an empty array or null, is returned unchanged.
        /// </summary>
        public PhoneNumberInfo[] GetPhoneNumbers(PhoneNumberOwner owner, string ownerId) {
            GetPhoneNumbersRequest inValue = new GetPhoneNumbersRequest();
            inValue.owner = owner;
            inValue.ownerId = ownerId;
            // Only the result member of the response is kept; the response object goes out of
            // scope here.
            return ((ILNetworkService)(this)).GetPhoneNumbers(inValue).GetPhoneNumbersResult;
        }
        
        /// <summary>
        /// Asynchronous explicit member. Like the others, it performs no work beyond handing the
        /// request to the shared channel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetPhoneNumbersResponse> ILNetworkService.GetPhoneNumbersAsync(GetPhoneNumbersRequest request) {
            return base.Channel.GetPhoneNumbersAsync(request);
        }
        
        /// <summary>
        /// Unlike the synchronous GetPhoneNumbers, this returns
        /// Task&lt;GetPhoneNumbersResponse&gt;. Callers must await it and read
        /// GetPhoneNumbersResult themselves.
        /// </summary>
        public System.Threading.Tasks.Task<GetPhoneNumbersResponse> GetPhoneNumbersAsync(PhoneNumberOwner owner, string ownerId) {
            GetPhoneNumbersRequest inValue = new GetPhoneNumbersRequest();
            inValue.owner = owner;
            inValue.ownerId = ownerId;
            return ((ILNetworkService)(this)).GetPhoneNumbersAsync(inValue);
        }
        
        /// <summary>
        /// Uses a distinct request and response pair from GetPhoneNumbers, so it goes to its own
        /// service operation.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetPhoneNumbersIncludeRemovedEmployeesResponse ILNetworkService.GetPhoneNumbersIncludeRemovedEmployees(GetPhoneNumbersIncludeRemovedEmployeesRequest request) {
            return base.Channel.GetPhoneNumbersIncludeRemovedEmployees(request);
        }

        /// <summary>
        /// Passing includeRemovedEmployees as false still calls this operation rather than
        /// GetPhoneNumbers. The flag is copied into the request exactly as given, and the client
        /// does not interpret it.
        /// </summary>
        public PhoneNumberInfo[] GetPhoneNumbersIncludeRemovedEmployees(PhoneNumberOwner owner, string ownerId, bool includeRemovedEmployees) {
            GetPhoneNumbersIncludeRemovedEmployeesRequest inValue = new GetPhoneNumbersIncludeRemovedEmployeesRequest();
            inValue.owner = owner;
            inValue.ownerId = ownerId;
            inValue.includeRemovedEmployees = includeRemovedEmployees;
            // Unwraps GetPhoneNumbersIncludeRemovedEmployeesResult, which has the same
            // PhoneNumberInfo array type that GetPhoneNumbers returns. Callers can therefore
            // switch between the two operations without changing how they handle the result.
            return ((ILNetworkService)(this)).GetPhoneNumbersIncludeRemovedEmployees(inValue).GetPhoneNumbersIncludeRemovedEmployeesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetPhoneNumbersIncludeRemovedEmployeesResponse> ILNetworkService.GetPhoneNumbersIncludeRemovedEmployeesAsync(GetPhoneNumbersIncludeRemovedEmployeesRequest request) {
            return base.Channel.GetPhoneNumbersIncludeRemovedEmployeesAsync(request);
        }

        /// <summary>
        /// Asynchronous form of the include-removed phone lookup. The returned Task yields the
        /// whole response wrapper, not the array.
        /// </summary>
        public System.Threading.Tasks.Task<GetPhoneNumbersIncludeRemovedEmployeesResponse> GetPhoneNumbersIncludeRemovedEmployeesAsync(PhoneNumberOwner owner, string ownerId, bool includeRemovedEmployees) {
            GetPhoneNumbersIncludeRemovedEmployeesRequest inValue = new GetPhoneNumbersIncludeRemovedEmployeesRequest();
            inValue.owner = owner;
            inValue.ownerId = ownerId;
            inValue.includeRemovedEmployees = includeRemovedEmployees;
            return ((ILNetworkService)(this)).GetPhoneNumbersIncludeRemovedEmployeesAsync(inValue);
        }
        
        /// <summary>
        /// Forwards a schedule request for one employee to the channel and blocks until the
        /// response arrives.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetEmployeeSchedulesResponse ILNetworkService.GetEmployeeSchedules(GetEmployeeSchedulesRequest request) {
            return base.Channel.GetEmployeeSchedules(request);
        }

        /// <summary>
        /// The employeeId string goes into the request without parsing, trimming or a null check.
        /// The method returns the unwrapped AcsEmployeeSchedule array from
        /// GetEmployeeSchedulesResult.
        /// </summary>
        public AcsEmployeeSchedule[] GetEmployeeSchedules(string employeeId) {
            GetEmployeeSchedulesRequest inValue = new GetEmployeeSchedulesRequest();
            inValue.employeeId = employeeId;
            return ((ILNetworkService)(this)).GetEmployeeSchedules(inValue).GetEmployeeSchedulesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetEmployeeSchedulesResponse> ILNetworkService.GetEmployeeSchedulesAsync(GetEmployeeSchedulesRequest request) {
            return base.Channel.GetEmployeeSchedulesAsync(request);
        }
        
        /// <summary>
        /// Asynchronous schedule lookup. The caller reads GetEmployeeSchedulesResult from the
        /// awaited response.
        /// </summary>
        public System.Threading.Tasks.Task<GetEmployeeSchedulesResponse> GetEmployeeSchedulesAsync(string employeeId) {
            GetEmployeeSchedulesRequest inValue = new GetEmployeeSchedulesRequest();
            inValue.employeeId = employeeId;
            return ((ILNetworkService)(this)).GetEmployeeSchedulesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetEmployeeSchedulesIncludeRemovedEmployeesResponse ILNetworkService.GetEmployeeSchedulesIncludeRemovedEmployees(GetEmployeeSchedulesIncludeRemovedEmployeesRequest request) {
            return base.Channel.GetEmployeeSchedulesIncludeRemovedEmployees(request);
        }

        /// <summary>
        /// Same pattern as GetEmployeeSchedules, plus the includeRemovedEmployees flag. It uses its
        /// own request type, so it always reaches the include-removed operation whatever the flag's
        /// value.
        /// </summary>
        public AcsEmployeeSchedule[] GetEmployeeSchedulesIncludeRemovedEmployees(string employeeId, bool includeRemovedEmployees) {
            GetEmployeeSchedulesIncludeRemovedEmployeesRequest inValue = new GetEmployeeSchedulesIncludeRemovedEmployeesRequest();
            inValue.employeeId = employeeId;
            inValue.includeRemovedEmployees = includeRemovedEmployees;
            // Returns AcsEmployeeSchedule[], the same element type as GetEmployeeSchedules,
            // unwrapped from GetEmployeeSchedulesIncludeRemovedEmployeesResult.
            return ((ILNetworkService)(this)).GetEmployeeSchedulesIncludeRemovedEmployees(inValue).GetEmployeeSchedulesIncludeRemovedEmployeesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetEmployeeSchedulesIncludeRemovedEmployeesResponse> ILNetworkService.GetEmployeeSchedulesIncludeRemovedEmployeesAsync(GetEmployeeSchedulesIncludeRemovedEmployeesRequest request) {
            return base.Channel.GetEmployeeSchedulesIncludeRemovedEmployeesAsync(request);
        }

        /// <summary>
        /// Asynchronous include-removed schedule lookup. It builds the request synchronously and
        /// returns the channel's Task unchanged.
        /// </summary>
        public System.Threading.Tasks.Task<GetEmployeeSchedulesIncludeRemovedEmployeesResponse> GetEmployeeSchedulesIncludeRemovedEmployeesAsync(string employeeId, bool includeRemovedEmployees) {
            GetEmployeeSchedulesIncludeRemovedEmployeesRequest inValue = new GetEmployeeSchedulesIncludeRemovedEmployeesRequest();
            inValue.employeeId = employeeId;
            inValue.includeRemovedEmployees = includeRemovedEmployees;
            return ((ILNetworkService)(this)).GetEmployeeSchedulesIncludeRemovedEmployeesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetEmailDistributionAddressesResponse ILNetworkService.GetEmailDistributionAddresses(GetEmailDistributionAddressesRequest request) {
            return base.Channel.GetEmailDistributionAddresses(request);
        }

        /// <summary>
        /// Parameterless operation. An empty request object is still created because both the
        /// explicit member and the channel contract take a request message.
        /// </summary>
        public EmailDistributionAddressInfo[] GetEmailDistributionAddresses() {
            GetEmailDistributionAddressesRequest inValue = new GetEmailDistributionAddressesRequest();
            // Unwraps GetEmailDistributionAddressesResult into an EmailDistributionAddressInfo
            // array.
            return ((ILNetworkService)(this)).GetEmailDistributionAddresses(inValue).GetEmailDistributionAddressesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetEmailDistributionAddressesResponse> ILNetworkService.GetEmailDistributionAddressesAsync(GetEmailDistributionAddressesRequest request) {
            return base.Channel.GetEmailDistributionAddressesAsync(request);
        }
        
        /// <summary>
        /// Asynchronous form of the distribution address listing. It allocates a new empty request
        /// per call.
        /// </summary>
        public System.Threading.Tasks.Task<GetEmailDistributionAddressesResponse> GetEmailDistributionAddressesAsync() {
            GetEmailDistributionAddressesRequest inValue = new GetEmailDistributionAddressesRequest();
            return ((ILNetworkService)(this)).GetEmailDistributionAddressesAsync(inValue);
        }
        
        /// <summary>
        /// Returns the channel's SendEmailResponse to interface callers. The public void overload
        /// below discards this response.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SendEmailResponse ILNetworkService.SendEmail(SendEmailRequest request) {
            return base.Channel.SendEmail(request);
        }

        /// <summary>
        /// Returns nothing: the response from the explicit member is dropped, so callers learn of a
        /// failure only through an exception from the channel. All four parameters are strings, so
        /// swapping subject and message, or the two address arguments, still compiles but fills the
        /// wrong request fields.
        /// </summary>
        public void SendEmail(string emailDistributionAddressId, string subject, string message, string toEmailAddress) {
            SendEmailRequest inValue = new SendEmailRequest();
            // Copies the arguments into the request fields in the same order as the parameter
            // list; the values are passed as given.
            inValue.emailDistributionAddressId = emailDistributionAddressId;
            inValue.subject = subject;
            inValue.message = message;
            inValue.toEmailAddress = toEmailAddress;
            ((ILNetworkService)(this)).SendEmail(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SendEmailResponse> ILNetworkService.SendEmailAsync(SendEmailRequest request) {
            return base.Channel.SendEmailAsync(request);
        }
        
        /// <summary>
        /// Unlike the void synchronous overload, this returns Task&lt;SendEmailResponse&gt;.
        /// Awaiting it is the only way to observe completion or failure of the send.
        /// </summary>
        public System.Threading.Tasks.Task<SendEmailResponse> SendEmailAsync(string emailDistributionAddressId, string subject, string message, string toEmailAddress) {
            SendEmailRequest inValue = new SendEmailRequest();
            inValue.emailDistributionAddressId = emailDistributionAddressId;
            inValue.subject = subject;
            inValue.message = message;
            inValue.toEmailAddress = toEmailAddress;
            return ((ILNetworkService)(this)).SendEmailAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetFieldsResponse ILNetworkService.GetFields(GetFieldsRequest request) {
            return base.Channel.GetFields(request);
        }

        /// <summary>
        /// Fetches the AdditionalFieldBase array for one OwnerFieldType value. The enum value is
        /// sent as is, with no range check on the client side.
        /// </summary>
        public AdditionalFieldBase[] GetFields(OwnerFieldType ownerType) {
            GetFieldsRequest inValue = new GetFieldsRequest();
            inValue.ownerType = ownerType;
            return ((ILNetworkService)(this)).GetFields(inValue).GetFieldsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetFieldsResponse> ILNetworkService.GetFieldsAsync(GetFieldsRequest request) {
            return base.Channel.GetFieldsAsync(request);
        }
        
        /// <summary>
        /// Asynchronous field lookup. The caller unwraps GetFieldsResult after awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<GetFieldsResponse> GetFieldsAsync(OwnerFieldType ownerType) {
            GetFieldsRequest inValue = new GetFieldsRequest();
            inValue.ownerType = ownerType;
            return ((ILNetworkService)(this)).GetFieldsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAdditionalFieldsValueResponse ILNetworkService.GetAdditionalFieldsValue(GetAdditionalFieldsValueRequest request) {
            return base.Channel.GetAdditionalFieldsValue(request);
        }

        /// <summary>
        /// Needs both ownerType and ownerId. It returns the AdditionalFieldValue array unwrapped
        /// from GetAdditionalFieldsValueResult, exactly as the service sent it.
        /// </summary>
        public AdditionalFieldValue[] GetAdditionalFieldsValue(OwnerFieldType ownerType, string ownerId) {
            GetAdditionalFieldsValueRequest inValue = new GetAdditionalFieldsValueRequest();
            inValue.ownerType = ownerType;
            inValue.ownerId = ownerId;
            return ((ILNetworkService)(this)).GetAdditionalFieldsValue(inValue).GetAdditionalFieldsValueResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAdditionalFieldsValueResponse> ILNetworkService.GetAdditionalFieldsValueAsync(GetAdditionalFieldsValueRequest request) {
            return base.Channel.GetAdditionalFieldsValueAsync(request);
        }
        
        /// <summary>
        /// Asynchronous value lookup. It builds a new request from the two arguments and returns
        /// the response Task without awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<GetAdditionalFieldsValueResponse> GetAdditionalFieldsValueAsync(OwnerFieldType ownerType, string ownerId) {
            GetAdditionalFieldsValueRequest inValue = new GetAdditionalFieldsValueRequest();
            inValue.ownerType = ownerType;
            inValue.ownerId = ownerId;
            return ((ILNetworkService)(this)).GetAdditionalFieldsValueAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetVariableResponse ILNetworkService.GetVariable(GetVariableRequest request) {
            return base.Channel.GetVariable(request);
        }

        /// <summary>
        /// Returns a single VariableInfo rather than an array. The name is forwarded unchanged, so
        /// any case or whitespace differences reach the service as typed.
        /// </summary>
        public VariableInfo GetVariable(string name) {
            GetVariableRequest inValue = new GetVariableRequest();
            inValue.name = name;
            return ((ILNetworkService)(this)).GetVariable(inValue).GetVariableResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetVariableResponse> ILNetworkService.GetVariableAsync(GetVariableRequest request) {
            return base.Channel.GetVariableAsync(request);
        }
        
        /// <summary>
        /// Asynchronous variable lookup. The awaited response carries the value in
        /// GetVariableResult.
        /// </summary>
        public System.Threading.Tasks.Task<GetVariableResponse> GetVariableAsync(string name) {
            GetVariableRequest inValue = new GetVariableRequest();
            inValue.name = name;
            return ((ILNetworkService)(this)).GetVariableAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetChildrenNetsResponse ILNetworkService.GetChildrenNets(GetChildrenNetsRequest request) {
            return base.Channel.GetChildrenNets(request);
        }

        /// <summary>
        /// Takes one id and returns an LNetInfo array. This is the same element type that
        /// GetAllNets returns and the type that GetLocalNet returns singly, so the three results
        /// can be combined without conversion.
        /// </summary>
        public LNetInfo[] GetChildrenNets(string id) {
            GetChildrenNetsRequest inValue = new GetChildrenNetsRequest();
            inValue.id = id;
            return ((ILNetworkService)(this)).GetChildrenNets(inValue).GetChildrenNetsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetChildrenNetsResponse> ILNetworkService.GetChildrenNetsAsync(GetChildrenNetsRequest request) {
            return base.Channel.GetChildrenNetsAsync(request);
        }
        
        /// <summary>
        /// Asynchronous child-net lookup. It returns the channel's Task of the whole response.
        /// </summary>
        public System.Threading.Tasks.Task<GetChildrenNetsResponse> GetChildrenNetsAsync(string id) {
            GetChildrenNetsRequest inValue = new GetChildrenNetsRequest();
            inValue.id = id;
            return ((ILNetworkService)(this)).GetChildrenNetsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAllNetsResponse ILNetworkService.GetAllNets(GetAllNetsRequest request) {
            return base.Channel.GetAllNets(request);
        }

        /// <summary>
        /// Parameterless listing that unwraps GetAllNetsResult into an LNetInfo array.
        /// </summary>
        public LNetInfo[] GetAllNets() {
            GetAllNetsRequest inValue = new GetAllNetsRequest();
            return ((ILNetworkService)(this)).GetAllNets(inValue).GetAllNetsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAllNetsResponse> ILNetworkService.GetAllNetsAsync(GetAllNetsRequest request) {
            return base.Channel.GetAllNetsAsync(request);
        }
        
        /// <summary>
        /// Asynchronous listing of all nets. It sends an empty request.
        /// </summary>
        public System.Threading.Tasks.Task<GetAllNetsResponse> GetAllNetsAsync() {
            GetAllNetsRequest inValue = new GetAllNetsRequest();
            return ((ILNetworkService)(this)).GetAllNetsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetLocalNetResponse ILNetworkService.GetLocalNet(GetLocalNetRequest request) {
            return base.Channel.GetLocalNet(request);
        }

        /// <summary>
        /// Returns one LNetInfo taken from GetLocalNetResult; no argument is needed because the
        /// request carries no fields.
        /// </summary>
        public LNetInfo GetLocalNet() {
            GetLocalNetRequest inValue = new GetLocalNetRequest();
            return ((ILNetworkService)(this)).GetLocalNet(inValue).GetLocalNetResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetLocalNetResponse> ILNetworkService.GetLocalNetAsync(GetLocalNetRequest request) {
            return base.Channel.GetLocalNetAsync(request);
        }
        
        /// <summary>
        /// Asynchronous local-net lookup; the caller unwraps the result.
        /// </summary>
        public System.Threading.Tasks.Task<GetLocalNetResponse> GetLocalNetAsync() {
            GetLocalNetRequest inValue = new GetLocalNetRequest();
            return ((ILNetworkService)(this)).GetLocalNetAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetNetServersResponse ILNetworkService.GetNetServers(GetNetServersRequest request) {
            return base.Channel.GetNetServers(request);
        }

        /// <summary>
        /// Returns the LServerInfo array for the given net id. GetServer returns a single
        /// LServerInfo of the same type for a server id.
        /// </summary>
        public LServerInfo[] GetNetServers(string id) {
            GetNetServersRequest inValue = new GetNetServersRequest();
            inValue.id = id;
            return ((ILNetworkService)(this)).GetNetServers(inValue).GetNetServersResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetNetServersResponse> ILNetworkService.GetNetServersAsync(GetNetServersRequest request) {
            return base.Channel.GetNetServersAsync(request);
        }
        
        /// <summary>
        /// Asynchronous server listing for one net id.
        /// </summary>
        public System.Threading.Tasks.Task<GetNetServersResponse> GetNetServersAsync(string id) {
            GetNetServersRequest inValue = new GetNetServersRequest();
            inValue.id = id;
            return ((ILNetworkService)(this)).GetNetServersAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetServerResponse ILNetworkService.GetServer(GetServerRequest request) {
            return base.Channel.GetServer(request);
        }

        /// <summary>
        /// Returns one LServerInfo unwrapped from GetServerResult for the given id string.
        /// </summary>
        public LServerInfo GetServer(string id) {
            GetServerRequest inValue = new GetServerRequest();
            inValue.id = id;
            return ((ILNetworkService)(this)).GetServer(inValue).GetServerResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetServerResponse> ILNetworkService.GetServerAsync(GetServerRequest request) {
            return base.Channel.GetServerAsync(request);
        }
        
        /// <summary>
        /// Asynchronous single-server lookup.
        /// </summary>
        public System.Threading.Tasks.Task<GetServerResponse> GetServerAsync(string id) {
            GetServerRequest inValue = new GetServerRequest();
            inValue.id = id;
            return ((ILNetworkService)(this)).GetServerAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetRootServerDriversResponse ILNetworkService.GetRootServerDrivers(GetRootServerDriversRequest request) {
            return base.Channel.GetRootServerDrivers(request);
        }

        /// <summary>
        /// Takes a serverId and returns the LDriverFullInfo array from GetRootServerDriversResult.
        /// GetDriversByType, GetServerDriversFullInfo and GetDriver return the same element type.
        /// </summary>
        public LDriverFullInfo[] GetRootServerDrivers(string serverId) {
            GetRootServerDriversRequest inValue = new GetRootServerDriversRequest();
            inValue.serverId = serverId;
            return ((ILNetworkService)(this)).GetRootServerDrivers(inValue).GetRootServerDriversResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetRootServerDriversResponse> ILNetworkService.GetRootServerDriversAsync(GetRootServerDriversRequest request) {
            return base.Channel.GetRootServerDriversAsync(request);
        }
        
        /// <summary>
        /// Asynchronous root-driver lookup for one server.
        /// </summary>
        public System.Threading.Tasks.Task<GetRootServerDriversResponse> GetRootServerDriversAsync(string serverId) {
            GetRootServerDriversRequest inValue = new GetRootServerDriversRequest();
            inValue.serverId = serverId;
            return ((ILNetworkService)(this)).GetRootServerDriversAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetDriversByTypeResponse ILNetworkService.GetDriversByType(GetDriversByTypeRequest request) {
            return base.Channel.GetDriversByType(request);
        }

        /// <summary>
        /// The only operation here with three arguments. The serverId and driverType strings and
        /// the LProperty object are stored in the request as given; the property object is
        /// referenced rather than cloned by this code.
        /// </summary>
        public LDriverFullInfo[] GetDriversByType(string serverId, string driverType, LProperty property) {
            GetDriversByTypeRequest inValue = new GetDriversByTypeRequest();
            inValue.serverId = serverId;
            inValue.driverType = driverType;
            inValue.property = property;
            return ((ILNetworkService)(this)).GetDriversByType(inValue).GetDriversByTypeResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetDriversByTypeResponse> ILNetworkService.GetDriversByTypeAsync(GetDriversByTypeRequest request) {
            return base.Channel.GetDriversByTypeAsync(request);
        }
        
        /// <summary>
        /// Asynchronous driver-type lookup. Same three request fields as the synchronous form.
        /// </summary>
        public System.Threading.Tasks.Task<GetDriversByTypeResponse> GetDriversByTypeAsync(string serverId, string driverType, LProperty property) {
            GetDriversByTypeRequest inValue = new GetDriversByTypeRequest();
            inValue.serverId = serverId;
            inValue.driverType = driverType;
            inValue.property = property;
            return ((ILNetworkService)(this)).GetDriversByTypeAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetServerDriversFullInfoResponse ILNetworkService.GetServerDriversFullInfo(GetServerDriversFullInfoRequest request) {
            return base.Channel.GetServerDriversFullInfo(request);
        }

        /// <summary>
        /// The parameter and request member are spelled serverID, unlike serverId in the other
        /// driver calls, and are passed through under that name. workplaceModuleId is the second
        /// request field.
        /// </summary>
        public LDriverFullInfo[] GetServerDriversFullInfo(string serverID, string workplaceModuleId) {
            GetServerDriversFullInfoRequest inValue = new GetServerDriversFullInfoRequest();
            inValue.serverID = serverID;
            inValue.workplaceModuleId = workplaceModuleId;
            return ((ILNetworkService)(this)).GetServerDriversFullInfo(inValue).GetServerDriversFullInfoResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetServerDriversFullInfoResponse> ILNetworkService.GetServerDriversFullInfoAsync(GetServerDriversFullInfoRequest request) {
            return base.Channel.GetServerDriversFullInfoAsync(request);
        }
        
        /// <summary>
        /// Asynchronous full-info lookup; it returns the Task of GetServerDriversFullInfoResponse.
        /// </summary>
        public System.Threading.Tasks.Task<GetServerDriversFullInfoResponse> GetServerDriversFullInfoAsync(string serverID, string workplaceModuleId) {
            GetServerDriversFullInfoRequest inValue = new GetServerDriversFullInfoRequest();
            inValue.serverID = serverID;
            inValue.workplaceModuleId = workplaceModuleId;
            return ((ILNetworkService)(this)).GetServerDriversFullInfoAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetNetworkChangesResponse ILNetworkService.GetNetworkChanges(GetNetworkChangesRequest request) {
            return base.Channel.GetNetworkChanges(request);
        }

        /// <summary>
        /// Takes a connectionId and returns the LNetworkChanges object from
        /// GetNetworkChangesResult. The client keeps no state between calls, so each call sends
        /// only the id it is given.
        /// </summary>
        public LNetworkChanges GetNetworkChanges(string connectionId) {
            GetNetworkChangesRequest inValue = new GetNetworkChangesRequest();
            inValue.connectionId = connectionId;
            return ((ILNetworkService)(this)).GetNetworkChanges(inValue).GetNetworkChangesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetNetworkChangesResponse> ILNetworkService.GetNetworkChangesAsync(GetNetworkChangesRequest request) {
            return base.Channel.GetNetworkChangesAsync(request);
        }
        
        /// <summary>
        /// Asynchronous change query for one connectionId.
        /// </summary>
        public System.Threading.Tasks.Task<GetNetworkChangesResponse> GetNetworkChangesAsync(string connectionId) {
            GetNetworkChangesRequest inValue = new GetNetworkChangesRequest();
            inValue.connectionId = connectionId;
            return ((ILNetworkService)(this)).GetNetworkChangesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        PutNotifyResponse ILNetworkService.PutNotify(PutNotifyRequest request) {
            return base.Channel.PutNotify(request);
        }

        /// <summary>
        /// Sends a NotificationState command with an id and returns the string PutNotifyResult. By
        /// contrast, FindNotify takes its command as a plain string, so the two are not
        /// interchangeable at compile time.
        /// </summary>
        public string PutNotify(NotificationState command, string id) {
            PutNotifyRequest inValue = new PutNotifyRequest();
            inValue.command = command;
            inValue.id = id;
            return ((ILNetworkService)(this)).PutNotify(inValue).PutNotifyResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<PutNotifyResponse> ILNetworkService.PutNotifyAsync(PutNotifyRequest request) {
            return base.Channel.PutNotifyAsync(request);
        }
        
        /// <summary>
        /// Asynchronous PutNotify. The caller reads PutNotifyResult from the awaited response.
        /// </summary>
        public System.Threading.Tasks.Task<PutNotifyResponse> PutNotifyAsync(NotificationState command, string id) {
            PutNotifyRequest inValue = new PutNotifyRequest();
            inValue.command = command;
            inValue.id = id;
            return ((ILNetworkService)(this)).PutNotifyAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetNotifyResponse ILNetworkService.GetNotify(GetNotifyRequest request) {
            return base.Channel.GetNotify(request);
        }

        /// <summary>
        /// Returns the NotificationState stored in GetNotifyResult for the given id. Because it is
        /// an enum, an absent value deserializes to the enum's default rather than null.
        /// </summary>
        public NotificationState GetNotify(string id) {
            GetNotifyRequest inValue = new GetNotifyRequest();
            inValue.id = id;
            return ((ILNetworkService)(this)).GetNotify(inValue).GetNotifyResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetNotifyResponse> ILNetworkService.GetNotifyAsync(GetNotifyRequest request) {
            return base.Channel.GetNotifyAsync(request);
        }
        
        /// <summary>
        /// Asynchronous GetNotify for one id.
        /// </summary>
        public System.Threading.Tasks.Task<GetNotifyResponse> GetNotifyAsync(string id) {
            GetNotifyRequest inValue = new GetNotifyRequest();
            inValue.id = id;
            return ((ILNetworkService)(this)).GetNotifyAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FindNotifyResponse ILNetworkService.FindNotify(FindNotifyRequest request) {
            return base.Channel.FindNotify(request);
        }

        /// <summary>
        /// Takes a string command and returns the string array from FindNotifyResult.
        /// </summary>
        public string[] FindNotify(string command) {
            FindNotifyRequest inValue = new FindNotifyRequest();
            inValue.command = command;
            return ((ILNetworkService)(this)).FindNotify(inValue).FindNotifyResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FindNotifyResponse> ILNetworkService.FindNotifyAsync(FindNotifyRequest request) {
            return base.Channel.FindNotifyAsync(request);
        }
        
        /// <summary>
        /// Asynchronous FindNotify; it returns the full response Task.
        /// </summary>
        public System.Threading.Tasks.Task<FindNotifyResponse> FindNotifyAsync(string command) {
            FindNotifyRequest inValue = new FindNotifyRequest();
            inValue.command = command;
            return ((ILNetworkService)(this)).FindNotifyAsync(inValue);
        }
        
        /// <summary>
        /// Unlike the other operations, this one passes the id straight to the channel with no
        /// request object and returns nothing. Only an exception from the channel signals failure.
        /// </summary>
        public void RemoveNotify(string id) {
            base.Channel.RemoveNotify(id);
        }
        
        /// <summary>
        /// Returns a non-generic Task from the channel, so awaiting it yields no value, only
        /// completion or an exception.
        /// </summary>
        public System.Threading.Tasks.Task RemoveNotifyAsync(string id) {
            return base.Channel.RemoveNotifyAsync(id);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetDriverResponse ILNetworkService.GetDriver(GetDriverRequest request) {
            return base.Channel.GetDriver(request);
        }

        /// <summary>
        /// Looks up one driver by driverID and returns the single LDriverFullInfo in
        /// GetDriverResult.
        /// </summary>
        public LDriverFullInfo GetDriver(string driverID) {
            GetDriverRequest inValue = new GetDriverRequest();
            inValue.driverID = driverID;
            return ((ILNetworkService)(this)).GetDriver(inValue).GetDriverResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetDriverResponse> ILNetworkService.GetDriverAsync(GetDriverRequest request) {
            return base.Channel.GetDriverAsync(request);
        }
        
        /// <summary>
        /// Asynchronous single-driver lookup.
        /// </summary>
        public System.Threading.Tasks.Task<GetDriverResponse> GetDriverAsync(string driverID) {
            GetDriverRequest inValue = new GetDriverRequest();
            inValue.driverID = driverID;
            return ((ILNetworkService)(this)).GetDriverAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetLogMessageTypesResponse ILNetworkService.GetLogMessageTypes(GetLogMessageTypesRequest request) {
            return base.Channel.GetLogMessageTypes(request);
        }

        /// <summary>
        /// Parameterless listing of LogMessageTypeSlimInfo entries. It sends an empty request and
        /// unwraps GetLogMessageTypesResult.
        /// </summary>
        public LogMessageTypeSlimInfo[] GetLogMessageTypes() {
            GetLogMessageTypesRequest inValue = new GetLogMessageTypesRequest();
            return ((ILNetworkService)(this)).GetLogMessageTypes(inValue).GetLogMessageTypesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetLogMessageTypesResponse> ILNetworkService.GetLogMessageTypesAsync(GetLogMessageTypesRequest request) {
            return base.Channel.GetLogMessageTypesAsync(request);
        }
        
        /// <summary>
        /// Asynchronous log type listing.
        /// </summary>
        public System.Threading.Tasks.Task<GetLogMessageTypesResponse> GetLogMessageTypesAsync() {
            GetLogMessageTypesRequest inValue = new GetLogMessageTypesRequest();
            return ((ILNetworkService)(this)).GetLogMessageTypesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetLogMessageSubtypesResponse ILNetworkService.GetLogMessageSubtypes(GetLogMessageSubtypesRequest request) {
            return base.Channel.GetLogMessageSubtypes(request);
        }

        /// <summary>
        /// Parameterless listing of LogMessageSubtypeSlimInfo entries. It follows the same
        /// empty-request pattern as GetLogMessageTypes.
        /// </summary>
        public LogMessageSubtypeSlimInfo[] GetLogMessageSubtypes() {
            GetLogMessageSubtypesRequest inValue = new GetLogMessageSubtypesRequest();
            return ((ILNetworkService)(this)).GetLogMessageSubtypes(inValue).GetLogMessageSubtypesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetLogMessageSubtypesResponse> ILNetworkService.GetLogMessageSubtypesAsync(GetLogMessageSubtypesRequest request) {
            return base.Channel.GetLogMessageSubtypesAsync(request);
        }
        
        /// <summary>
        /// Asynchronous log subtype listing.
        /// </summary>
        public System.Threading.Tasks.Task<GetLogMessageSubtypesResponse> GetLogMessageSubtypesAsync() {
            GetLogMessageSubtypesRequest inValue = new GetLogMessageSubtypesRequest();
            return ((ILNetworkService)(this)).GetLogMessageSubtypesAsync(inValue);
        }
        
        /// <summary>
        /// Explicit member for GetEvents. It hands the request object unchanged to the shared
        /// channel and returns the GetEventsResponse synchronously.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetEventsResponse ILNetworkService.GetEvents(GetEventsRequest request) {
            return base.Channel.GetEvents(request);
        }
    }
}
