/*
 * Turns plain-argument calls into request messages for the ILNetworkService contract and sends
 * them over the WCF channel that ClientBase holds. An operation appears as up to four members: an
 * explicit interface member that hands a request message to base.Channel, a public synchronous
 * wrapper, and the matching pair for the Task-based asynchronous form. The synchronous wrapper
 * copies its arguments into a fresh request object and returns only the Result member of the
 * response. The public wrappers reach the explicit members by casting this to ILNetworkService, so
 * every call ends in base.Channel. No state is kept between calls beyond the channel owned by
 * ClientBase, and each call builds its own request object.
 */
namespace CalraTec {
    using System.ServiceModel;
    
    
    public partial class LNetworkServiceClient : System.ServiceModel.ClientBase<CalraTec.ILNetworkService>, CalraTec.ILNetworkService {
        
        /// <summary>
        /// The operation takes no arguments, so this builds an empty GetAlcoGroupsSlimInfoRequest
        /// and returns the task of the whole response. The caller reads the result member from that
        /// response after awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetAlcoGroupsSlimInfoResponse> GetAlcoGroupsSlimInfoAsync() {
            CalraTec.GetAlcoGroupsSlimInfoRequest inValue = new CalraTec.GetAlcoGroupsSlimInfoRequest();
            // The cast routes the call to the interface member that takes the request message. An
            // explicit interface implementation cannot be called through a class-typed reference,
            // so without the cast this line would not compile.
            return ((CalraTec.ILNetworkService)(this)).GetAlcoGroupsSlimInfoAsync(inValue);
        }

