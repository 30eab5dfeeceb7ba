/*
 * Gives callers typed access to a remote ILNetworkService over a WCF channel, covering access
 * keys, employee and group searches, vehicles, photo bank entries, work time tables, day types,
 * work schedules, work zones and access levels. Most operations have two layers. The first is an
 * explicit ILNetworkService implementation that hands a request message object straight to
 * base.Channel. The second is a public overload that takes plain arguments, copies them into a new
 * request object and calls back through the interface, so that the explicit layer does the send.
 * Synchronous overloads return only the result member of the response, asynchronous overloads
 * return a Task of the whole response, and the class keeps no state of its own beyond the channel
 * held by ClientBase.
 */
namespace CalraTec {
    
    
    public partial class LNetworkServiceClient : System.ServiceModel.ClientBase<ILNetworkService>, ILNetworkService {
        
        /// <summary>
        /// Explicit interface member, so it can only be reached through an ILNetworkService
        /// reference; the EditorBrowsable Advanced attribute can also hide it from code completion.
        /// It forwards the request object to the channel untouched, and any fault or communication
        /// error surfaces when the returned Task is awaited.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAcsKeysForEmployeeResponse> ILNetworkService.GetAcsKeysForEmployeeAsync(GetAcsKeysForEmployeeRequest request) {
            return base.Channel.GetAcsKeysForEmployeeAsync(request);
        }
        
        /// <summary>
        /// Wraps employeeId in a new GetAcsKeysForEmployeeRequest with no other fields set and
        /// returns the response Task unchanged. After awaiting, the caller must read the result
        /// member from the response, because this overload does not unwrap it.
        /// </summary>
        public System.Threading.Tasks.Task<GetAcsKeysForEmployeeResponse> GetAcsKeysForEmployeeAsync(string employeeId) {
            GetAcsKeysForEmployeeRequest inValue = new GetAcsKeysForEmployeeRequest();
            inValue.employeeId = employeeId;
            // The cast is required because an explicitly implemented member is invisible through
            // the class type. Without the cast, overload resolution would only see the public
            // string overload, which cannot accept a request object.
            return ((ILNetworkService)(this)).GetAcsKeysForEmployeeAsync(inValue);
        }
        
