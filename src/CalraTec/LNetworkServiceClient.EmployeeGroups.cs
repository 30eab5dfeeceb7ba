/*
 * Wraps a remote network service for employee, vehicle, card-type, position and access-group
 * lookups, with one synchronous and one asynchronous form of each call. Each explicit
 * ILNetworkService member hands a request object to the WCF channel supplied by ClientBase and
 * returns the channel's response unchanged. Each public overload takes plain arguments, copies
 * them into a new request object and calls the matching explicit member through an
 * ILNetworkService cast. Synchronous overloads return only the result property of the response,
 * while asynchronous overloads return the whole response task. No state is kept between calls
 * other than the channel that ClientBase holds.
 */
namespace CalraTec
{
    using SyteLin.RusGuard.DAL.Entities.Entity.ACS;
    using System.ComponentModel;
    using System.Threading.Tasks;

    public partial class LNetworkServiceClient : System.ServiceModel.ClientBase<ILNetworkService>, ILNetworkService
    {
        /// <summary>
        /// EditorBrowsable Advanced keeps this request-object form out of default IntelliSense
        /// listings, so callers mostly see the plain-argument overload below. As an explicit
        /// interface implementation, it can only be called through an ILNetworkService reference.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<GetOrganizationForEmployeeResponse> ILNetworkService.GetOrganizationForEmployeeAsync(GetOrganizationForEmployeeRequest request)
        {
            // Pure pass-through: no validation, retry or translation happens here, so any fault or
            // timeout raised by the channel reaches the caller as-is, inside the returned task.
            return this.Channel.GetOrganizationForEmployeeAsync(request);
        }