        /// <summary>
        /// The Advanced browsable state hides this member from default IntelliSense listings. It is
        /// still the form that talks to the channel, and the public string overload below depends
        /// on it.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetEmployeePostionsForAlcoGroupResponse CalraTec.ILNetworkService.GetEmployeePostionsForAlcoGroup(CalraTec.GetEmployeePostionsForAlcoGroupRequest request) {
            // base.Channel is the proxy that ClientBase creates for the contract. A service fault
            // or transport failure surfaces here as a WCF exception and passes unhandled to the
            // caller, because nothing in this class catches it.
            return base.Channel.GetEmployeePostionsForAlcoGroup(request);
        }
        
        /// <summary>
        /// Example: GetEmployeePostionsForAlcoGroup("g1") sets groupID to "g1", sends the request
        /// and returns the response's GetEmployeePostionsForAlcoGroupResult array as it came.
        /// groupID is not checked for null or empty before sending.
        /// </summary>
        public CalraTec.EmployeePositionSlimInfo[] GetEmployeePostionsForAlcoGroup(string groupID) {
            CalraTec.GetEmployeePostionsForAlcoGroupRequest inValue = new CalraTec.GetEmployeePostionsForAlcoGroupRequest();
            inValue.groupID = groupID;
            // Unwrapping happens on this synchronous path, so a caller of this overload sees only
            // the EmployeePositionSlimInfo array and never the response wrapper type.
            return ((CalraTec.ILNetworkService)(this)).GetEmployeePostionsForAlcoGroup(inValue).GetEmployeePostionsForAlcoGroupResult;
        }
        
        /// <summary>
        /// This is the async counterpart of the message-level member. It returns the channel's task
        /// without awaiting it, so completion and any failure are observed by whoever awaits the
        /// task.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetEmployeePostionsForAlcoGroupResponse> CalraTec.ILNetworkService.GetEmployeePostionsForAlcoGroupAsync(CalraTec.GetEmployeePostionsForAlcoGroupRequest request) {
            return base.Channel.GetEmployeePostionsForAlcoGroupAsync(request);
        }
        
        /// <summary>
        /// Unlike the synchronous overload, this returns the whole response inside the task.
        /// Callers must read GetEmployeePostionsForAlcoGroupResult themselves after awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetEmployeePostionsForAlcoGroupResponse> GetEmployeePostionsForAlcoGroupAsync(string groupID) {
            CalraTec.GetEmployeePostionsForAlcoGroupRequest inValue = new CalraTec.GetEmployeePostionsForAlcoGroupRequest();
            inValue.groupID = groupID;
            // The cast reaches the explicit async member, which forwards to the channel. The task
            // returned there is passed back untouched.
            return ((CalraTec.ILNetworkService)(this)).GetEmployeePostionsForAlcoGroupAsync(inValue);
        }
        
        /// <summary>
        /// This forwards the position-code request unchanged to the channel. The string overload
        /// below is the usual entry point.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetPositionCodesResponse CalraTec.ILNetworkService.GetPositionCodes(CalraTec.GetPositionCodesRequest request) {
            return base.Channel.GetPositionCodes(request);
        }
        
        /// <summary>
        /// alcoGroupId is the request's only field, and the string array from
        /// GetPositionCodesResult is returned. For example, passing "a7" sends alcoGroupId "a7" and
        /// returns the codes array from the response as it came.
        /// </summary>
        public string[] GetPositionCodes(string alcoGroupId) {
            CalraTec.GetPositionCodesRequest inValue = new CalraTec.GetPositionCodesRequest();
            inValue.alcoGroupId = alcoGroupId;
            // Each call allocates its own request object, so concurrent calls on the same client
            // share no request state in this method.
            return ((CalraTec.ILNetworkService)(this)).GetPositionCodes(inValue).GetPositionCodesResult;
        }
        
        /// <summary>
        /// This is the task-based message form for position codes. It passes the caller's request
        /// object to the channel as is.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetPositionCodesResponse> CalraTec.ILNetworkService.GetPositionCodesAsync(CalraTec.GetPositionCodesRequest request) {
            return base.Channel.GetPositionCodesAsync(request);
        }
        
        /// <summary>
        /// This returns a Task of GetPositionCodesResponse, not a string array. Awaiting it gives
        /// the response, whose GetPositionCodesResult holds the codes.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetPositionCodesResponse> GetPositionCodesAsync(string alcoGroupId) {
            CalraTec.GetPositionCodesRequest inValue = new CalraTec.GetPositionCodesRequest();
            inValue.alcoGroupId = alcoGroupId;
            return ((CalraTec.ILNetworkService)(this)).GetPositionCodesAsync(inValue);
        }
        
        /// <summary>
        /// This is the message-level entry for employee groups. Both public overloads for this
        /// operation end in this channel call or its async twin.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetEmployeeGroupsForAlcoGroupResponse CalraTec.ILNetworkService.GetEmployeeGroupsForAlcoGroup(CalraTec.GetEmployeeGroupsForAlcoGroupRequest request) {
            return base.Channel.GetEmployeeGroupsForAlcoGroup(request);
        }
        
        /// <summary>
        /// This has the same shape as GetEmployeePostionsForAlcoGroup: groupID is the sole field.
        /// The unwrapped result, however, is an array of EmployeeGroupForAlcoGroupFull rather than
        /// slim position records.
        /// </summary>
        public CalraTec.EmployeeGroupForAlcoGroupFull[] GetEmployeeGroupsForAlcoGroup(string groupID) {
            CalraTec.GetEmployeeGroupsForAlcoGroupRequest inValue = new CalraTec.GetEmployeeGroupsForAlcoGroupRequest();
            inValue.groupID = groupID;
            return ((CalraTec.ILNetworkService)(this)).GetEmployeeGroupsForAlcoGroup(inValue).GetEmployeeGroupsForAlcoGroupResult;
        }
        
        /// <summary>
        /// This forwards the async employee-group request to the channel and returns its task
        /// without awaiting it.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetEmployeeGroupsForAlcoGroupResponse> CalraTec.ILNetworkService.GetEmployeeGroupsForAlcoGroupAsync(CalraTec.GetEmployeeGroupsForAlcoGroupRequest request) {
            return base.Channel.GetEmployeeGroupsForAlcoGroupAsync(request);
        }
        
        /// <summary>
        /// This returns the task of the full response. Await it and read
        /// GetEmployeeGroupsForAlcoGroupResult to get the array.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetEmployeeGroupsForAlcoGroupResponse> GetEmployeeGroupsForAlcoGroupAsync(string groupID) {
            CalraTec.GetEmployeeGroupsForAlcoGroupRequest inValue = new CalraTec.GetEmployeeGroupsForAlcoGroupRequest();
            inValue.groupID = groupID;
            return ((CalraTec.ILNetworkService)(this)).GetEmployeeGroupsForAlcoGroupAsync(inValue);
        }
        
        /// <summary>
        /// The shown wrappers set no fields on this request type, and this member forwards it to
        /// the channel as is.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetAcsAccessPointDriversResponse CalraTec.ILNetworkService.GetAcsAccessPointDrivers(CalraTec.GetAcsAccessPointDriversRequest request) {
            return base.Channel.GetAcsAccessPointDrivers(request);
        }
        
        /// <summary>
        /// The request has no fields to set, so the wrapper only creates it. It then unwraps
        /// GetAcsAccessPointDriversResult into an AcsAccessPointDriverInfo array.
        /// </summary>
        public CalraTec.AcsAccessPointDriverInfo[] GetAcsAccessPointDrivers() {
            CalraTec.GetAcsAccessPointDriversRequest inValue = new CalraTec.GetAcsAccessPointDriversRequest();
            return ((CalraTec.ILNetworkService)(this)).GetAcsAccessPointDrivers(inValue).GetAcsAccessPointDriversResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetAcsAccessPointDriversResponse> CalraTec.ILNetworkService.GetAcsAccessPointDriversAsync(CalraTec.GetAcsAccessPointDriversRequest request) {
            return base.Channel.GetAcsAccessPointDriversAsync(request);
        }
        
        /// <summary>
        /// This parameterless async form creates an empty request and returns the channel's task of
        /// the full GetAcsAccessPointDriversResponse.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetAcsAccessPointDriversResponse> GetAcsAccessPointDriversAsync() {
            CalraTec.GetAcsAccessPointDriversRequest inValue = new CalraTec.GetAcsAccessPointDriversRequest();
            return ((CalraTec.ILNetworkService)(this)).GetAcsAccessPointDriversAsync(inValue);
        }
        
        /// <summary>
        /// This forwards the access-point request for one access level to the channel unchanged.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetAcsAccessPointsResponse CalraTec.ILNetworkService.GetAcsAccessPoints(CalraTec.GetAcsAccessPointsRequest request) {
            return base.Channel.GetAcsAccessPoints(request);
        }
        
        /// <summary>
        /// accessLevelId is copied into the request unchanged, so a null or unknown ID is passed on
        /// and not rejected here.
        /// </summary>
        public CalraTec.AcsAccessPointSlimInfo[] GetAcsAccessPoints(string accessLevelId) {
            CalraTec.GetAcsAccessPointsRequest inValue = new CalraTec.GetAcsAccessPointsRequest();
            inValue.accessLevelId = accessLevelId;
            // The AcsAccessPointSlimInfo array is taken from GetAcsAccessPointsResult. Whatever
            // that member holds, including null, is what the caller receives.
            return ((CalraTec.ILNetworkService)(this)).GetAcsAccessPoints(inValue).GetAcsAccessPointsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetAcsAccessPointsResponse> CalraTec.ILNetworkService.GetAcsAccessPointsAsync(CalraTec.GetAcsAccessPointsRequest request) {
            return base.Channel.GetAcsAccessPointsAsync(request);
        }
        
        /// <summary>
        /// This fills the same single field as the synchronous form but leaves
        /// GetAcsAccessPointsResult inside the response for the caller to read after awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetAcsAccessPointsResponse> GetAcsAccessPointsAsync(string accessLevelId) {
            CalraTec.GetAcsAccessPointsRequest inValue = new CalraTec.GetAcsAccessPointsRequest();
            inValue.accessLevelId = accessLevelId;
            return ((CalraTec.ILNetworkService)(this)).GetAcsAccessPointsAsync(inValue);
        }
        
        /// <summary>
        /// The member name must match the one declared on ILNetworkService, or this explicit
        /// implementation will not compile. The spelling has to stay exactly as it stands here.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GeFilteredtDriversResponse CalraTec.ILNetworkService.GeFilteredtDrivers(CalraTec.GeFilteredtDriversRequest request) {
            return base.Channel.GeFilteredtDrivers(request);
        }
        
        /// <summary>
        /// This copies five arguments into the request: a search string, a page number and size, an
        /// AccessPointSortType sort key and a SortOrder. No range check is made, so a zero or
        /// negative pageNumber or pageSize reaches the service unchanged.
        /// </summary>
        public CalraTec.AccessPointData GeFilteredtDrivers(string searchString, int pageNumber, int pageSize, CalraTec.AccessPointSortType sortType, CalraTec.SortOrder sortOrder) {
            CalraTec.GeFilteredtDriversRequest inValue = new CalraTec.GeFilteredtDriversRequest();
            inValue.searchString = searchString;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortType = sortType;
            inValue.sortOrder = sortOrder;
            // Unlike the array-returning wrappers above, this returns one AccessPointData object
            // taken from GeFilteredtDriversResult.
            return ((CalraTec.ILNetworkService)(this)).GeFilteredtDrivers(inValue).GeFilteredtDriversResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GeFilteredtDriversResponse> CalraTec.ILNetworkService.GeFilteredtDriversAsync(CalraTec.GeFilteredtDriversRequest request) {
            return base.Channel.GeFilteredtDriversAsync(request);
        }
        
        /// <summary>
        /// This fills the same five fields in the same way as the synchronous form. A field added
        /// to the request should be set in both wrappers so the two stay in step.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GeFilteredtDriversResponse> GeFilteredtDriversAsync(string searchString, int pageNumber, int pageSize, CalraTec.AccessPointSortType sortType, CalraTec.SortOrder sortOrder) {
            CalraTec.GeFilteredtDriversRequest inValue = new CalraTec.GeFilteredtDriversRequest();
            inValue.searchString = searchString;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortType = sortType;
            inValue.sortOrder = sortOrder;
            return ((CalraTec.ILNetworkService)(this)).GeFilteredtDriversAsync(inValue);
        }
        
        /// <summary>
        /// This forwards the driver's work-zone request to the channel. The public overloads below
        /// take the driver ID as a plain string.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetWorkZonesByDriverIDResponse CalraTec.ILNetworkService.GetWorkZonesByDriverID(CalraTec.GetWorkZonesByDriverIDRequest request) {
            return base.Channel.GetWorkZonesByDriverID(request);
        }
        
        /// <summary>
        /// driverID is the only field. The result is unwrapped into a WorkZoneSlimInfo array, with
        /// no paging or sort options at this level.
        /// </summary>
        public CalraTec.WorkZoneSlimInfo[] GetWorkZonesByDriverID(string driverID) {
            CalraTec.GetWorkZonesByDriverIDRequest inValue = new CalraTec.GetWorkZonesByDriverIDRequest();
            inValue.driverID = driverID;
            return ((CalraTec.ILNetworkService)(this)).GetWorkZonesByDriverID(inValue).GetWorkZonesByDriverIDResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetWorkZonesByDriverIDResponse> CalraTec.ILNetworkService.GetWorkZonesByDriverIDAsync(CalraTec.GetWorkZonesByDriverIDRequest request) {
            return base.Channel.GetWorkZonesByDriverIDAsync(request);
        }
        
        /// <summary>
        /// This returns the task of GetWorkZonesByDriverIDResponse. The WorkZoneSlimInfo array is
        /// in GetWorkZonesByDriverIDResult once the task completes.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetWorkZonesByDriverIDResponse> GetWorkZonesByDriverIDAsync(string driverID) {
            CalraTec.GetWorkZonesByDriverIDRequest inValue = new CalraTec.GetWorkZonesByDriverIDRequest();
            inValue.driverID = driverID;
            return ((CalraTec.ILNetworkService)(this)).GetWorkZonesByDriverIDAsync(inValue);
        }
        
        /// <summary>
        /// This is the message-level form of the employee work-zone query. It carries paging, sort
        /// and owner fields set by the wrappers below.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetWorkZonesByEmployeeIDResponse CalraTec.ILNetworkService.GetWorkZonesByEmployeeID(CalraTec.GetWorkZonesByEmployeeIDRequest request) {
            return base.Channel.GetWorkZonesByEmployeeID(request);
        }
        
        /// <summary>
        /// This sets six fields: employeeID, pageNumber, pageSize, a WorkZoneSortedColumn, a
        /// SortOrder and a WorkZonesOwner. The enum values pass through exactly as the caller gave
        /// them.
        /// </summary>
        public CalraTec.WorkZonesData GetWorkZonesByEmployeeID(string employeeID, int pageNumber, int pageSize, CalraTec.WorkZoneSortedColumn sortedColumn, CalraTec.SortOrder sortOrder, CalraTec.WorkZonesOwner workZonesOwner) {
            CalraTec.GetWorkZonesByEmployeeIDRequest inValue = new CalraTec.GetWorkZonesByEmployeeIDRequest();
            inValue.employeeID = employeeID;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            inValue.workZonesOwner = workZonesOwner;
            // The result is a single WorkZonesData object from GetWorkZonesByEmployeeIDResult
            // rather than an array.
            return ((CalraTec.ILNetworkService)(this)).GetWorkZonesByEmployeeID(inValue).GetWorkZonesByEmployeeIDResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetWorkZonesByEmployeeIDResponse> CalraTec.ILNetworkService.GetWorkZonesByEmployeeIDAsync(CalraTec.GetWorkZonesByEmployeeIDRequest request) {
            return base.Channel.GetWorkZonesByEmployeeIDAsync(request);
        }
        
        /// <summary>
        /// This sets the same six fields as the synchronous overload and returns the whole response
        /// inside the task.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetWorkZonesByEmployeeIDResponse> GetWorkZonesByEmployeeIDAsync(string employeeID, int pageNumber, int pageSize, CalraTec.WorkZoneSortedColumn sortedColumn, CalraTec.SortOrder sortOrder, CalraTec.WorkZonesOwner workZonesOwner) {
            CalraTec.GetWorkZonesByEmployeeIDRequest inValue = new CalraTec.GetWorkZonesByEmployeeIDRequest();
            inValue.employeeID = employeeID;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            inValue.workZonesOwner = workZonesOwner;
            return ((CalraTec.ILNetworkService)(this)).GetWorkZonesByEmployeeIDAsync(inValue);
        }
        
        /// <summary>
        /// This is a separate contract operation with its own request and response types. It is not
        /// the plain employee query with an extra default argument.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetWorkZonesByEmployeeIDIncludeRemovedEmployeesResponse CalraTec.ILNetworkService.GetWorkZonesByEmployeeIDIncludeRemovedEmployees(CalraTec.GetWorkZonesByEmployeeIDIncludeRemovedEmployeesRequest request) {
            return base.Channel.GetWorkZonesByEmployeeIDIncludeRemovedEmployees(request);
        }
        
        /// <summary>
        /// This matches GetWorkZonesByEmployeeID except for includeRemovedEmployees. The extra flag
        /// is carried in the distinct request type
        /// GetWorkZonesByEmployeeIDIncludeRemovedEmployeesRequest.
        /// </summary>
        public CalraTec.WorkZonesData GetWorkZonesByEmployeeIDIncludeRemovedEmployees(string employeeID, int pageNumber, int pageSize, CalraTec.WorkZoneSortedColumn sortedColumn, CalraTec.SortOrder sortOrder, CalraTec.WorkZonesOwner workZonesOwner, bool includeRemovedEmployees) {
            CalraTec.GetWorkZonesByEmployeeIDIncludeRemovedEmployeesRequest inValue = new CalraTec.GetWorkZonesByEmployeeIDIncludeRemovedEmployeesRequest();
            inValue.employeeID = employeeID;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            inValue.workZonesOwner = workZonesOwner;
            inValue.includeRemovedEmployees = includeRemovedEmployees;
            // Only GetWorkZonesByEmployeeIDIncludeRemovedEmployeesResult is returned, typed as
            // WorkZonesData, the same as the narrower employee query.
            return ((CalraTec.ILNetworkService)(this)).GetWorkZonesByEmployeeIDIncludeRemovedEmployees(inValue).GetWorkZonesByEmployeeIDIncludeRemovedEmployeesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetWorkZonesByEmployeeIDIncludeRemovedEmployeesResponse> CalraTec.ILNetworkService.GetWorkZonesByEmployeeIDIncludeRemovedEmployeesAsync(CalraTec.GetWorkZonesByEmployeeIDIncludeRemovedEmployeesRequest request) {
            return base.Channel.GetWorkZonesByEmployeeIDIncludeRemovedEmployeesAsync(request);
        }
        
        /// <summary>
        /// This sets all seven fields, including includeRemovedEmployees, and leaves unwrapping to
        /// the caller after awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetWorkZonesByEmployeeIDIncludeRemovedEmployeesResponse> GetWorkZonesByEmployeeIDIncludeRemovedEmployeesAsync(string employeeID, int pageNumber, int pageSize, CalraTec.WorkZoneSortedColumn sortedColumn, CalraTec.SortOrder sortOrder, CalraTec.WorkZonesOwner workZonesOwner, bool includeRemovedEmployees) {
            CalraTec.GetWorkZonesByEmployeeIDIncludeRemovedEmployeesRequest inValue = new CalraTec.GetWorkZonesByEmployeeIDIncludeRemovedEmployeesRequest();
            inValue.employeeID = employeeID;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            inValue.workZonesOwner = workZonesOwner;
            inValue.includeRemovedEmployees = includeRemovedEmployees;
            return ((CalraTec.ILNetworkService)(this)).GetWorkZonesByEmployeeIDIncludeRemovedEmployeesAsync(inValue);
        }
        
        /// <summary>
        /// This forwards the group-based work-zone request to the channel unchanged.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetWorkZonesByEmployeeGroupIDResponse CalraTec.ILNetworkService.GetWorkZonesByEmployeeGroupID(CalraTec.GetWorkZonesByEmployeeGroupIDRequest request) {
            return base.Channel.GetWorkZonesByEmployeeGroupID(request);
        }
        
        /// <summary>
        /// The owner parameter and request field are named workZonessOwner here, not workZonesOwner
        /// as in the employee-based overloads. Code copied between these methods must keep each
        /// name as it stands.
        /// </summary>
        public CalraTec.WorkZonesData GetWorkZonesByEmployeeGroupID(string employeeGroupID, int pageNumber, int pageSize, CalraTec.WorkZoneSortedColumn sortedColumn, CalraTec.SortOrder sortOrder, CalraTec.WorkZonesOwner workZonessOwner) {
            CalraTec.GetWorkZonesByEmployeeGroupIDRequest inValue = new CalraTec.GetWorkZonesByEmployeeGroupIDRequest();
            inValue.employeeGroupID = employeeGroupID;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            // This assignment targets the request's workZonessOwner field. Using workZonesOwner
            // here would not match this request type.
            inValue.workZonessOwner = workZonessOwner;
            return ((CalraTec.ILNetworkService)(this)).GetWorkZonesByEmployeeGroupID(inValue).GetWorkZonesByEmployeeGroupIDResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetWorkZonesByEmployeeGroupIDResponse> CalraTec.ILNetworkService.GetWorkZonesByEmployeeGroupIDAsync(CalraTec.GetWorkZonesByEmployeeGroupIDRequest request) {
            return base.Channel.GetWorkZonesByEmployeeGroupIDAsync(request);
        }
        
        /// <summary>
        /// This mirrors the synchronous group overload field for field, including the
        /// workZonessOwner name, and returns the whole response in the task.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetWorkZonesByEmployeeGroupIDResponse> GetWorkZonesByEmployeeGroupIDAsync(string employeeGroupID, int pageNumber, int pageSize, CalraTec.WorkZoneSortedColumn sortedColumn, CalraTec.SortOrder sortOrder, CalraTec.WorkZonesOwner workZonessOwner) {
            CalraTec.GetWorkZonesByEmployeeGroupIDRequest inValue = new CalraTec.GetWorkZonesByEmployeeGroupIDRequest();
            inValue.employeeGroupID = employeeGroupID;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            inValue.workZonessOwner = workZonessOwner;
            return ((CalraTec.ILNetworkService)(this)).GetWorkZonesByEmployeeGroupIDAsync(inValue);
        }
        
        /// <summary>
        /// This is the message-level form of the employee work-schedule query, forwarded unchanged
        /// to the channel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetWorkSchedulesByEmployeeIDResponse CalraTec.ILNetworkService.GetWorkSchedulesByEmployeeID(CalraTec.GetWorkSchedulesByEmployeeIDRequest request) {
            return base.Channel.GetWorkSchedulesByEmployeeID(request);
        }
        
        /// <summary>
        /// This has the same paging and sort shape as the work-zone calls but uses the
        /// WorkScheduleSortedColumn and WorkSchedulesOwner types and returns WorkSchedulesData.
        /// Those enum types are distinct from their work-zone counterparts.
        /// </summary>
        public CalraTec.WorkSchedulesData GetWorkSchedulesByEmployeeID(string employeeID, int pageNumber, int pageSize, CalraTec.WorkScheduleSortedColumn sortedColumn, CalraTec.SortOrder sortOrder, CalraTec.WorkSchedulesOwner workSchedulesOwner) {
            CalraTec.GetWorkSchedulesByEmployeeIDRequest inValue = new CalraTec.GetWorkSchedulesByEmployeeIDRequest();
            inValue.employeeID = employeeID;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            inValue.workSchedulesOwner = workSchedulesOwner;
            return ((CalraTec.ILNetworkService)(this)).GetWorkSchedulesByEmployeeID(inValue).GetWorkSchedulesByEmployeeIDResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetWorkSchedulesByEmployeeIDResponse> CalraTec.ILNetworkService.GetWorkSchedulesByEmployeeIDAsync(CalraTec.GetWorkSchedulesByEmployeeIDRequest request) {
            return base.Channel.GetWorkSchedulesByEmployeeIDAsync(request);
        }
        
        /// <summary>
        /// This sets the same six fields as the synchronous form. Await the task and read
        /// GetWorkSchedulesByEmployeeIDResult for the schedules.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetWorkSchedulesByEmployeeIDResponse> GetWorkSchedulesByEmployeeIDAsync(string employeeID, int pageNumber, int pageSize, CalraTec.WorkScheduleSortedColumn sortedColumn, CalraTec.SortOrder sortOrder, CalraTec.WorkSchedulesOwner workSchedulesOwner) {
            CalraTec.GetWorkSchedulesByEmployeeIDRequest inValue = new CalraTec.GetWorkSchedulesByEmployeeIDRequest();
            inValue.employeeID = employeeID;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            inValue.workSchedulesOwner = workSchedulesOwner;
            return ((CalraTec.ILNetworkService)(this)).GetWorkSchedulesByEmployeeIDAsync(inValue);
        }
        
        /// <summary>
        /// Like the work-zone variant, this is a separate operation with its own request type,
        /// carrying the extra includeRemovedEmployees flag.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetWorkSchedulesByEmployeeIDIncludeRemovedEmployeesResponse CalraTec.ILNetworkService.GetWorkSchedulesByEmployeeIDIncludeRemovedEmployees(CalraTec.GetWorkSchedulesByEmployeeIDIncludeRemovedEmployeesRequest request) {
            return base.Channel.GetWorkSchedulesByEmployeeIDIncludeRemovedEmployees(request);
        }
        
        /// <summary>
        /// This sets seven fields, the six of GetWorkSchedulesByEmployeeID plus
        /// includeRemovedEmployees, and unwraps a WorkSchedulesData result.
        /// </summary>
        public CalraTec.WorkSchedulesData GetWorkSchedulesByEmployeeIDIncludeRemovedEmployees(string employeeID, int pageNumber, int pageSize, CalraTec.WorkScheduleSortedColumn sortedColumn, CalraTec.SortOrder sortOrder, CalraTec.WorkSchedulesOwner workSchedulesOwner, bool includeRemovedEmployees) {
            CalraTec.GetWorkSchedulesByEmployeeIDIncludeRemovedEmployeesRequest inValue = new CalraTec.GetWorkSchedulesByEmployeeIDIncludeRemovedEmployeesRequest();
            inValue.employeeID = employeeID;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            inValue.workSchedulesOwner = workSchedulesOwner;
            inValue.includeRemovedEmployees = includeRemovedEmployees;
            return ((CalraTec.ILNetworkService)(this)).GetWorkSchedulesByEmployeeIDIncludeRemovedEmployees(inValue).GetWorkSchedulesByEmployeeIDIncludeRemovedEmployeesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetWorkSchedulesByEmployeeIDIncludeRemovedEmployeesResponse> CalraTec.ILNetworkService.GetWorkSchedulesByEmployeeIDIncludeRemovedEmployeesAsync(CalraTec.GetWorkSchedulesByEmployeeIDIncludeRemovedEmployeesRequest request) {
            return base.Channel.GetWorkSchedulesByEmployeeIDIncludeRemovedEmployeesAsync(request);
        }
        
        /// <summary>
        /// This sets the same seven fields as the synchronous overload and returns the full
        /// response for the caller to unwrap.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetWorkSchedulesByEmployeeIDIncludeRemovedEmployeesResponse> GetWorkSchedulesByEmployeeIDIncludeRemovedEmployeesAsync(string employeeID, int pageNumber, int pageSize, CalraTec.WorkScheduleSortedColumn sortedColumn, CalraTec.SortOrder sortOrder, CalraTec.WorkSchedulesOwner workSchedulesOwner, bool includeRemovedEmployees) {
            CalraTec.GetWorkSchedulesByEmployeeIDIncludeRemovedEmployeesRequest inValue = new CalraTec.GetWorkSchedulesByEmployeeIDIncludeRemovedEmployeesRequest();
            inValue.employeeID = employeeID;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            inValue.workSchedulesOwner = workSchedulesOwner;
            inValue.includeRemovedEmployees = includeRemovedEmployees;
            return ((CalraTec.ILNetworkService)(this)).GetWorkSchedulesByEmployeeIDIncludeRemovedEmployeesAsync(inValue);
        }
        
        /// <summary>
        /// This forwards the group-based schedule request to the channel as is.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetWorkSchedulesByEmployeeGroupIDResponse CalraTec.ILNetworkService.GetWorkSchedulesByEmployeeGroupID(CalraTec.GetWorkSchedulesByEmployeeGroupIDRequest request) {
            return base.Channel.GetWorkSchedulesByEmployeeGroupID(request);
        }
        
        /// <summary>
        /// The field here is named workSchedulesOwner, the same as in the employee-based schedule
        /// calls. Only the group work-zone overloads use the other spelling.
        /// </summary>
        public CalraTec.WorkSchedulesData GetWorkSchedulesByEmployeeGroupID(string employeeGroupID, int pageNumber, int pageSize, CalraTec.WorkScheduleSortedColumn sortedColumn, CalraTec.SortOrder sortOrder, CalraTec.WorkSchedulesOwner workSchedulesOwner) {
            CalraTec.GetWorkSchedulesByEmployeeGroupIDRequest inValue = new CalraTec.GetWorkSchedulesByEmployeeGroupIDRequest();
            inValue.employeeGroupID = employeeGroupID;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            inValue.workSchedulesOwner = workSchedulesOwner;
            return ((CalraTec.ILNetworkService)(this)).GetWorkSchedulesByEmployeeGroupID(inValue).GetWorkSchedulesByEmployeeGroupIDResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetWorkSchedulesByEmployeeGroupIDResponse> CalraTec.ILNetworkService.GetWorkSchedulesByEmployeeGroupIDAsync(CalraTec.GetWorkSchedulesByEmployeeGroupIDRequest request) {
            return base.Channel.GetWorkSchedulesByEmployeeGroupIDAsync(request);
        }
        
        /// <summary>
        /// This mirrors the synchronous group schedule overload and returns the task of
        /// GetWorkSchedulesByEmployeeGroupIDResponse.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetWorkSchedulesByEmployeeGroupIDResponse> GetWorkSchedulesByEmployeeGroupIDAsync(string employeeGroupID, int pageNumber, int pageSize, CalraTec.WorkScheduleSortedColumn sortedColumn, CalraTec.SortOrder sortOrder, CalraTec.WorkSchedulesOwner workSchedulesOwner) {
            CalraTec.GetWorkSchedulesByEmployeeGroupIDRequest inValue = new CalraTec.GetWorkSchedulesByEmployeeGroupIDRequest();
            inValue.employeeGroupID = employeeGroupID;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            inValue.workSchedulesOwner = workSchedulesOwner;
            return ((CalraTec.ILNetworkService)(this)).GetWorkSchedulesByEmployeeGroupIDAsync(inValue);
        }
        
        /// <summary>
        /// This is the message-level form of the paged employee query for one AlcoGroup.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetEmployeeForAlcoGroupResponse CalraTec.ILNetworkService.GetEmployeeForAlcoGroup(CalraTec.GetEmployeeForAlcoGroupRequest request) {
            return base.Channel.GetEmployeeForAlcoGroup(request);
        }
        
        /// <summary>
        /// Besides alcoGroupId, paging and sorting, isCountingEmployeesEveryTime is copied straight
        /// into the request. This method does not act on the flag itself.
        /// </summary>
        public CalraTec.EmployeesInfoData GetEmployeeForAlcoGroup(string alcoGroupId, int pageNumber, int pageSize, CalraTec.EmployeeSortedColumn sortedColumn, CalraTec.SortOrder sortOrder, bool isCountingEmployeesEveryTime) {
            CalraTec.GetEmployeeForAlcoGroupRequest inValue = new CalraTec.GetEmployeeForAlcoGroupRequest();
            inValue.alcoGroupId = alcoGroupId;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            inValue.isCountingEmployeesEveryTime = isCountingEmployeesEveryTime;
            // The EmployeesInfoData object in GetEmployeeForAlcoGroupResult is returned as it
            // came.
            return ((CalraTec.ILNetworkService)(this)).GetEmployeeForAlcoGroup(inValue).GetEmployeeForAlcoGroupResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetEmployeeForAlcoGroupResponse> CalraTec.ILNetworkService.GetEmployeeForAlcoGroupAsync(CalraTec.GetEmployeeForAlcoGroupRequest request) {
            return base.Channel.GetEmployeeForAlcoGroupAsync(request);
        }
        
        /// <summary>
        /// This sets the same six fields as the synchronous form and returns the response inside
        /// the task without unwrapping it.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetEmployeeForAlcoGroupResponse> GetEmployeeForAlcoGroupAsync(string alcoGroupId, int pageNumber, int pageSize, CalraTec.EmployeeSortedColumn sortedColumn, CalraTec.SortOrder sortOrder, bool isCountingEmployeesEveryTime) {
            CalraTec.GetEmployeeForAlcoGroupRequest inValue = new CalraTec.GetEmployeeForAlcoGroupRequest();
            inValue.alcoGroupId = alcoGroupId;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            inValue.isCountingEmployeesEveryTime = isCountingEmployeesEveryTime;
            return ((CalraTec.ILNetworkService)(this)).GetEmployeeForAlcoGroupAsync(inValue);
        }
        
        /// <summary>
        /// This forwards the employee page request to the channel unchanged.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetEmployeePageForAlcoGroupResponse CalraTec.ILNetworkService.GetEmployeePageForAlcoGroup(CalraTec.GetEmployeePageForAlcoGroupRequest request) {
            return base.Channel.GetEmployeePageForAlcoGroup(request);
        }
        
        /// <summary>
        /// This is the widest request built in this class, with eight fields. It adds an
        /// EmployeesFilter, an employeeSearchId string and an onlyCount flag to the usual
        /// AlcoGroup, paging and sort values.
        /// </summary>
        public CalraTec.EmployeesInfoData GetEmployeePageForAlcoGroup(string alcoGroupId, int pageNumber, int pageSize, CalraTec.EmployeeSortedColumn sortedColumn, CalraTec.SortOrder sortOrder, CalraTec.EmployeesFilter filter, string employeeSearchId, bool onlyCount) {
            CalraTec.GetEmployeePageForAlcoGroupRequest inValue = new CalraTec.GetEmployeePageForAlcoGroupRequest();
            inValue.alcoGroupId = alcoGroupId;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            inValue.filter = filter;
            inValue.employeeSearchId = employeeSearchId;
            inValue.onlyCount = onlyCount;
            // Whatever onlyCount is, this wrapper returns the EmployeesInfoData from
            // GetEmployeePageForAlcoGroupResult in the same way.
            return ((CalraTec.ILNetworkService)(this)).GetEmployeePageForAlcoGroup(inValue).GetEmployeePageForAlcoGroupResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetEmployeePageForAlcoGroupResponse> CalraTec.ILNetworkService.GetEmployeePageForAlcoGroupAsync(CalraTec.GetEmployeePageForAlcoGroupRequest request) {
            return base.Channel.GetEmployeePageForAlcoGroupAsync(request);
        }
        
        /// <summary>
        /// This sets the same eight fields as the synchronous overload. employeeSearchId and filter
        /// are passed on unchanged, null included.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetEmployeePageForAlcoGroupResponse> GetEmployeePageForAlcoGroupAsync(string alcoGroupId, int pageNumber, int pageSize, CalraTec.EmployeeSortedColumn sortedColumn, CalraTec.SortOrder sortOrder, CalraTec.EmployeesFilter filter, string employeeSearchId, bool onlyCount) {
            CalraTec.GetEmployeePageForAlcoGroupRequest inValue = new CalraTec.GetEmployeePageForAlcoGroupRequest();
            inValue.alcoGroupId = alcoGroupId;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            inValue.filter = filter;
            inValue.employeeSearchId = employeeSearchId;
            inValue.onlyCount = onlyCount;
            return ((CalraTec.ILNetworkService)(this)).GetEmployeePageForAlcoGroupAsync(inValue);
        }
        
        /// <summary>
        /// This forwards the workplace request to the channel. The shown wrappers set no fields on
        /// it.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetWorkplacesResponse CalraTec.ILNetworkService.GetWorkplaces(CalraTec.GetWorkplacesRequest request) {
            return base.Channel.GetWorkplaces(request);
        }
        
        /// <summary>
        /// This creates an empty request and unwraps GetWorkplacesResult into a WorkplaceInfo
        /// array.
        /// </summary>
        public CalraTec.WorkplaceInfo[] GetWorkplaces() {
            CalraTec.GetWorkplacesRequest inValue = new CalraTec.GetWorkplacesRequest();
            return ((CalraTec.ILNetworkService)(this)).GetWorkplaces(inValue).GetWorkplacesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetWorkplacesResponse> CalraTec.ILNetworkService.GetWorkplacesAsync(CalraTec.GetWorkplacesRequest request) {
            return base.Channel.GetWorkplacesAsync(request);
        }
        
        /// <summary>
        /// This parameterless async form returns the task of the full GetWorkplacesResponse. Read
        /// GetWorkplacesResult after awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetWorkplacesResponse> GetWorkplacesAsync() {
            CalraTec.GetWorkplacesRequest inValue = new CalraTec.GetWorkplacesRequest();
            return ((CalraTec.ILNetworkService)(this)).GetWorkplacesAsync(inValue);
        }
        
        /// <summary>
        /// Only the message-level form exists in this class. Callers must cast the client to
        /// ILNetworkService and build a GetMELREMEX_IIDKsRequest themselves.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetMELREMEX_IIDKsResponse CalraTec.ILNetworkService.GetMELREMEX_IIDKs(CalraTec.GetMELREMEX_IIDKsRequest request) {
            // This sends the caller's request object as is and returns the whole response, with no
            // member unwrapped.
            return base.Channel.GetMELREMEX_IIDKs(request);
        }
    }
}