        /// <summary>
        /// Synchronous explicit member; it blocks until the channel returns the response message or
        /// throws.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAssignedAcsKeyByKeyNumberResponse ILNetworkService.GetAssignedAcsKeyByKeyNumber(GetAssignedAcsKeyByKeyNumberRequest request) {
            return base.Channel.GetAssignedAcsKeyByKeyNumber(request);
        }
        
        /// <summary>
        /// Looks up one key by its number and returns the AcsKeyInfo taken from the response. The
        /// long keyNumber is copied into the request without any range check, so zero or negative
        /// values reach the service as they are.
        /// </summary>
        public AcsKeyInfo GetAssignedAcsKeyByKeyNumber(long keyNumber) {
            GetAssignedAcsKeyByKeyNumberRequest inValue = new GetAssignedAcsKeyByKeyNumberRequest();
            inValue.keyNumber = keyNumber;
            // The whole chain runs on the calling thread: build the request, send it through the
            // explicit member, then read GetAssignedAcsKeyByKeyNumberResult. A null response here
            // would throw NullReferenceException before any value is returned.
            return ((ILNetworkService)(this)).GetAssignedAcsKeyByKeyNumber(inValue).GetAssignedAcsKeyByKeyNumberResult;
        }
        
        /// <summary>
        /// Asynchronous twin of the explicit member above; the channel call starts the exchange,
        /// and the Task completes with the full response message.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAssignedAcsKeyByKeyNumberResponse> ILNetworkService.GetAssignedAcsKeyByKeyNumberAsync(GetAssignedAcsKeyByKeyNumberRequest request) {
            return base.Channel.GetAssignedAcsKeyByKeyNumberAsync(request);
        }
        
        /// <summary>
        /// Unlike the synchronous overload, this returns the response wrapper rather than
        /// AcsKeyInfo. A caller switching from sync to async must add the read of
        /// GetAssignedAcsKeyByKeyNumberResult after awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<GetAssignedAcsKeyByKeyNumberResponse> GetAssignedAcsKeyByKeyNumberAsync(long keyNumber) {
            GetAssignedAcsKeyByKeyNumberRequest inValue = new GetAssignedAcsKeyByKeyNumberRequest();
            inValue.keyNumber = keyNumber;
            return ((ILNetworkService)(this)).GetAssignedAcsKeyByKeyNumberAsync(inValue);
        }
        
        /// <summary>
        /// Explicit synchronous member for the employee key query that carries a withLost flag in
        /// its request.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAcsKeysForEmployeeWithLostResponse ILNetworkService.GetAcsKeysForEmployeeWithLost(GetAcsKeysForEmployeeWithLostRequest request) {
            return base.Channel.GetAcsKeysForEmployeeWithLost(request);
        }
        
        /// <summary>
        /// Copies both arguments into one request, so they travel to the service as a single
        /// message. The flag is passed through without interpretation, and only the AcsKeyInfo
        /// array from the response is returned.
        /// </summary>
        public AcsKeyInfo[] GetAcsKeysForEmployeeWithLost(string employeeId, bool withLost) {
            GetAcsKeysForEmployeeWithLostRequest inValue = new GetAcsKeysForEmployeeWithLostRequest();
            inValue.employeeId = employeeId;
            inValue.withLost = withLost;
            // Whatever array the service put into GetAcsKeysForEmployeeWithLostResult is returned
            // as is; no empty array is substituted here.
            return ((ILNetworkService)(this)).GetAcsKeysForEmployeeWithLost(inValue).GetAcsKeysForEmployeeWithLostResult;
        }
        
        /// <summary>
        /// Asynchronous explicit member; its Task carries the whole
        /// GetAcsKeysForEmployeeWithLostResponse.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAcsKeysForEmployeeWithLostResponse> ILNetworkService.GetAcsKeysForEmployeeWithLostAsync(GetAcsKeysForEmployeeWithLostRequest request) {
            return base.Channel.GetAcsKeysForEmployeeWithLostAsync(request);
        }
        
        /// <summary>
        /// Same request construction as the synchronous overload, but the caller receives the
        /// response wrapper and unwraps the key array after awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<GetAcsKeysForEmployeeWithLostResponse> GetAcsKeysForEmployeeWithLostAsync(string employeeId, bool withLost) {
            GetAcsKeysForEmployeeWithLostRequest inValue = new GetAcsKeysForEmployeeWithLostRequest();
            inValue.employeeId = employeeId;
            inValue.withLost = withLost;
            return ((ILNetworkService)(this)).GetAcsKeysForEmployeeWithLostAsync(inValue);
        }
        
        /// <summary>
        /// Explicit synchronous member for the three-argument key query; the request object reaches
        /// the channel exactly as the caller built it.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAcsKeysForEmployeeWithLostIncludeRemovedEmployeesResponse ILNetworkService.GetAcsKeysForEmployeeWithLostIncludeRemovedEmployees(GetAcsKeysForEmployeeWithLostIncludeRemovedEmployeesRequest request) {
            return base.Channel.GetAcsKeysForEmployeeWithLostIncludeRemovedEmployees(request);
        }
        
        /// <summary>
        /// All three fields are assigned before the single interface call, so their order of
        /// assignment does not matter. Each flag is sent exactly as given, and the key array comes
        /// from the response's result member.
        /// </summary>
        public AcsKeyInfo[] GetAcsKeysForEmployeeWithLostIncludeRemovedEmployees(string employeeId, bool withLost, bool includeRemovedEmployees) {
            GetAcsKeysForEmployeeWithLostIncludeRemovedEmployeesRequest inValue = new GetAcsKeysForEmployeeWithLostIncludeRemovedEmployeesRequest();
            inValue.employeeId = employeeId;
            inValue.withLost = withLost;
            inValue.includeRemovedEmployees = includeRemovedEmployees;
            return ((ILNetworkService)(this)).GetAcsKeysForEmployeeWithLostIncludeRemovedEmployees(inValue).GetAcsKeysForEmployeeWithLostIncludeRemovedEmployeesResult;
        }
        
        /// <summary>
        /// Asynchronous explicit member for the three-argument query; errors from the service show
        /// up when the Task is awaited, not when this method returns.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAcsKeysForEmployeeWithLostIncludeRemovedEmployeesResponse> ILNetworkService.GetAcsKeysForEmployeeWithLostIncludeRemovedEmployeesAsync(GetAcsKeysForEmployeeWithLostIncludeRemovedEmployeesRequest request) {
            return base.Channel.GetAcsKeysForEmployeeWithLostIncludeRemovedEmployeesAsync(request);
        }

        /// <summary>
        /// Builds the same three-field request as the synchronous version and returns the pending
        /// response without unwrapping.
        /// </summary>
        public System.Threading.Tasks.Task<GetAcsKeysForEmployeeWithLostIncludeRemovedEmployeesResponse> GetAcsKeysForEmployeeWithLostIncludeRemovedEmployeesAsync(string employeeId, bool withLost, bool includeRemovedEmployees)
        {
            GetAcsKeysForEmployeeWithLostIncludeRemovedEmployeesRequest inValue = new GetAcsKeysForEmployeeWithLostIncludeRemovedEmployeesRequest();
            inValue.employeeId = employeeId;
            inValue.withLost = withLost;
            inValue.includeRemovedEmployees = includeRemovedEmployees;
            return ((ILNetworkService)(this)).GetAcsKeysForEmployeeWithLostIncludeRemovedEmployeesAsync(inValue);
        }

        /// <summary>
        /// Explicit synchronous member for the employee search; it forwards a FindEmployeesRequest
        /// whose only field is the search condition.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FindEmployeesResponse ILNetworkService.FindEmployees(FindEmployeesRequest request) {
            return base.Channel.FindEmployees(request);
        }
        
        /// <summary>
        /// Places the caller's SearchCondition into the request unchanged and returns the
        /// AcsEmployee array from the response. No validation happens on this side, so any rules
        /// about which conditions are acceptable belong to the service.
        /// </summary>
        public AcsEmployee[] FindEmployees(SearchCondition searchCondition) {
            FindEmployeesRequest inValue = new FindEmployeesRequest();
            inValue.searchCondition = searchCondition;
            return ((ILNetworkService)(this)).FindEmployees(inValue).FindEmployeesResult;
        }
        
        /// <summary>
        /// Asynchronous explicit member for the employee search; the Task result is the full
        /// FindEmployeesResponse.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FindEmployeesResponse> ILNetworkService.FindEmployeesAsync(FindEmployeesRequest request) {
            return base.Channel.FindEmployeesAsync(request);
        }
        
        /// <summary>
        /// Async overload that returns the response wrapper; read FindEmployeesResult after
        /// awaiting to get the employees.
        /// </summary>
        public System.Threading.Tasks.Task<FindEmployeesResponse> FindEmployeesAsync(SearchCondition searchCondition) {
            FindEmployeesRequest inValue = new FindEmployeesRequest();
            inValue.searchCondition = searchCondition;
            return ((ILNetworkService)(this)).FindEmployeesAsync(inValue);
        }
        
        /// <summary>
        /// Explicit synchronous member for the group search, taking a request that holds a name and
        /// a GroupTypeSearch value.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FindGroupsResponse ILNetworkService.FindGroups(FindGroupsRequest request) {
            return base.Channel.FindGroups(request);
        }
        
        /// <summary>
        /// Sends name and typeSearch together and returns the string array from FindGroupsResult.
        /// Unlike the employee and vehicle searches, the result here is plain strings rather than
        /// typed objects.
        /// </summary>
        public string[] FindGroups(string name, GroupTypeSearch typeSearch) {
            FindGroupsRequest inValue = new FindGroupsRequest();
            inValue.name = name;
            inValue.typeSearch = typeSearch;
            return ((ILNetworkService)(this)).FindGroups(inValue).FindGroupsResult;
        }
        
        /// <summary>
        /// Asynchronous explicit member for the group search.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FindGroupsResponse> ILNetworkService.FindGroupsAsync(FindGroupsRequest request) {
            return base.Channel.FindGroupsAsync(request);
        }
        
        /// <summary>
        /// Async overload that returns FindGroupsResponse; the string array sits in its result
        /// member.
        /// </summary>
        public System.Threading.Tasks.Task<FindGroupsResponse> FindGroupsAsync(string name, GroupTypeSearch typeSearch) {
            FindGroupsRequest inValue = new FindGroupsRequest();
            inValue.name = name;
            inValue.typeSearch = typeSearch;
            return ((ILNetworkService)(this)).FindGroupsAsync(inValue);
        }
        
        /// <summary>
        /// Explicit synchronous member for the vehicle search, forwarding a request with a name and
        /// a VehicleTypeSearch value.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FindVehicleResponse ILNetworkService.FindVehicle(FindVehicleRequest request) {
            return base.Channel.FindVehicle(request);
        }
        
        /// <summary>
        /// Same shape as FindGroups, but the result is an AcsVehicleSearched array taken from
        /// FindVehicleResult.
        /// </summary>
        public AcsVehicleSearched[] FindVehicle(string name, VehicleTypeSearch typeSearch) {
            FindVehicleRequest inValue = new FindVehicleRequest();
            inValue.name = name;
            inValue.typeSearch = typeSearch;
            return ((ILNetworkService)(this)).FindVehicle(inValue).FindVehicleResult;
        }
        
        /// <summary>
        /// Asynchronous explicit member for the vehicle search.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FindVehicleResponse> ILNetworkService.FindVehicleAsync(FindVehicleRequest request) {
            return base.Channel.FindVehicleAsync(request);
        }
        
        /// <summary>
        /// Async overload that returns FindVehicleResponse unchanged for the caller to unwrap.
        /// </summary>
        public System.Threading.Tasks.Task<FindVehicleResponse> FindVehicleAsync(string name, VehicleTypeSearch typeSearch) {
            FindVehicleRequest inValue = new FindVehicleRequest();
            inValue.name = name;
            inValue.typeSearch = typeSearch;
            return ((ILNetworkService)(this)).FindVehicleAsync(inValue);
        }
        
        /// <summary>
        /// Explicit synchronous member that forwards an argument-free request for unresolved photo
        /// bank details.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetUnResolvedPhotoBankDetailsResponse ILNetworkService.GetUnResolvedPhotoBankDetails(GetUnResolvedPhotoBankDetailsRequest request) {
            return base.Channel.GetUnResolvedPhotoBankDetails(request);
        }
        
        /// <summary>
        /// Even with no arguments, a request object is still created, because the explicit layer
        /// and the channel operation take a request message. The PhotoBankShort array comes from
        /// the response's result member.
        /// </summary>
        public PhotoBankShort[] GetUnResolvedPhotoBankDetails() {
            GetUnResolvedPhotoBankDetailsRequest inValue = new GetUnResolvedPhotoBankDetailsRequest();
            return ((ILNetworkService)(this)).GetUnResolvedPhotoBankDetails(inValue).GetUnResolvedPhotoBankDetailsResult;
        }
        
        /// <summary>
        /// Asynchronous explicit member for the unresolved photo bank query.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetUnResolvedPhotoBankDetailsResponse> ILNetworkService.GetUnResolvedPhotoBankDetailsAsync(GetUnResolvedPhotoBankDetailsRequest request) {
            return base.Channel.GetUnResolvedPhotoBankDetailsAsync(request);
        }
        
        /// <summary>
        /// Creates the empty request and returns the pending response; the caller unwraps
        /// GetUnResolvedPhotoBankDetailsResult after awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<GetUnResolvedPhotoBankDetailsResponse> GetUnResolvedPhotoBankDetailsAsync() {
            GetUnResolvedPhotoBankDetailsRequest inValue = new GetUnResolvedPhotoBankDetailsRequest();
            return ((ILNetworkService)(this)).GetUnResolvedPhotoBankDetailsAsync(inValue);
        }
        
        /// <summary>
        /// Explicit synchronous member that fetches one photo bank entry through a GetPhotoRequest.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetPhotoResponse ILNetworkService.GetPhoto(GetPhotoRequest request) {
            return base.Channel.GetPhoto(request);
        }
        
        /// <summary>
        /// Takes the entity id, for example one read from a PhotoBankShort entry, and returns the
        /// PhotoBank from GetPhotoResult. The id is sent without checks.
        /// </summary>
        public PhotoBank GetPhoto(long idPhotoBankEntity) {
            GetPhotoRequest inValue = new GetPhotoRequest();
            inValue.idPhotoBankEntity = idPhotoBankEntity;
            return ((ILNetworkService)(this)).GetPhoto(inValue).GetPhotoResult;
        }
        
        /// <summary>
        /// Asynchronous explicit member for fetching one photo bank entry.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetPhotoResponse> ILNetworkService.GetPhotoAsync(GetPhotoRequest request) {
            return base.Channel.GetPhotoAsync(request);
        }
        
        /// <summary>
        /// Async overload that returns GetPhotoResponse; the PhotoBank is read from its result
        /// member after awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<GetPhotoResponse> GetPhotoAsync(long idPhotoBankEntity) {
            GetPhotoRequest inValue = new GetPhotoRequest();
            inValue.idPhotoBankEntity = idPhotoBankEntity;
            return ((ILNetworkService)(this)).GetPhotoAsync(inValue);
        }
        
        /// <summary>
        /// Unlike the surrounding operations, this one has no request wrapper and no explicit
        /// layer: the long id goes straight to the channel method. It returns nothing, so the only
        /// sign of failure is an exception thrown by the channel.
        /// </summary>
        public void ResolvePhotoBankEntity(long idPhotoBankEntity) {
            base.Channel.ResolvePhotoBankEntity(idPhotoBankEntity);
        }
        
        /// <summary>
        /// Returns the channel's plain Task directly. Awaiting it only tells completion or failure,
        /// and there is no response object to unwrap.
        /// </summary>
        public System.Threading.Tasks.Task ResolvePhotoBankEntityAsync(long idPhotoBankEntity) {
            return base.Channel.ResolvePhotoBankEntityAsync(idPhotoBankEntity);
        }
        
        /// <summary>
        /// Explicit synchronous member for fetching vehicles by group, forwarding a request holding
        /// a group id array and a flag.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAcsVehiclesByGroupResponse ILNetworkService.GetAcsVehiclesByGroup(GetAcsVehiclesByGroupRequest request) {
            return base.Channel.GetAcsVehiclesByGroup(request);
        }
        
        /// <summary>
        /// The caller's groupIds array is stored in the request by reference and is not copied or
        /// filtered here, so a null or empty array is sent as it is. The AcsVehicle array comes
        /// from GetAcsVehiclesByGroupResult.
        /// </summary>
        public AcsVehicle[] GetAcsVehiclesByGroup(string[] groupIds, bool isShowRemoved) {
            GetAcsVehiclesByGroupRequest inValue = new GetAcsVehiclesByGroupRequest();
            inValue.groupIds = groupIds;
            inValue.isShowRemoved = isShowRemoved;
            return ((ILNetworkService)(this)).GetAcsVehiclesByGroup(inValue).GetAcsVehiclesByGroupResult;
        }
        
        /// <summary>
        /// Asynchronous explicit member for the vehicles-by-group query.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAcsVehiclesByGroupResponse> ILNetworkService.GetAcsVehiclesByGroupAsync(GetAcsVehiclesByGroupRequest request) {
            return base.Channel.GetAcsVehiclesByGroupAsync(request);
        }
        
        /// <summary>
        /// Async overload; because the request keeps a reference to groupIds, the array should not
        /// be changed until the returned Task has completed.
        /// </summary>
        public System.Threading.Tasks.Task<GetAcsVehiclesByGroupResponse> GetAcsVehiclesByGroupAsync(string[] groupIds, bool isShowRemoved) {
            GetAcsVehiclesByGroupRequest inValue = new GetAcsVehiclesByGroupRequest();
            inValue.groupIds = groupIds;
            inValue.isShowRemoved = isShowRemoved;
            return ((ILNetworkService)(this)).GetAcsVehiclesByGroupAsync(inValue);
        }
        
        /// <summary>
        /// Explicit synchronous member for the vehicle id query by groups.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAcsVehiclesGuidsByGroupsResponse ILNetworkService.GetAcsVehiclesGuidsByGroups(GetAcsVehiclesGuidsByGroupsRequest request) {
            return base.Channel.GetAcsVehiclesGuidsByGroups(request);
        }
        
        /// <summary>
        /// Takes the same two inputs as GetAcsVehiclesByGroup, but its result is a string array
        /// read from GetAcsVehiclesGuidsByGroupsResult rather than AcsVehicle objects.
        /// </summary>
        public string[] GetAcsVehiclesGuidsByGroups(string[] groupIds, bool isShowRemoved) {
            GetAcsVehiclesGuidsByGroupsRequest inValue = new GetAcsVehiclesGuidsByGroupsRequest();
            inValue.groupIds = groupIds;
            inValue.isShowRemoved = isShowRemoved;
            return ((ILNetworkService)(this)).GetAcsVehiclesGuidsByGroups(inValue).GetAcsVehiclesGuidsByGroupsResult;
        }
        
        /// <summary>
        /// Asynchronous explicit member for the vehicle id query.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAcsVehiclesGuidsByGroupsResponse> ILNetworkService.GetAcsVehiclesGuidsByGroupsAsync(GetAcsVehiclesGuidsByGroupsRequest request) {
            return base.Channel.GetAcsVehiclesGuidsByGroupsAsync(request);
        }
        
        /// <summary>
        /// Async overload that returns the response wrapper holding the string array.
        /// </summary>
        public System.Threading.Tasks.Task<GetAcsVehiclesGuidsByGroupsResponse> GetAcsVehiclesGuidsByGroupsAsync(string[] groupIds, bool isShowRemoved) {
            GetAcsVehiclesGuidsByGroupsRequest inValue = new GetAcsVehiclesGuidsByGroupsRequest();
            inValue.groupIds = groupIds;
            inValue.isShowRemoved = isShowRemoved;
            return ((ILNetworkService)(this)).GetAcsVehiclesGuidsByGroupsAsync(inValue);
        }
        
        /// <summary>
        /// Explicit synchronous member for fetching a single vehicle by id.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAcsVehicleResponse ILNetworkService.GetAcsVehicle(GetAcsVehicleRequest request) {
            return base.Channel.GetAcsVehicle(request);
        }
        
        /// <summary>
        /// Sends the string id with the includeRemoved flag and returns the single AcsVehicle from
        /// GetAcsVehicleResult. The id is not checked for null or empty on this side.
        /// </summary>
        public AcsVehicle GetAcsVehicle(string id, bool includeRemoved) {
            GetAcsVehicleRequest inValue = new GetAcsVehicleRequest();
            inValue.id = id;
            inValue.includeRemoved = includeRemoved;
            return ((ILNetworkService)(this)).GetAcsVehicle(inValue).GetAcsVehicleResult;
        }
        
        /// <summary>
        /// Asynchronous explicit member for the single vehicle lookup.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAcsVehicleResponse> ILNetworkService.GetAcsVehicleAsync(GetAcsVehicleRequest request) {
            return base.Channel.GetAcsVehicleAsync(request);
        }
        
        /// <summary>
        /// Async overload; after awaiting, the vehicle is read from the response's result member.
        /// </summary>
        public System.Threading.Tasks.Task<GetAcsVehicleResponse> GetAcsVehicleAsync(string id, bool includeRemoved) {
            GetAcsVehicleRequest inValue = new GetAcsVehicleRequest();
            inValue.id = id;
            inValue.includeRemoved = includeRemoved;
            return ((ILNetworkService)(this)).GetAcsVehicleAsync(inValue);
        }
        
        /// <summary>
        /// Explicit synchronous member for the time table of a work schedule.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetWorkTimeTableResponse ILNetworkService.GetWorkTimeTable(GetWorkTimeTableRequest request) {
            return base.Channel.GetWorkTimeTable(request);
        }
        
        /// <summary>
        /// filterDateTime is copied into the request unchanged, and nothing here converts it to UTC
        /// or local time, so its Kind is whatever the caller supplied. The result is a
        /// WorkTimetableSlimInfo array.
        /// </summary>
        public WorkTimetableSlimInfo[] GetWorkTimeTable(string workScheduleId, System.DateTime filterDateTime) {
            GetWorkTimeTableRequest inValue = new GetWorkTimeTableRequest();
            inValue.workScheduleId = workScheduleId;
            inValue.filterDateTime = filterDateTime;
            return ((ILNetworkService)(this)).GetWorkTimeTable(inValue).GetWorkTimeTableResult;
        }
        
        /// <summary>
        /// Asynchronous explicit member for the schedule time table.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetWorkTimeTableResponse> ILNetworkService.GetWorkTimeTableAsync(GetWorkTimeTableRequest request) {
            return base.Channel.GetWorkTimeTableAsync(request);
        }
        
        /// <summary>
        /// Async overload that returns GetWorkTimeTableResponse for the caller to unwrap.
        /// </summary>
        public System.Threading.Tasks.Task<GetWorkTimeTableResponse> GetWorkTimeTableAsync(string workScheduleId, System.DateTime filterDateTime) {
            GetWorkTimeTableRequest inValue = new GetWorkTimeTableRequest();
            inValue.workScheduleId = workScheduleId;
            inValue.filterDateTime = filterDateTime;
            return ((ILNetworkService)(this)).GetWorkTimeTableAsync(inValue);
        }
        
        /// <summary>
        /// Explicit synchronous member for an employee's time table.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetEmployeeTimeTableResponse ILNetworkService.GetEmployeeTimeTable(GetEmployeeTimeTableRequest request) {
            return base.Channel.GetEmployeeTimeTable(request);
        }
        
        /// <summary>
        /// Returns the same WorkTimetableSlimInfo array type as GetWorkTimeTable, but the request
        /// is keyed by employeeId instead of a work schedule id; the date is passed through
        /// untouched.
        /// </summary>
        public WorkTimetableSlimInfo[] GetEmployeeTimeTable(string employeeId, System.DateTime filterDateTime) {
            GetEmployeeTimeTableRequest inValue = new GetEmployeeTimeTableRequest();
            inValue.employeeId = employeeId;
            inValue.filterDateTime = filterDateTime;
            return ((ILNetworkService)(this)).GetEmployeeTimeTable(inValue).GetEmployeeTimeTableResult;
        }
        
        /// <summary>
        /// Asynchronous explicit member for the employee time table.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetEmployeeTimeTableResponse> ILNetworkService.GetEmployeeTimeTableAsync(GetEmployeeTimeTableRequest request) {
            return base.Channel.GetEmployeeTimeTableAsync(request);
        }
        
        /// <summary>
        /// Async overload; the array is read from GetEmployeeTimeTableResult after awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<GetEmployeeTimeTableResponse> GetEmployeeTimeTableAsync(string employeeId, System.DateTime filterDateTime) {
            GetEmployeeTimeTableRequest inValue = new GetEmployeeTimeTableRequest();
            inValue.employeeId = employeeId;
            inValue.filterDateTime = filterDateTime;
            return ((ILNetworkService)(this)).GetEmployeeTimeTableAsync(inValue);
        }
        
        /// <summary>
        /// Explicit synchronous member for the day type list, using an argument-free request.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetDayTypesSlimInfoResponse ILNetworkService.GetDayTypesSlimInfo(GetDayTypesSlimInfoRequest request) {
            return base.Channel.GetDayTypesSlimInfo(request);
        }
        
        /// <summary>
        /// Sends an empty request and returns the DayTypeSlimInfo array from the response.
        /// </summary>
        public DayTypeSlimInfo[] GetDayTypesSlimInfo() {
            GetDayTypesSlimInfoRequest inValue = new GetDayTypesSlimInfoRequest();
            return ((ILNetworkService)(this)).GetDayTypesSlimInfo(inValue).GetDayTypesSlimInfoResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetDayTypesSlimInfoResponse> ILNetworkService.GetDayTypesSlimInfoAsync(GetDayTypesSlimInfoRequest request) {
            return base.Channel.GetDayTypesSlimInfoAsync(request);
        }
        
        /// <summary>
        /// Async overload that sends the empty request and returns the whole response.
        /// </summary>
        public System.Threading.Tasks.Task<GetDayTypesSlimInfoResponse> GetDayTypesSlimInfoAsync() {
            GetDayTypesSlimInfoRequest inValue = new GetDayTypesSlimInfoRequest();
            return ((ILNetworkService)(this)).GetDayTypesSlimInfoAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetWorkSchedulesSlimInfoResponse ILNetworkService.GetWorkSchedulesSlimInfo(GetWorkSchedulesSlimInfoRequest request) {
            return base.Channel.GetWorkSchedulesSlimInfo(request);
        }
        
        /// <summary>
        /// Sends an empty request and returns the WorkScheduleSlimInfo array. Its entries are
        /// candidates for the workScheduleId argument of GetWorkTimeTable only if the service uses
        /// the same ids, which nothing in this file enforces.
        /// </summary>
        public WorkScheduleSlimInfo[] GetWorkSchedulesSlimInfo() {
            GetWorkSchedulesSlimInfoRequest inValue = new GetWorkSchedulesSlimInfoRequest();
            return ((ILNetworkService)(this)).GetWorkSchedulesSlimInfo(inValue).GetWorkSchedulesSlimInfoResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetWorkSchedulesSlimInfoResponse> ILNetworkService.GetWorkSchedulesSlimInfoAsync(GetWorkSchedulesSlimInfoRequest request) {
            return base.Channel.GetWorkSchedulesSlimInfoAsync(request);
        }
        
        /// <summary>
        /// Async overload returning GetWorkSchedulesSlimInfoResponse unchanged.
        /// </summary>
        public System.Threading.Tasks.Task<GetWorkSchedulesSlimInfoResponse> GetWorkSchedulesSlimInfoAsync() {
            GetWorkSchedulesSlimInfoRequest inValue = new GetWorkSchedulesSlimInfoRequest();
            return ((ILNetworkService)(this)).GetWorkSchedulesSlimInfoAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetWorkZonesSlimInfoResponse ILNetworkService.GetWorkZonesSlimInfo(GetWorkZonesSlimInfoRequest request) {
            return base.Channel.GetWorkZonesSlimInfo(request);
        }
        
        /// <summary>
        /// Sends an empty request and returns the WorkZoneSlimInfo array from the response.
        /// </summary>
        public WorkZoneSlimInfo[] GetWorkZonesSlimInfo() {
            GetWorkZonesSlimInfoRequest inValue = new GetWorkZonesSlimInfoRequest();
            return ((ILNetworkService)(this)).GetWorkZonesSlimInfo(inValue).GetWorkZonesSlimInfoResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetWorkZonesSlimInfoResponse> ILNetworkService.GetWorkZonesSlimInfoAsync(GetWorkZonesSlimInfoRequest request) {
            return base.Channel.GetWorkZonesSlimInfoAsync(request);
        }
        
        /// <summary>
        /// Async overload for the work zone list; unwrap GetWorkZonesSlimInfoResult after awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<GetWorkZonesSlimInfoResponse> GetWorkZonesSlimInfoAsync() {
            GetWorkZonesSlimInfoRequest inValue = new GetWorkZonesSlimInfoRequest();
            return ((ILNetworkService)(this)).GetWorkZonesSlimInfoAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetWorkZonesAccessPointsResponse ILNetworkService.GetWorkZonesAccessPoints(GetWorkZonesAccessPointsRequest request) {
            return base.Channel.GetWorkZonesAccessPoints(request);
        }
        
        /// <summary>
        /// Sends a single workZoneId and returns the WorkZonesAccessPointSlimInfo array from the
        /// response; the id is not validated here.
        /// </summary>
        public WorkZonesAccessPointSlimInfo[] GetWorkZonesAccessPoints(string workZoneId) {
            GetWorkZonesAccessPointsRequest inValue = new GetWorkZonesAccessPointsRequest();
            inValue.workZoneId = workZoneId;
            return ((ILNetworkService)(this)).GetWorkZonesAccessPoints(inValue).GetWorkZonesAccessPointsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetWorkZonesAccessPointsResponse> ILNetworkService.GetWorkZonesAccessPointsAsync(GetWorkZonesAccessPointsRequest request) {
            return base.Channel.GetWorkZonesAccessPointsAsync(request);
        }
        
        /// <summary>
        /// Async overload for the access point query, returning the response wrapper.
        /// </summary>
        public System.Threading.Tasks.Task<GetWorkZonesAccessPointsResponse> GetWorkZonesAccessPointsAsync(string workZoneId) {
            GetWorkZonesAccessPointsRequest inValue = new GetWorkZonesAccessPointsRequest();
            inValue.workZoneId = workZoneId;
            return ((ILNetworkService)(this)).GetWorkZonesAccessPointsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAcsBoxAccessElementsResponse ILNetworkService.GetAcsBoxAccessElements(GetAcsBoxAccessElementsRequest request) {
            return base.Channel.GetAcsBoxAccessElements(request);
        }
        
        /// <summary>
        /// Sends one boxAccessLevelId and returns the AcsBoxAccessLevelElementSlimInfo array from
        /// GetAcsBoxAccessElementsResult.
        /// </summary>
        public AcsBoxAccessLevelElementSlimInfo[] GetAcsBoxAccessElements(string boxAccessLevelId) {
            GetAcsBoxAccessElementsRequest inValue = new GetAcsBoxAccessElementsRequest();
            inValue.boxAccessLevelId = boxAccessLevelId;
            return ((ILNetworkService)(this)).GetAcsBoxAccessElements(inValue).GetAcsBoxAccessElementsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAcsBoxAccessElementsResponse> ILNetworkService.GetAcsBoxAccessElementsAsync(GetAcsBoxAccessElementsRequest request) {
            return base.Channel.GetAcsBoxAccessElementsAsync(request);
        }
        
        /// <summary>
        /// Async overload for the box access element query, returning the response wrapper.
        /// </summary>
        public System.Threading.Tasks.Task<GetAcsBoxAccessElementsResponse> GetAcsBoxAccessElementsAsync(string boxAccessLevelId) {
            GetAcsBoxAccessElementsRequest inValue = new GetAcsBoxAccessElementsRequest();
            inValue.boxAccessLevelId = boxAccessLevelId;
            return ((ILNetworkService)(this)).GetAcsBoxAccessElementsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAcsBoxAccessLevelsSlimInfoResponse ILNetworkService.GetAcsBoxAccessLevelsSlimInfo(GetAcsBoxAccessLevelsSlimInfoRequest request) {
            return base.Channel.GetAcsBoxAccessLevelsSlimInfo(request);
        }
        
        /// <summary>
        /// Sends an empty request and returns the AcsBoxAccessLevelSlimInfo array from the
        /// response.
        /// </summary>
        public AcsBoxAccessLevelSlimInfo[] GetAcsBoxAccessLevelsSlimInfo() {
            GetAcsBoxAccessLevelsSlimInfoRequest inValue = new GetAcsBoxAccessLevelsSlimInfoRequest();
            return ((ILNetworkService)(this)).GetAcsBoxAccessLevelsSlimInfo(inValue).GetAcsBoxAccessLevelsSlimInfoResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAcsBoxAccessLevelsSlimInfoResponse> ILNetworkService.GetAcsBoxAccessLevelsSlimInfoAsync(GetAcsBoxAccessLevelsSlimInfoRequest request) {
            return base.Channel.GetAcsBoxAccessLevelsSlimInfoAsync(request);
        }
        
        /// <summary>
        /// Async overload for the box access level list.
        /// </summary>
        public System.Threading.Tasks.Task<GetAcsBoxAccessLevelsSlimInfoResponse> GetAcsBoxAccessLevelsSlimInfoAsync() {
            GetAcsBoxAccessLevelsSlimInfoRequest inValue = new GetAcsBoxAccessLevelsSlimInfoRequest();
            return ((ILNetworkService)(this)).GetAcsBoxAccessLevelsSlimInfoAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAcsAccessLevelsSlimInfoResponse ILNetworkService.GetAcsAccessLevelsSlimInfo(GetAcsAccessLevelsSlimInfoRequest request) {
            return base.Channel.GetAcsAccessLevelsSlimInfo(request);
        }
        
        /// <summary>
        /// Sends an empty request and returns the AcsAccessLevelSlimInfo array from
        /// GetAcsAccessLevelsSlimInfoResult.
        /// </summary>
        public AcsAccessLevelSlimInfo[] GetAcsAccessLevelsSlimInfo() {
            GetAcsAccessLevelsSlimInfoRequest inValue = new GetAcsAccessLevelsSlimInfoRequest();
            return ((ILNetworkService)(this)).GetAcsAccessLevelsSlimInfo(inValue).GetAcsAccessLevelsSlimInfoResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAcsAccessLevelsSlimInfoResponse> ILNetworkService.GetAcsAccessLevelsSlimInfoAsync(GetAcsAccessLevelsSlimInfoRequest request) {
            return base.Channel.GetAcsAccessLevelsSlimInfoAsync(request);
        }
        
        /// <summary>
        /// Async overload for the access level list, returning the response unchanged.
        /// </summary>
        public System.Threading.Tasks.Task<GetAcsAccessLevelsSlimInfoResponse> GetAcsAccessLevelsSlimInfoAsync() {
            GetAcsAccessLevelsSlimInfoRequest inValue = new GetAcsAccessLevelsSlimInfoRequest();
            return ((ILNetworkService)(this)).GetAcsAccessLevelsSlimInfoAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAlcoGroupsSlimInfoResponse ILNetworkService.GetAlcoGroupsSlimInfo(GetAlcoGroupsSlimInfoRequest request) {
            return base.Channel.GetAlcoGroupsSlimInfo(request);
        }

        /// <summary>
        /// Sends an empty request and returns the AcsAlcoGroupSlimInfo array from the response's
        /// result member.
        /// </summary>
        public AcsAlcoGroupSlimInfo[] GetAlcoGroupsSlimInfo() {
            GetAlcoGroupsSlimInfoRequest inValue = new GetAlcoGroupsSlimInfoRequest();
            return ((ILNetworkService)(this)).GetAlcoGroupsSlimInfo(inValue).GetAlcoGroupsSlimInfoResult;
        }
        
        /// <summary>
        /// Explicit asynchronous member. To use it, a caller goes through an ILNetworkService
        /// reference, supplies a GetAlcoGroupsSlimInfoRequest, and reads
        /// GetAlcoGroupsSlimInfoResult from the awaited response.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAlcoGroupsSlimInfoResponse> ILNetworkService.GetAlcoGroupsSlimInfoAsync(GetAlcoGroupsSlimInfoRequest request) {
            return base.Channel.GetAlcoGroupsSlimInfoAsync(request);
        }
    }
}