        /// <summary>
        /// Returns the full response rather than just the result value, so after awaiting, the
        /// caller must read its result property. The employeeId is sent without any null or empty
        /// check.
        /// </summary>
        public Task<GetOrganizationForEmployeeResponse> GetOrganizationForEmployeeAsync(string employeeId)
        {
            GetOrganizationForEmployeeRequest request = new GetOrganizationForEmployeeRequest();
            request.employeeId = employeeId;
            // The cast is required because the request-taking member is an explicit interface
            // implementation. Without it, the call would resolve against the public overloads,
            // none of which accepts a request object, and the code would not compile.
            return ((ILNetworkService)this).GetOrganizationForEmployeeAsync(request);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        GetSubdivisionsForEmployeeResponse ILNetworkService.GetSubdivisionsForEmployee(GetSubdivisionsForEmployeeRequest request)
        {
            // Blocking call: the calling thread waits until the channel returns a response or
            // throws.
            return this.Channel.GetSubdivisionsForEmployee(request);
        }

        /// <summary>
        /// Both identifiers are placed into the request exactly as given. Any meaning of a null
        /// organizationId, such as whether it widens the search, is decided by the service and not
        /// here.
        /// </summary>
        public DictionaryElementInfo[] GetSubdivisionsForEmployee(string employeeId, string organizationId)
        {
            GetSubdivisionsForEmployeeRequest request = new GetSubdivisionsForEmployeeRequest();
            request.employeeId = employeeId;
            request.organizationId = organizationId;
            // Unwraps the array from the response, so the caller never sees the response wrapper.
            // If the channel ever returned a null response, this member access would throw
            // NullReferenceException.
            return ((ILNetworkService)this).GetSubdivisionsForEmployee(request).GetSubdivisionsForEmployeeResult;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<GetSubdivisionsForEmployeeResponse> ILNetworkService.GetSubdivisionsForEmployeeAsync(GetSubdivisionsForEmployeeRequest request)
        {
            return this.Channel.GetSubdivisionsForEmployeeAsync(request);
        }

        /// <summary>
        /// Same request as the synchronous overload above, with the same field assignments. Callers
        /// can switch between the two forms without changing arguments.
        /// </summary>
        public Task<GetSubdivisionsForEmployeeResponse> GetSubdivisionsForEmployeeAsync(string employeeId, string organizationId)
        {
            GetSubdivisionsForEmployeeRequest request = new GetSubdivisionsForEmployeeRequest();
            request.employeeId = employeeId;
            request.organizationId = organizationId;
            return ((ILNetworkService)this).GetSubdivisionsForEmployeeAsync(request);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        GetOrganizationAssignmentsForEmployeeResponse ILNetworkService.GetOrganizationAssignmentsForEmployee(GetOrganizationAssignmentsForEmployeeRequest request)
        {
            return this.Channel.GetOrganizationAssignmentsForEmployee(request);
        }

        /// <summary>
        /// The single argument is sent in the request's vehicleId field, and the returned array
        /// comes from the response's GetOrganizationAssignmentsForEmployeeResult.
        /// </summary>
        public Employee2OrganizationAssignmentFull[] GetOrganizationAssignmentsForEmployee(string vehicleId)
        {
            GetOrganizationAssignmentsForEmployeeRequest request = new GetOrganizationAssignmentsForEmployeeRequest();
            request.vehicleId = vehicleId;
            return ((ILNetworkService)this).GetOrganizationAssignmentsForEmployee(request).GetOrganizationAssignmentsForEmployeeResult;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<GetOrganizationAssignmentsForEmployeeResponse> ILNetworkService.GetOrganizationAssignmentsForEmployeeAsync(GetOrganizationAssignmentsForEmployeeRequest request)
        {
            return this.Channel.GetOrganizationAssignmentsForEmployeeAsync(request);
        }

        /// <summary>
        /// Fills the request exactly as the synchronous form does and returns the response task
        /// without unwrapping it.
        /// </summary>
        public Task<GetOrganizationAssignmentsForEmployeeResponse> GetOrganizationAssignmentsForEmployeeAsync(string vehicleId)
        {
            GetOrganizationAssignmentsForEmployeeRequest request = new GetOrganizationAssignmentsForEmployeeRequest();
            request.vehicleId = vehicleId;
            return ((ILNetworkService)this).GetOrganizationAssignmentsForEmployeeAsync(request);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployeesResponse ILNetworkService.GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployees(GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployeesRequest request)
        {
            return this.Channel.GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployees(request);
        }

        /// <summary>
        /// The includeRemovedEmployees flag travels next to vehicleId. Passing false gives the
        /// service the same vehicleId as the method above, plus an explicit flag value.
        /// </summary>
        public Employee2OrganizationAssignmentFull[] GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployees(string vehicleId, bool includeRemovedEmployees)
        {
            GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployeesRequest request = new GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployeesRequest();
            request.vehicleId = vehicleId;
            request.includeRemovedEmployees = includeRemovedEmployees;
            return ((ILNetworkService)this).GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployees(request).GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployeesResult;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployeesResponse> ILNetworkService.GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployeesAsync(GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployeesRequest request)
        {
            return this.Channel.GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployeesAsync(request);
        }

        /// <summary>
        /// The asynchronous twin of the method above, differing only in returning the response
        /// task.
        /// </summary>
        public Task<GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployeesResponse> GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployeesAsync(string vehicleId, bool includeRemovedEmployees)
        {
            GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployeesRequest request = new GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployeesRequest();
            request.vehicleId = vehicleId;
            request.includeRemovedEmployees = includeRemovedEmployees;
            return ((ILNetworkService)this).GetOrganizationAssignmentsForEmployeeIncludeRemovedEmployeesAsync(request);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        GetOrganizationForVehicleResponse ILNetworkService.GetOrganizationForVehicle(GetOrganizationForVehicleRequest request)
        {
            return this.Channel.GetOrganizationForVehicle(request);
        }

        /// <summary>
        /// Although the result is an array, nothing on the client side limits it to one element.
        /// The client returns whatever the service sends in GetOrganizationForVehicleResult.
        /// </summary>
        public DictionaryElementInfo[] GetOrganizationForVehicle(string vehicleId)
        {
            GetOrganizationForVehicleRequest request = new GetOrganizationForVehicleRequest();
            request.vehicleId = vehicleId;
            return ((ILNetworkService)this).GetOrganizationForVehicle(request).GetOrganizationForVehicleResult;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<GetOrganizationForVehicleResponse> ILNetworkService.GetOrganizationForVehicleAsync(GetOrganizationForVehicleRequest request)
        {
            return this.Channel.GetOrganizationForVehicleAsync(request);
        }

        /// <summary>
        /// Asynchronous form of the organization lookup. Reading the array needs
        /// GetOrganizationForVehicleResult on the awaited response.
        /// </summary>
        public Task<GetOrganizationForVehicleResponse> GetOrganizationForVehicleAsync(string vehicleId)
        {
            GetOrganizationForVehicleRequest request = new GetOrganizationForVehicleRequest();
            request.vehicleId = vehicleId;
            return ((ILNetworkService)this).GetOrganizationForVehicleAsync(request);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        GetSubdivisionsForVehicleResponse ILNetworkService.GetSubdivisionsForVehicle(GetSubdivisionsForVehicleRequest request)
        {
            return this.Channel.GetSubdivisionsForVehicle(request);
        }

        /// <summary>
        /// Mirrors GetSubdivisionsForEmployee but keys on vehicleId. Both arguments go into the
        /// request unchanged.
        /// </summary>
        public DictionaryElementInfo[] GetSubdivisionsForVehicle(string vehicleId, string organizationId)
        {
            GetSubdivisionsForVehicleRequest request = new GetSubdivisionsForVehicleRequest();
            request.vehicleId = vehicleId;
            request.organizationId = organizationId;
            return ((ILNetworkService)this).GetSubdivisionsForVehicle(request).GetSubdivisionsForVehicleResult;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<GetSubdivisionsForVehicleResponse> ILNetworkService.GetSubdivisionsForVehicleAsync(GetSubdivisionsForVehicleRequest request)
        {
            return this.Channel.GetSubdivisionsForVehicleAsync(request);
        }

        /// <summary>
        /// Returns the response task. The subdivision array is in GetSubdivisionsForVehicleResult
        /// once the task completes.
        /// </summary>
        public Task<GetSubdivisionsForVehicleResponse> GetSubdivisionsForVehicleAsync(string vehicleId, string organizationId)
        {
            GetSubdivisionsForVehicleRequest request = new GetSubdivisionsForVehicleRequest();
            request.vehicleId = vehicleId;
            request.organizationId = organizationId;
            return ((ILNetworkService)this).GetSubdivisionsForVehicleAsync(request);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        GetOrganizationAssignmentsForVehicleResponse ILNetworkService.GetOrganizationAssignmentsForVehicle(GetOrganizationAssignmentsForVehicleRequest request)
        {
            return this.Channel.GetOrganizationAssignmentsForVehicle(request);
        }

        /// <summary>
        /// The includeRemoved flag is copied into the request as given. For example,
        /// GetOrganizationAssignmentsForVehicle(id, true) sends includeRemoved = true alongside
        /// vehicleId = id.
        /// </summary>
        public Employee2OrganizationAssignmentFull[] GetOrganizationAssignmentsForVehicle(string vehicleId, bool includeRemoved)
        {
            GetOrganizationAssignmentsForVehicleRequest request = new GetOrganizationAssignmentsForVehicleRequest();
            request.vehicleId = vehicleId;
            request.includeRemoved = includeRemoved;
            return ((ILNetworkService)this).GetOrganizationAssignmentsForVehicle(request).GetOrganizationAssignmentsForVehicleResult;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<GetOrganizationAssignmentsForVehicleResponse> ILNetworkService.GetOrganizationAssignmentsForVehicleAsync(GetOrganizationAssignmentsForVehicleRequest request)
        {
            return this.Channel.GetOrganizationAssignmentsForVehicleAsync(request);
        }

        /// <summary>
        /// Builds the same two-field request as the synchronous form.
        /// </summary>
        public Task<GetOrganizationAssignmentsForVehicleResponse> GetOrganizationAssignmentsForVehicleAsync(string vehicleId, bool includeRemoved)
        {
            GetOrganizationAssignmentsForVehicleRequest request = new GetOrganizationAssignmentsForVehicleRequest();
            request.vehicleId = vehicleId;
            request.includeRemoved = includeRemoved;
            return ((ILNetworkService)this).GetOrganizationAssignmentsForVehicleAsync(request);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        GetCardTypesResponse ILNetworkService.GetCardTypes(GetCardTypesRequest request)
        {
            return this.Channel.GetCardTypes(request);
        }

        /// <summary>
        /// Paging and sorting values are forwarded without range checks. A pageNumber of 0, a
        /// negative pageSize or an out-of-range enum value is sent to the service as-is, and the
        /// service decides how it is handled. Any interpretation, such as whether pages count from
        /// zero or one, is not fixed here.
        /// </summary>
        public CardTypesInfoData GetCardTypes(int pageNumber, int pageSize, CardTypeSortedColumn sortedColumn, SortOrder sortOrder)
        {
            GetCardTypesRequest request = new GetCardTypesRequest();
            request.pageNumber = pageNumber;
            request.pageSize = pageSize;
            request.sortedColumn = sortedColumn;
            request.sortOrder = sortOrder;
            // Returns the CardTypesInfoData object from the response, not an array, so any paging
            // details the service includes arrive together with the rows.
            return ((ILNetworkService)this).GetCardTypes(request).GetCardTypesResult;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<GetCardTypesResponse> ILNetworkService.GetCardTypesAsync(GetCardTypesRequest request)
        {
            return this.Channel.GetCardTypesAsync(request);
        }

        /// <summary>
        /// Four-field request identical to the synchronous form. The awaited response carries the
        /// data in GetCardTypesResult.
        /// </summary>
        public Task<GetCardTypesResponse> GetCardTypesAsync(int pageNumber, int pageSize, CardTypeSortedColumn sortedColumn, SortOrder sortOrder)
        {
            GetCardTypesRequest request = new GetCardTypesRequest();
            request.pageNumber = pageNumber;
            request.pageSize = pageSize;
            request.sortedColumn = sortedColumn;
            request.sortOrder = sortOrder;
            return ((ILNetworkService)this).GetCardTypesAsync(request);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        GetEmployeePositionResponse ILNetworkService.GetEmployeePosition(GetEmployeePositionRequest request)
        {
            return this.Channel.GetEmployeePosition(request);
        }

        /// <summary>
        /// Looks up one position by id and returns the single LEmployeePositionInfo from the
        /// response. A null id is sent unchanged.
        /// </summary>
        public LEmployeePositionInfo GetEmployeePosition(string id)
        {
            GetEmployeePositionRequest request = new GetEmployeePositionRequest();
            request.id = id;
            return ((ILNetworkService)this).GetEmployeePosition(request).GetEmployeePositionResult;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<GetEmployeePositionResponse> ILNetworkService.GetEmployeePositionAsync(GetEmployeePositionRequest request)
        {
            return this.Channel.GetEmployeePositionAsync(request);
        }

        /// <summary>
        /// Asynchronous single-position lookup that returns the response task.
        /// </summary>
        public Task<GetEmployeePositionResponse> GetEmployeePositionAsync(string id)
        {
            GetEmployeePositionRequest request = new GetEmployeePositionRequest();
            request.id = id;
            return ((ILNetworkService)this).GetEmployeePositionAsync(request);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        GetEmployeePositionsResponse ILNetworkService.GetEmployeePositions(GetEmployeePositionsRequest request)
        {
            return this.Channel.GetEmployeePositions(request);
        }

        /// <summary>
        /// Same paging and sorting pattern as GetCardTypes, but with EmployeePositionSortedColumn
        /// as the sort key. All four values pass through unchanged.
        /// </summary>
        public LEmployeePositionsData GetEmployeePositions(int pageNumber, int pageSize, EmployeePositionSortedColumn sortedColumn, SortOrder sortOrder)
        {
            GetEmployeePositionsRequest request = new GetEmployeePositionsRequest();
            request.pageNumber = pageNumber;
            request.pageSize = pageSize;
            request.sortedColumn = sortedColumn;
            request.sortOrder = sortOrder;
            return ((ILNetworkService)this).GetEmployeePositions(request).GetEmployeePositionsResult;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<GetEmployeePositionsResponse> ILNetworkService.GetEmployeePositionsAsync(GetEmployeePositionsRequest request)
        {
            return this.Channel.GetEmployeePositionsAsync(request);
        }

        /// <summary>
        /// Asynchronous paged position listing. The data object is under
        /// GetEmployeePositionsResult.
        /// </summary>
        public Task<GetEmployeePositionsResponse> GetEmployeePositionsAsync(int pageNumber, int pageSize, EmployeePositionSortedColumn sortedColumn, SortOrder sortOrder)
        {
            GetEmployeePositionsRequest request = new GetEmployeePositionsRequest();
            request.pageNumber = pageNumber;
            request.pageSize = pageSize;
            request.sortedColumn = sortedColumn;
            request.sortOrder = sortOrder;
            return ((ILNetworkService)this).GetEmployeePositionsAsync(request);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        GetEmployeePositionsForIncidentResponse ILNetworkService.GetEmployeePositionsForIncident(GetEmployeePositionsForIncidentRequest request)
        {
            return this.Channel.GetEmployeePositionsForIncident(request);
        }

        /// <summary>
        /// Takes the same parameters and returns the same LEmployeePositionsData type as
        /// GetEmployeePositions, but it sends a different request type, so the service runs a
        /// separate operation.
        /// </summary>
        public LEmployeePositionsData GetEmployeePositionsForIncident(int pageNumber, int pageSize, EmployeePositionSortedColumn sortedColumn, SortOrder sortOrder)
        {
            GetEmployeePositionsForIncidentRequest request = new GetEmployeePositionsForIncidentRequest();
            request.pageNumber = pageNumber;
            request.pageSize = pageSize;
            request.sortedColumn = sortedColumn;
            request.sortOrder = sortOrder;
            // The result property name differs from GetEmployeePositions
            // (GetEmployeePositionsForIncidentResult), so these two wrappers cannot share
            // unwrapping code.
            return ((ILNetworkService)this).GetEmployeePositionsForIncident(request).GetEmployeePositionsForIncidentResult;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<GetEmployeePositionsForIncidentResponse> ILNetworkService.GetEmployeePositionsForIncidentAsync(GetEmployeePositionsForIncidentRequest request)
        {
            return this.Channel.GetEmployeePositionsForIncidentAsync(request);
        }

        /// <summary>
        /// Asynchronous incident position listing with the same four pass-through fields.
        /// </summary>
        public Task<GetEmployeePositionsForIncidentResponse> GetEmployeePositionsForIncidentAsync(int pageNumber, int pageSize, EmployeePositionSortedColumn sortedColumn, SortOrder sortOrder)
        {
            GetEmployeePositionsForIncidentRequest request = new GetEmployeePositionsForIncidentRequest();
            request.pageNumber = pageNumber;
            request.pageSize = pageSize;
            request.sortedColumn = sortedColumn;
            request.sortOrder = sortOrder;
            return ((ILNetworkService)this).GetEmployeePositionsForIncidentAsync(request);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        GetAcsEmployeeGroupsFullResponse ILNetworkService.GetAcsEmployeeGroupsFull(GetAcsEmployeeGroupsFullRequest request)
        {
            return this.Channel.GetAcsEmployeeGroupsFull(request);
        }

        /// <summary>
        /// The includeRemoved flag is the only input. The returned AcsEmployeeGroup array is
        /// whatever the service sends for that flag.
        /// </summary>
        public AcsEmployeeGroup[] GetAcsEmployeeGroupsFull(bool includeRemoved)
        {
            GetAcsEmployeeGroupsFullRequest request = new GetAcsEmployeeGroupsFullRequest();
            request.includeRemoved = includeRemoved;
            return ((ILNetworkService)this).GetAcsEmployeeGroupsFull(request).GetAcsEmployeeGroupsFullResult;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<GetAcsEmployeeGroupsFullResponse> ILNetworkService.GetAcsEmployeeGroupsFullAsync(GetAcsEmployeeGroupsFullRequest request)
        {
            return this.Channel.GetAcsEmployeeGroupsFullAsync(request);
        }

        /// <summary>
        /// Asynchronous form. Unlike the two Task.Run members further down, this one uses the
        /// channel's own asynchronous operation.
        /// </summary>
        public Task<GetAcsEmployeeGroupsFullResponse> GetAcsEmployeeGroupsFullAsync(bool includeRemoved)
        {
            GetAcsEmployeeGroupsFullRequest request = new GetAcsEmployeeGroupsFullRequest();
            request.includeRemoved = includeRemoved;
            return ((ILNetworkService)this).GetAcsEmployeeGroupsFullAsync(request);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        GetAcsEmployeeGroupsResponse ILNetworkService.GetAcsEmployeeGroups(GetAcsEmployeeGroupsRequest request)
        {
            return this.Channel.GetAcsEmployeeGroups(request);
        }

        /// <summary>
        /// The request object has no fields set, yet it must still be created, because the channel
        /// operation takes a request parameter.
        /// </summary>
        public AcsEmployeeGroup[] GetAcsEmployeeGroups()
        {
            GetAcsEmployeeGroupsRequest request = new GetAcsEmployeeGroupsRequest();
            return ((ILNetworkService)this).GetAcsEmployeeGroups(request).GetAcsEmployeeGroupsResult;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<GetAcsEmployeeGroupsResponse> ILNetworkService.GetAcsEmployeeGroupsAsync(GetAcsEmployeeGroupsRequest request)
        {
            // Task.Run runs the blocking channel call on a thread-pool thread, so the caller is
            // not blocked while waiting. Any exception from the call surfaces when the returned
            // task is awaited, not at this line. Each call occupies one pool thread for the full
            // round trip.
            return System.Threading.Tasks.Task.Run(() => this.Channel.GetAcsEmployeeGroups(request)); // Mono's WCF runs a Task operation as a synchronous one returning a Task
        }

        /// <summary>
        /// Because the explicit member above wraps the synchronous channel call, awaiting this
        /// method still produces a real network round trip on a pool thread, not on the caller's
        /// thread.
        /// </summary>
        public Task<GetAcsEmployeeGroupsResponse> GetAcsEmployeeGroupsAsync()
        {
            GetAcsEmployeeGroupsRequest request = new GetAcsEmployeeGroupsRequest();
            return ((ILNetworkService)this).GetAcsEmployeeGroupsAsync(request);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        GetViolatorAcsEmployeeGroupResponse ILNetworkService.GetViolatorAcsEmployeeGroup(GetViolatorAcsEmployeeGroupRequest request)
        {
            return this.Channel.GetViolatorAcsEmployeeGroup(request);
        }

        /// <summary>
        /// Returns a single AcsEmployeeGroup, not an array. The empty request means the service
        /// alone chooses which group is returned.
        /// </summary>
        public AcsEmployeeGroup GetViolatorAcsEmployeeGroup()
        {
            GetViolatorAcsEmployeeGroupRequest request = new GetViolatorAcsEmployeeGroupRequest();
            return ((ILNetworkService)this).GetViolatorAcsEmployeeGroup(request).GetViolatorAcsEmployeeGroupResult;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<GetViolatorAcsEmployeeGroupResponse> ILNetworkService.GetViolatorAcsEmployeeGroupAsync(GetViolatorAcsEmployeeGroupRequest request)
        {
            return this.Channel.GetViolatorAcsEmployeeGroupAsync(request);
        }

        /// <summary>
        /// Asynchronous form using the channel's own asynchronous operation, with an empty request.
        /// </summary>
        public Task<GetViolatorAcsEmployeeGroupResponse> GetViolatorAcsEmployeeGroupAsync()
        {
            GetViolatorAcsEmployeeGroupRequest request = new GetViolatorAcsEmployeeGroupRequest();
            return ((ILNetworkService)this).GetViolatorAcsEmployeeGroupAsync(request);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        GetAcsEmployeeGroupsByTagsResponse ILNetworkService.GetAcsEmployeeGroupsByTags(GetAcsEmployeeGroupsByTagsRequest request)
        {
            return this.Channel.GetAcsEmployeeGroupsByTags(request);
        }

        /// <summary>
        /// tagsIds and withoutTags are forwarded together. How an empty or null tag array combines
        /// with withoutTags is decided by the service, because no client-side check exists.
        /// </summary>
        public AcsEmployeeGroup[] GetAcsEmployeeGroupsByTags(string[] tagsIds, bool withoutTags)
        {
            GetAcsEmployeeGroupsByTagsRequest request = new GetAcsEmployeeGroupsByTagsRequest();
            request.tagsIds = tagsIds;
            request.withoutTags = withoutTags;
            return ((ILNetworkService)this).GetAcsEmployeeGroupsByTags(request).GetAcsEmployeeGroupsByTagsResult;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<GetAcsEmployeeGroupsByTagsResponse> ILNetworkService.GetAcsEmployeeGroupsByTagsAsync(GetAcsEmployeeGroupsByTagsRequest request)
        {
            return this.Channel.GetAcsEmployeeGroupsByTagsAsync(request);
        }

        /// <summary>
        /// Same two-field request, returned as a response task.
        /// </summary>
        public Task<GetAcsEmployeeGroupsByTagsResponse> GetAcsEmployeeGroupsByTagsAsync(string[] tagsIds, bool withoutTags)
        {
            GetAcsEmployeeGroupsByTagsRequest request = new GetAcsEmployeeGroupsByTagsRequest();
            request.tagsIds = tagsIds;
            request.withoutTags = withoutTags;
            return ((ILNetworkService)this).GetAcsEmployeeGroupsByTagsAsync(request);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        GetAcsEmployeeGroupResponse ILNetworkService.GetAcsEmployeeGroup(GetAcsEmployeeGroupRequest request)
        {
            return this.Channel.GetAcsEmployeeGroup(request);
        }

        /// <summary>
        /// Fetches one group by id. A null result property would be returned to the caller
        /// unchanged, with no exception raised here.
        /// </summary>
        public AcsEmployeeGroup GetAcsEmployeeGroup(string id)
        {
            GetAcsEmployeeGroupRequest request = new GetAcsEmployeeGroupRequest();
            request.id = id;
            return ((ILNetworkService)this).GetAcsEmployeeGroup(request).GetAcsEmployeeGroupResult;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<GetAcsEmployeeGroupResponse> ILNetworkService.GetAcsEmployeeGroupAsync(GetAcsEmployeeGroupRequest request)
        {
            // Same thread-pool wrapping as GetAcsEmployeeGroupsAsync: the synchronous
            // GetAcsEmployeeGroup channel call runs inside Task.Run, and its faults are carried by
            // the task.
            return System.Threading.Tasks.Task.Run(() => this.Channel.GetAcsEmployeeGroup(request)); // Mono's WCF runs a Task operation as a synchronous one returning a Task
        }

        /// <summary>
        /// Callers await the response and then read GetAcsEmployeeGroupResult to get the group.
        /// </summary>
        public Task<GetAcsEmployeeGroupResponse> GetAcsEmployeeGroupAsync(string id)
        {
            GetAcsEmployeeGroupRequest request = new GetAcsEmployeeGroupRequest();
            request.id = id;
            return ((ILNetworkService)this).GetAcsEmployeeGroupAsync(request);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        GetAcsEmployeeGroupsForReportParametersResponse ILNetworkService.GetAcsEmployeeGroupsForReportParameters(GetAcsEmployeeGroupsForReportParametersRequest request)
        {
            return this.Channel.GetAcsEmployeeGroupsForReportParameters(request);
        }

        /// <summary>
        /// Takes reportId and isShowRemoved and returns AcsEmployeeGroupReportInfo items instead of
        /// full AcsEmployeeGroup objects.
        /// </summary>
        public AcsEmployeeGroupReportInfo[] GetAcsEmployeeGroupsForReportParameters(string reportId, bool isShowRemoved)
        {
            GetAcsEmployeeGroupsForReportParametersRequest request = new GetAcsEmployeeGroupsForReportParametersRequest();
            request.reportId = reportId;
            request.isShowRemoved = isShowRemoved;
            return ((ILNetworkService)this).GetAcsEmployeeGroupsForReportParameters(request).GetAcsEmployeeGroupsForReportParametersResult;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<GetAcsEmployeeGroupsForReportParametersResponse> ILNetworkService.GetAcsEmployeeGroupsForReportParametersAsync(GetAcsEmployeeGroupsForReportParametersRequest request)
        {
            return this.Channel.GetAcsEmployeeGroupsForReportParametersAsync(request);
        }

        /// <summary>
        /// Asynchronous report-parameter lookup that uses the channel's own asynchronous operation.
        /// </summary>
        public Task<GetAcsEmployeeGroupsForReportParametersResponse> GetAcsEmployeeGroupsForReportParametersAsync(string reportId, bool isShowRemoved)
        {
            GetAcsEmployeeGroupsForReportParametersRequest request = new GetAcsEmployeeGroupsForReportParametersRequest();
            request.reportId = reportId;
            request.isShowRemoved = isShowRemoved;
            return ((ILNetworkService)this).GetAcsEmployeeGroupsForReportParametersAsync(request);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        GetAcsEmployeeGroupsForReactionEventResponse ILNetworkService.GetAcsEmployeeGroupsForReactionEvent(GetAcsEmployeeGroupsForReactionEventRequest request)
        {
            return this.Channel.GetAcsEmployeeGroupsForReactionEvent(request);
        }

        /// <summary>
        /// Takes a single reactionEventId and returns AcsEmployeeGroupReactionInfo items. Its
        /// sibling below returns the same element type but is keyed by reactionActiond.
        /// </summary>
        public AcsEmployeeGroupReactionInfo[] GetAcsEmployeeGroupsForReactionEvent(string reactionEventId)
        {
            GetAcsEmployeeGroupsForReactionEventRequest request = new GetAcsEmployeeGroupsForReactionEventRequest();
            request.reactionEventId = reactionEventId;
            return ((ILNetworkService)this).GetAcsEmployeeGroupsForReactionEvent(request).GetAcsEmployeeGroupsForReactionEventResult;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<GetAcsEmployeeGroupsForReactionEventResponse> ILNetworkService.GetAcsEmployeeGroupsForReactionEventAsync(GetAcsEmployeeGroupsForReactionEventRequest request)
        {
            return this.Channel.GetAcsEmployeeGroupsForReactionEventAsync(request);
        }

        /// <summary>
        /// Asynchronous reaction-event lookup. The array is in
        /// GetAcsEmployeeGroupsForReactionEventResult.
        /// </summary>
        public Task<GetAcsEmployeeGroupsForReactionEventResponse> GetAcsEmployeeGroupsForReactionEventAsync(string reactionEventId)
        {
            GetAcsEmployeeGroupsForReactionEventRequest request = new GetAcsEmployeeGroupsForReactionEventRequest();
            request.reactionEventId = reactionEventId;
            return ((ILNetworkService)this).GetAcsEmployeeGroupsForReactionEventAsync(request);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        GetAcsEmployeeGroupsForReactionActionResponse ILNetworkService.GetAcsEmployeeGroupsForReactionAction(GetAcsEmployeeGroupsForReactionActionRequest request)
        {
            return this.Channel.GetAcsEmployeeGroupsForReactionAction(request);
        }

        /// <summary>
        /// The parameter and request field are both named reactionActiond, and the value is copied
        /// across unchanged.
        /// </summary>
        public AcsEmployeeGroupReactionInfo[] GetAcsEmployeeGroupsForReactionAction(string reactionActiond)
        {
            GetAcsEmployeeGroupsForReactionActionRequest request = new GetAcsEmployeeGroupsForReactionActionRequest();
            request.reactionActiond = reactionActiond;
            return ((ILNetworkService)this).GetAcsEmployeeGroupsForReactionAction(request).GetAcsEmployeeGroupsForReactionActionResult;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<GetAcsEmployeeGroupsForReactionActionResponse> ILNetworkService.GetAcsEmployeeGroupsForReactionActionAsync(GetAcsEmployeeGroupsForReactionActionRequest request)
        {
            return this.Channel.GetAcsEmployeeGroupsForReactionActionAsync(request);
        }

        /// <summary>
        /// Fills the reactionActiond field exactly as the synchronous form does.
        /// </summary>
        public Task<GetAcsEmployeeGroupsForReactionActionResponse> GetAcsEmployeeGroupsForReactionActionAsync(string reactionActiond)
        {
            GetAcsEmployeeGroupsForReactionActionRequest request = new GetAcsEmployeeGroupsForReactionActionRequest();
            request.reactionActiond = reactionActiond;
            return ((ILNetworkService)this).GetAcsEmployeeGroupsForReactionActionAsync(request);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        GetAcsEmployeesByGroupResponse ILNetworkService.GetAcsEmployeesByGroup(GetAcsEmployeesByGroupRequest request)
        {
            return this.Channel.GetAcsEmployeesByGroup(request);
        }

        /// <summary>
        /// Returns AcsEmployeeSlim items for one group. The isShowRemoved flag is forwarded
        /// unchanged with groupId.
        /// </summary>
        public AcsEmployeeSlim[] GetAcsEmployeesByGroup(string groupId, bool isShowRemoved)
        {
            GetAcsEmployeesByGroupRequest request = new GetAcsEmployeesByGroupRequest();
            request.groupId = groupId;
            request.isShowRemoved = isShowRemoved;
            return ((ILNetworkService)this).GetAcsEmployeesByGroup(request).GetAcsEmployeesByGroupResult;
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<GetAcsEmployeesByGroupResponse> ILNetworkService.GetAcsEmployeesByGroupAsync(GetAcsEmployeesByGroupRequest request)
        {
            return this.Channel.GetAcsEmployeesByGroupAsync(request);
        }

        /// <summary>
        /// Asynchronous group-member lookup returning the response task. The array is in
        /// GetAcsEmployeesByGroupResult.
        /// </summary>
        public Task<GetAcsEmployeesByGroupResponse> GetAcsEmployeesByGroupAsync(string groupId, bool isShowRemoved)
        {
            GetAcsEmployeesByGroupRequest request = new GetAcsEmployeesByGroupRequest();
            request.groupId = groupId;
            request.isShowRemoved = isShowRemoved;
            return ((ILNetworkService)this).GetAcsEmployeesByGroupAsync(request);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        GetAcsEmployeesResponse ILNetworkService.GetAcsEmployees(GetAcsEmployeesRequest request)
        {
            // Forwards the request to the channel unchanged and returns the channel's response
            // directly.
            return this.Channel.GetAcsEmployees(request);
        }
    }
}
