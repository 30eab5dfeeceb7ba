/*
 * Client-side proxy methods that send employee, workplace, remote terminal, license and
 * reaction-event queries to the remote ILNetworkService through the channel supplied by
 * ClientBase. Each operation follows one pattern. An explicit interface member passes a request
 * message straight to base.Channel and returns the response message. A public overload builds that
 * request message from plain arguments, calls the interface member through a cast, and for
 * synchronous calls unwraps the single result property. Public async overloads return a Task of
 * the whole response message instead of the unwrapped value. Three async interface members wrap
 * the blocking channel call in Task.Run rather than calling the channel's async method.
 */
using System.ComponentModel;
using System.Data;
using System.Threading.Tasks;


namespace CalraTec
{
    public partial class LNetworkServiceClient : System.ServiceModel.ClientBase<ILNetworkService>, ILNetworkService
    {
        /// <summary>
        /// Builds the request from the single id and calls the request-message overload on
        /// ILNetworkService. The Task completes with the whole response message, so after awaiting,
        /// the caller reads the result property itself.
        /// </summary>
        public Task<GetLogMessageSubtypesOfReactionEventResponse> GetLogMessageSubtypesOfReactionEventAsync(string id)
        {
            var request = new GetLogMessageSubtypesOfReactionEventRequest();
            request.id = id;
            // The cast to ILNetworkService is what selects the interface's request-message
            // overload. Called on the class type, the name would only match the public string
            // overloads.
            return ((ILNetworkService)(this)).GetLogMessageSubtypesOfReactionEventAsync(request);
        }

        /// <summary>
        /// Explicit interface member, hidden from default editor member lists by
        /// EditorBrowsableState.Advanced. It hands the request message to the channel untouched and
        /// returns the reply untouched.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        CalraTec.GetSwitchedOffLogMessageSubtypesOfWorkplaceResponse CalraTec.ILNetworkService.GetSwitchedOffLogMessageSubtypesOfWorkplace(CalraTec.GetSwitchedOffLogMessageSubtypesOfWorkplaceRequest request)
        {
            // base.Channel is the ILNetworkService proxy that ClientBase builds. Nothing here
            // catches exceptions, so communication errors and service faults reach the caller as
            // thrown.
            return base.Channel.GetSwitchedOffLogMessageSubtypesOfWorkplace(request);
        }
        
        /// <summary>
        /// Synchronous convenience form. The caller passes only the workplace id and gets back the
        /// LogMsgSubType array taken out of the response, not the response message.
        /// </summary>
        public CalraTec.LogMsgSubType[] GetSwitchedOffLogMessageSubtypesOfWorkplace(string id)
        {
            CalraTec.GetSwitchedOffLogMessageSubtypesOfWorkplaceRequest inValue = new CalraTec.GetSwitchedOffLogMessageSubtypesOfWorkplaceRequest();
            inValue.id = id;
            // Blocks the calling thread until the service replies or the channel throws.
            CalraTec.GetSwitchedOffLogMessageSubtypesOfWorkplaceResponse retVal = ((CalraTec.ILNetworkService)(this)).GetSwitchedOffLogMessageSubtypesOfWorkplace(inValue);
            // The result property is returned as read, so an empty or null array in the reply
            // reaches the caller unchanged.
            return retVal.GetSwitchedOffLogMessageSubtypesOfWorkplaceResult;
        }
        
        /// <summary>
        /// Returns the channel's own Task directly, so this operation uses the channel's
        /// asynchronous path and needs no extra thread.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetSwitchedOffLogMessageSubtypesOfWorkplaceResponse> CalraTec.ILNetworkService.GetSwitchedOffLogMessageSubtypesOfWorkplaceAsync(CalraTec.GetSwitchedOffLogMessageSubtypesOfWorkplaceRequest request)
        {
            return base.Channel.GetSwitchedOffLogMessageSubtypesOfWorkplaceAsync(request);
        }
        
        /// <summary>
        /// Unlike the synchronous overload, the awaited value is the response message. Read
        /// GetSwitchedOffLogMessageSubtypesOfWorkplaceResult from it to get the array.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetSwitchedOffLogMessageSubtypesOfWorkplaceResponse> GetSwitchedOffLogMessageSubtypesOfWorkplaceAsync(string id)
        {
            CalraTec.GetSwitchedOffLogMessageSubtypesOfWorkplaceRequest inValue = new CalraTec.GetSwitchedOffLogMessageSubtypesOfWorkplaceRequest();
            inValue.id = id;
            return ((CalraTec.ILNetworkService)(this)).GetSwitchedOffLogMessageSubtypesOfWorkplaceAsync(inValue);
        }
        
        /// <summary>
        /// Same pass-through as the other explicit members: the request goes in and the response
        /// comes back with no change to either.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        CalraTec.GetSwitchedOffLogDriversOfWorkplaceResponse CalraTec.ILNetworkService.GetSwitchedOffLogDriversOfWorkplace(CalraTec.GetSwitchedOffLogDriversOfWorkplaceRequest request)
        {
            return base.Channel.GetSwitchedOffLogDriversOfWorkplace(request);
        }
        
        /// <summary>
        /// Sends the workplace id and returns the string array carried by the response. The strings
        /// are passed on without any parsing here.
        /// </summary>
        public string[] GetSwitchedOffLogDriversOfWorkplace(string id)
        {
            CalraTec.GetSwitchedOffLogDriversOfWorkplaceRequest inValue = new CalraTec.GetSwitchedOffLogDriversOfWorkplaceRequest();
            inValue.id = id;
            // Dispatches through the interface so that the explicit member above, and with it the
            // channel, handles the call.
            CalraTec.GetSwitchedOffLogDriversOfWorkplaceResponse retVal = ((CalraTec.ILNetworkService)(this)).GetSwitchedOffLogDriversOfWorkplace(inValue);
            return retVal.GetSwitchedOffLogDriversOfWorkplaceResult;
        }
        
        /// <summary>
        /// Async counterpart that returns the channel Task unchanged. A fault surfaces when that
        /// Task is awaited.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetSwitchedOffLogDriversOfWorkplaceResponse> CalraTec.ILNetworkService.GetSwitchedOffLogDriversOfWorkplaceAsync(CalraTec.GetSwitchedOffLogDriversOfWorkplaceRequest request)
        {
            return base.Channel.GetSwitchedOffLogDriversOfWorkplaceAsync(request);
        }
        
        /// <summary>
        /// The awaited response exposes the array as GetSwitchedOffLogDriversOfWorkplaceResult.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetSwitchedOffLogDriversOfWorkplaceResponse> GetSwitchedOffLogDriversOfWorkplaceAsync(string id)
        {
            CalraTec.GetSwitchedOffLogDriversOfWorkplaceRequest inValue = new CalraTec.GetSwitchedOffLogDriversOfWorkplaceRequest();
            inValue.id = id;
            return ((CalraTec.ILNetworkService)(this)).GetSwitchedOffLogDriversOfWorkplaceAsync(inValue);
        }

        /// <summary>
        /// Forwards the terminal lookup request, keyed by module id, to the channel.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        CalraTec.GetRemoteTerminalInfoByWorkplaceModuleIdResponse CalraTec.ILNetworkService.GetRemoteTerminalInfoByWorkplaceModuleId(CalraTec.GetRemoteTerminalInfoByWorkplaceModuleIdRequest request)
        {
            return base.Channel.GetRemoteTerminalInfoByWorkplaceModuleId(request);
        }
        
        /// <summary>
        /// This lookup takes a module id, not a general id. The argument is stored in the request's
        /// moduleId field.
        /// </summary>
        public CalraTec.RemoteTerminalInfo GetRemoteTerminalInfoByWorkplaceModuleId(string moduleId)
        {
            CalraTec.GetRemoteTerminalInfoByWorkplaceModuleIdRequest inValue = new CalraTec.GetRemoteTerminalInfoByWorkplaceModuleIdRequest();
            inValue.moduleId = moduleId;
            CalraTec.GetRemoteTerminalInfoByWorkplaceModuleIdResponse retVal = ((CalraTec.ILNetworkService)(this)).GetRemoteTerminalInfoByWorkplaceModuleId(inValue);
            // Returns a single RemoteTerminalInfo, not a collection, exactly as the reply holds
            // it, null included.
            return retVal.GetRemoteTerminalInfoByWorkplaceModuleIdResult;
        }
        
        /// <summary>
        /// Returns the channel's Task for the terminal lookup without wrapping it.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetRemoteTerminalInfoByWorkplaceModuleIdResponse> CalraTec.ILNetworkService.GetRemoteTerminalInfoByWorkplaceModuleIdAsync(CalraTec.GetRemoteTerminalInfoByWorkplaceModuleIdRequest request)
        {
            return base.Channel.GetRemoteTerminalInfoByWorkplaceModuleIdAsync(request);
        }
        
        /// <summary>
        /// Callers must unwrap GetRemoteTerminalInfoByWorkplaceModuleIdResult after awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetRemoteTerminalInfoByWorkplaceModuleIdResponse> GetRemoteTerminalInfoByWorkplaceModuleIdAsync(string moduleId)
        {
            CalraTec.GetRemoteTerminalInfoByWorkplaceModuleIdRequest inValue = new CalraTec.GetRemoteTerminalInfoByWorkplaceModuleIdRequest();
            inValue.moduleId = moduleId;
            return ((CalraTec.ILNetworkService)(this)).GetRemoteTerminalInfoByWorkplaceModuleIdAsync(inValue);
        }
        
        /// <summary>
        /// Forwards the reaction-events request to the channel unchanged.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        CalraTec.GetReactionEventsFromDevicesResponse CalraTec.ILNetworkService.GetReactionEventsFromDevices(CalraTec.GetReactionEventsFromDevicesRequest request)
        {
            return base.Channel.GetReactionEventsFromDevices(request);
        }
        
        /// <summary>
        /// The id is the only input. The value returned is the ReactionEventsFromDevicesSlimInfo
        /// object from the response.
        /// </summary>
        public CalraTec.ReactionEventsFromDevicesSlimInfo GetReactionEventsFromDevices(string id)
        {
            CalraTec.GetReactionEventsFromDevicesRequest inValue = new CalraTec.GetReactionEventsFromDevicesRequest();
            inValue.id = id;
            CalraTec.GetReactionEventsFromDevicesResponse retVal = ((CalraTec.ILNetworkService)(this)).GetReactionEventsFromDevices(inValue);
            // Reads the one result property of the reply.
            return retVal.GetReactionEventsFromDevicesResult;
        }
        
        /// <summary>
        /// Uses the channel's native async operation, unlike the three Task.Run members further
        /// down.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetReactionEventsFromDevicesResponse> CalraTec.ILNetworkService.GetReactionEventsFromDevicesAsync(CalraTec.GetReactionEventsFromDevicesRequest request)
        {
            return base.Channel.GetReactionEventsFromDevicesAsync(request);
        }
        
        /// <summary>
        /// The awaited value is the response message, not the ReactionEventsFromDevicesSlimInfo
        /// itself.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetReactionEventsFromDevicesResponse> GetReactionEventsFromDevicesAsync(string id)
        {
            CalraTec.GetReactionEventsFromDevicesRequest inValue = new CalraTec.GetReactionEventsFromDevicesRequest();
            inValue.id = id;
            return ((CalraTec.ILNetworkService)(this)).GetReactionEventsFromDevicesAsync(inValue);
        }
        
        /// <summary>
        /// Forwards the two-identifier license request to the channel.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        CalraTec.GetLicenseResponse CalraTec.ILNetworkService.GetLicense(CalraTec.GetLicenseRequest request)
        {
            return base.Channel.GetLicense(request);
        }
        
        /// <summary>
        /// Both identifiers are strings, so swapping moduleID and elementID still compiles. The
        /// argument order must match the request fields they are copied into.
        /// </summary>
        public CalraTec.License GetLicense(string moduleID, string elementID)
        {
            CalraTec.GetLicenseRequest inValue = new CalraTec.GetLicenseRequest();
            inValue.moduleID = moduleID;
            inValue.elementID = elementID;
            // Synchronous round trip. The License object comes from GetLicenseResult of the reply.
            CalraTec.GetLicenseResponse retVal = ((CalraTec.ILNetworkService)(this)).GetLicense(inValue);
            return retVal.GetLicenseResult;
        }
        
        /// <summary>
        /// Async license lookup that goes straight through the channel's Task.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetLicenseResponse> CalraTec.ILNetworkService.GetLicenseAsync(CalraTec.GetLicenseRequest request)
        {
            return base.Channel.GetLicenseAsync(request);
        }
        
        /// <summary>
        /// Fills the same two fields as the synchronous overload. The caller reads GetLicenseResult
        /// after awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetLicenseResponse> GetLicenseAsync(string moduleID, string elementID)
        {
            CalraTec.GetLicenseRequest inValue = new CalraTec.GetLicenseRequest();
            inValue.moduleID = moduleID;
            inValue.elementID = elementID;
            return ((CalraTec.ILNetworkService)(this)).GetLicenseAsync(inValue);
        }

        /// <summary>
        /// Forwards the employee search request with all six criteria to the channel.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        CalraTec.SearchEmployeeResponse CalraTec.ILNetworkService.SearchEmployee(CalraTec.SearchEmployeeRequest request)
        {
            return base.Channel.SearchEmployee(request);
        }
        
        /// <summary>
        /// Each of the six arguments is copied into the request field of the same name. The result
        /// is a single long, so this call yields a number rather than employee records.
        /// </summary>
        public long SearchEmployee(string[] groupIds, string employeeId, CalraTec.EmployeeSortedColumn sortedColumn, CalraTec.SortOrder sortOrder, CalraTec.EmployeesFilter filter, bool isShowRemoved)
        {
            CalraTec.SearchEmployeeRequest inValue = new CalraTec.SearchEmployeeRequest();
            inValue.groupIds = groupIds;
            inValue.employeeId = employeeId;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            inValue.filter = filter;
            inValue.isShowRemoved = isShowRemoved;
            // The sort column, sort order and filter objects travel in the same message. No value
            // is checked on this side.
            CalraTec.SearchEmployeeResponse retVal = ((CalraTec.ILNetworkService)(this)).SearchEmployee(inValue);
            return retVal.SearchEmployeeResult;
        }
        
        /// <summary>
        /// Returns the channel Task for the search without extra threading.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.SearchEmployeeResponse> CalraTec.ILNetworkService.SearchEmployeeAsync(CalraTec.SearchEmployeeRequest request)
        {
            return base.Channel.SearchEmployeeAsync(request);
        }
        
        /// <summary>
        /// Builds the same six-field request as the synchronous form. The awaited response holds
        /// the long in SearchEmployeeResult.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.SearchEmployeeResponse> SearchEmployeeAsync(string[] groupIds, string employeeId, CalraTec.EmployeeSortedColumn sortedColumn, CalraTec.SortOrder sortOrder, CalraTec.EmployeesFilter filter, bool isShowRemoved)
        {
            CalraTec.SearchEmployeeRequest inValue = new CalraTec.SearchEmployeeRequest();
            inValue.groupIds = groupIds;
            inValue.employeeId = employeeId;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            inValue.filter = filter;
            inValue.isShowRemoved = isShowRemoved;
            return ((CalraTec.ILNetworkService)(this)).SearchEmployeeAsync(inValue);
        }
        
        /// <summary>
        /// Forwards the paged employee request to the channel.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        CalraTec.GetPageFilteredEmployeesByGroupResponse CalraTec.ILNetworkService.GetPageFilteredEmployeesByGroup(CalraTec.GetPageFilteredEmployeesByGroupRequest request)
        {
            return base.Channel.GetPageFilteredEmployeesByGroup(request);
        }
        
        /// <summary>
        /// Page number and page size are sent as given, with no range check on this side. Whether a
        /// page size of 0 or a negative page number is accepted is decided by the service.
        /// </summary>
        public CalraTec.EmployeesInfoData GetPageFilteredEmployeesByGroup(string[] groupIds, int pageNumber, int pageSize, CalraTec.EmployeeSortedColumn sortedColumn, CalraTec.SortOrder sortOrder, CalraTec.EmployeesFilter filter, bool isCountingEmployeesEveryTime, bool isShowRemoved)
        {
            CalraTec.GetPageFilteredEmployeesByGroupRequest inValue = new CalraTec.GetPageFilteredEmployeesByGroupRequest();
            inValue.groupIds = groupIds;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            inValue.filter = filter;
            inValue.isCountingEmployeesEveryTime = isCountingEmployeesEveryTime;
            inValue.isShowRemoved = isShowRemoved;
            // All eight values go in one message. The reply's EmployeesInfoData is returned as the
            // page result.
            CalraTec.GetPageFilteredEmployeesByGroupResponse retVal = ((CalraTec.ILNetworkService)(this)).GetPageFilteredEmployeesByGroup(inValue);
            return retVal.GetPageFilteredEmployeesByGroupResult;
        }
        
        /// <summary>
        /// Channel-native async form of the paged query.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetPageFilteredEmployeesByGroupResponse> CalraTec.ILNetworkService.GetPageFilteredEmployeesByGroupAsync(CalraTec.GetPageFilteredEmployeesByGroupRequest request)
        {
            return base.Channel.GetPageFilteredEmployeesByGroupAsync(request);
        }
        
        /// <summary>
        /// The eight fields are set in the same order as the synchronous form. After awaiting, read
        /// GetPageFilteredEmployeesByGroupResult.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetPageFilteredEmployeesByGroupResponse> GetPageFilteredEmployeesByGroupAsync(string[] groupIds, int pageNumber, int pageSize, CalraTec.EmployeeSortedColumn sortedColumn, CalraTec.SortOrder sortOrder, CalraTec.EmployeesFilter filter, bool isCountingEmployeesEveryTime, bool isShowRemoved)
        {
            CalraTec.GetPageFilteredEmployeesByGroupRequest inValue = new CalraTec.GetPageFilteredEmployeesByGroupRequest();
            inValue.groupIds = groupIds;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            inValue.filter = filter;
            inValue.isCountingEmployeesEveryTime = isCountingEmployeesEveryTime;
            inValue.isShowRemoved = isShowRemoved;
            return ((CalraTec.ILNetworkService)(this)).GetPageFilteredEmployeesByGroupAsync(inValue);
        }
        
        /// <summary>
        /// Forwards the group-to-employee-id request to the channel.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        CalraTec.GetAcsEmployeesGuidsByGroupsResponse CalraTec.ILNetworkService.GetAcsEmployeesGuidsByGroups(CalraTec.GetAcsEmployeesGuidsByGroupsRequest request)
        {
            return base.Channel.GetAcsEmployeesGuidsByGroups(request);
        }
        
        /// <summary>
        /// The whole groupIds array goes in one request together with the isShowRemoved flag. The
        /// reply is a flat string array, not grouped per input group.
        /// </summary>
        public string[] GetAcsEmployeesGuidsByGroups(string[] groupIds, bool isShowRemoved)
        {
            CalraTec.GetAcsEmployeesGuidsByGroupsRequest inValue = new CalraTec.GetAcsEmployeesGuidsByGroupsRequest();
            inValue.groupIds = groupIds;
            inValue.isShowRemoved = isShowRemoved;
            CalraTec.GetAcsEmployeesGuidsByGroupsResponse retVal = ((CalraTec.ILNetworkService)(this)).GetAcsEmployeesGuidsByGroups(inValue);
            // Returns the string array held by the reply.
            return retVal.GetAcsEmployeesGuidsByGroupsResult;
        }
        
        /// <summary>
        /// Returns the channel's Task directly.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetAcsEmployeesGuidsByGroupsResponse> CalraTec.ILNetworkService.GetAcsEmployeesGuidsByGroupsAsync(CalraTec.GetAcsEmployeesGuidsByGroupsRequest request)
        {
            return base.Channel.GetAcsEmployeesGuidsByGroupsAsync(request);
        }
        
        /// <summary>
        /// Same two fields as the synchronous form. The awaited response carries the array in
        /// GetAcsEmployeesGuidsByGroupsResult.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetAcsEmployeesGuidsByGroupsResponse> GetAcsEmployeesGuidsByGroupsAsync(string[] groupIds, bool isShowRemoved)
        {
            CalraTec.GetAcsEmployeesGuidsByGroupsRequest inValue = new CalraTec.GetAcsEmployeesGuidsByGroupsRequest();
            inValue.groupIds = groupIds;
            inValue.isShowRemoved = isShowRemoved;
            return ((CalraTec.ILNetworkService)(this)).GetAcsEmployeesGuidsByGroupsAsync(inValue);
        }
        
        /// <summary>
        /// Synchronous forward of the single-employee request. The Task.Run wrapper below calls
        /// this same channel operation.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        CalraTec.GetAcsEmployeeResponse CalraTec.ILNetworkService.GetAcsEmployee(CalraTec.GetAcsEmployeeRequest request)
        {
            return base.Channel.GetAcsEmployee(request);
        }
        
        /// <summary>
        /// Takes one id and returns the AcsEmployeeFull object from the reply.
        /// </summary>
        public CalraTec.AcsEmployeeFull GetAcsEmployee(string id)
        {
            CalraTec.GetAcsEmployeeRequest inValue = new CalraTec.GetAcsEmployeeRequest();
            inValue.id = id;
            // Blocking round trip through the interface member above.
            CalraTec.GetAcsEmployeeResponse retVal = ((CalraTec.ILNetworkService)(this)).GetAcsEmployee(inValue);
            return retVal.GetAcsEmployeeResult;
        }
        
        /// <summary>
        /// Does not use the channel's async operation. Task.Run queues the blocking GetAcsEmployee
        /// call onto a thread-pool thread, so the Task completes when that call returns, and any
        /// exception it throws is stored in the Task and rethrown on await.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetAcsEmployeeResponse> CalraTec.ILNetworkService.GetAcsEmployeeAsync(CalraTec.GetAcsEmployeeRequest request)
        {
            // base.Channel is read inside the lambda, so it is fetched on the pool thread when the
            // work runs, not when the Task is created.
            return System.Threading.Tasks.Task.Run(() => base.Channel.GetAcsEmployee(request)); // Mono's WCF runs a Task operation as a synchronous one returning a Task
        }
        
        /// <summary>
        /// Looks like the other async wrappers to callers, but each pending call holds a
        /// thread-pool thread for the whole round trip. No cancellation token is passed to
        /// Task.Run.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetAcsEmployeeResponse> GetAcsEmployeeAsync(string id)
        {
            CalraTec.GetAcsEmployeeRequest inValue = new CalraTec.GetAcsEmployeeRequest();
            inValue.id = id;
            return ((CalraTec.ILNetworkService)(this)).GetAcsEmployeeAsync(inValue);
        }
        
        /// <summary>
        /// Forwards the remote-terminal employee request to the channel.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        CalraTec.GetAcsEmployeeForRemoteTerminalResponse CalraTec.ILNetworkService.GetAcsEmployeeForRemoteTerminal(CalraTec.GetAcsEmployeeForRemoteTerminalRequest request)
        {
            return base.Channel.GetAcsEmployeeForRemoteTerminal(request);
        }
        
        /// <summary>
        /// The key number is a long, the terminal is named by module id, and withPhoto is a plain
        /// flag. All three are copied into the request as given.
        /// </summary>
        public CalraTec.EmployeeInfo GetAcsEmployeeForRemoteTerminal(long keyNumber, string remoteTerminalModuleId, bool withPhoto)
        {
            CalraTec.GetAcsEmployeeForRemoteTerminalRequest inValue = new CalraTec.GetAcsEmployeeForRemoteTerminalRequest();
            inValue.keyNumber = keyNumber;
            inValue.remoteTerminalModuleId = remoteTerminalModuleId;
            inValue.withPhoto = withPhoto;
            // Returns the EmployeeInfo held in GetAcsEmployeeForRemoteTerminalResult.
            CalraTec.GetAcsEmployeeForRemoteTerminalResponse retVal = ((CalraTec.ILNetworkService)(this)).GetAcsEmployeeForRemoteTerminal(inValue);
            return retVal.GetAcsEmployeeForRemoteTerminalResult;
        }
        
        /// <summary>
        /// Uses the channel's native async operation, not Task.Run.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetAcsEmployeeForRemoteTerminalResponse> CalraTec.ILNetworkService.GetAcsEmployeeForRemoteTerminalAsync(CalraTec.GetAcsEmployeeForRemoteTerminalRequest request)
        {
            return base.Channel.GetAcsEmployeeForRemoteTerminalAsync(request);
        }
        
        /// <summary>
        /// Fills the same three fields. The caller unwraps GetAcsEmployeeForRemoteTerminalResult
        /// after awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetAcsEmployeeForRemoteTerminalResponse> GetAcsEmployeeForRemoteTerminalAsync(long keyNumber, string remoteTerminalModuleId, bool withPhoto)
        {
            CalraTec.GetAcsEmployeeForRemoteTerminalRequest inValue = new CalraTec.GetAcsEmployeeForRemoteTerminalRequest();
            inValue.keyNumber = keyNumber;
            inValue.remoteTerminalModuleId = remoteTerminalModuleId;
            inValue.withPhoto = withPhoto;
            return ((CalraTec.ILNetworkService)(this)).GetAcsEmployeeForRemoteTerminalAsync(inValue);
        }
        
        /// <summary>
        /// Forwards the GeEmployeesView request, spelled as the interface declares it, to the
        /// channel.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        CalraTec.GeEmployeesViewResponse CalraTec.ILNetworkService.GeEmployeesView(CalraTec.GeEmployeesViewRequest request)
        {
            return base.Channel.GeEmployeesView(request);
        }
        
        /// <summary>
        /// Sends the whole ids array in one request. The result comes back as a
        /// System.Data.DataSet, not as typed employee objects.
        /// </summary>
        public System.Data.DataSet GeEmployeesView(string[] ids)
        {
            CalraTec.GeEmployeesViewRequest inValue = new CalraTec.GeEmployeesViewRequest();
            inValue.ids = ids;
            CalraTec.GeEmployeesViewResponse retVal = ((CalraTec.ILNetworkService)(this)).GeEmployeesView(inValue);
            // Returns the DataSet taken from GeEmployeesViewResult.
            return retVal.GeEmployeesViewResult;
        }
        
        /// <summary>
        /// Returns the channel Task for the DataSet query.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GeEmployeesViewResponse> CalraTec.ILNetworkService.GeEmployeesViewAsync(CalraTec.GeEmployeesViewRequest request)
        {
            return base.Channel.GeEmployeesViewAsync(request);
        }
        
        /// <summary>
        /// After awaiting, the DataSet is in GeEmployeesViewResult of the response.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GeEmployeesViewResponse> GeEmployeesViewAsync(string[] ids)
        {
            CalraTec.GeEmployeesViewRequest inValue = new CalraTec.GeEmployeesViewRequest();
            inValue.ids = ids;
            return ((CalraTec.ILNetworkService)(this)).GeEmployeesViewAsync(inValue);
        }
        
        /// <summary>
        /// Forwards the metadata request to the channel.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        CalraTec.GeEmployeesViewMetadataResponse CalraTec.ILNetworkService.GeEmployeesViewMetadata(CalraTec.GeEmployeesViewMetadataRequest request)
        {
            return base.Channel.GeEmployeesViewMetadata(request);
        }
        
        /// <summary>
        /// Takes no arguments, yet an empty request object is still built because the interface
        /// operation only accepts a request message.
        /// </summary>
        public CalraTec.EmployeeViewFieldMetadata[] GeEmployeesViewMetadata()
        {
            CalraTec.GeEmployeesViewMetadataRequest inValue = new CalraTec.GeEmployeesViewMetadataRequest();
            CalraTec.GeEmployeesViewMetadataResponse retVal = ((CalraTec.ILNetworkService)(this)).GeEmployeesViewMetadata(inValue);
            // Returns the EmployeeViewFieldMetadata array from the reply.
            return retVal.GeEmployeesViewMetadataResult;
        }
        
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GeEmployeesViewMetadataResponse> CalraTec.ILNetworkService.GeEmployeesViewMetadataAsync(CalraTec.GeEmployeesViewMetadataRequest request)
        {
            // Channel-native async form of the metadata call.
            return base.Channel.GeEmployeesViewMetadataAsync(request);
        }
        
        /// <summary>
        /// Sends an empty request. The awaited response holds the array in
        /// GeEmployeesViewMetadataResult.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GeEmployeesViewMetadataResponse> GeEmployeesViewMetadataAsync()
        {
            CalraTec.GeEmployeesViewMetadataRequest inValue = new CalraTec.GeEmployeesViewMetadataRequest();
            return ((CalraTec.ILNetworkService)(this)).GeEmployeesViewMetadataAsync(inValue);
        }

        /// <summary>
        /// Forwards the table-number lookup request to the channel.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        CalraTec.GetAcsEmployeesByTableNumbersResponse CalraTec.ILNetworkService.GetAcsEmployeesByTableNumbers(CalraTec.GetAcsEmployeesByTableNumbersRequest request)
        {
            return base.Channel.GetAcsEmployeesByTableNumbers(request);
        }
        
        /// <summary>
        /// One call covers any number of table numbers. For example, new[] { 12, 40 } sends both
        /// values in one request and returns the single AcsEmployeeFull array from one reply; this
        /// code does not tie array positions to the input numbers.
        /// </summary>
        public CalraTec.AcsEmployeeFull[] GetAcsEmployeesByTableNumbers(int[] tableNumbers)
        {
            CalraTec.GetAcsEmployeesByTableNumbersRequest inValue = new CalraTec.GetAcsEmployeesByTableNumbersRequest();
            inValue.tableNumbers = tableNumbers;
            CalraTec.GetAcsEmployeesByTableNumbersResponse retVal = ((CalraTec.ILNetworkService)(this)).GetAcsEmployeesByTableNumbers(inValue);
            // Returns the array as the reply holds it.
            return retVal.GetAcsEmployeesByTableNumbersResult;
        }
        
        /// <summary>
        /// Returns the channel's Task for the table-number lookup.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetAcsEmployeesByTableNumbersResponse> CalraTec.ILNetworkService.GetAcsEmployeesByTableNumbersAsync(CalraTec.GetAcsEmployeesByTableNumbersRequest request)
        {
            return base.Channel.GetAcsEmployeesByTableNumbersAsync(request);
        }
        
        /// <summary>
        /// The awaited response carries the array in GetAcsEmployeesByTableNumbersResult.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetAcsEmployeesByTableNumbersResponse> GetAcsEmployeesByTableNumbersAsync(int[] tableNumbers)
        {
            CalraTec.GetAcsEmployeesByTableNumbersRequest inValue = new CalraTec.GetAcsEmployeesByTableNumbersRequest();
            inValue.tableNumbers = tableNumbers;
            return ((CalraTec.ILNetworkService)(this)).GetAcsEmployeesByTableNumbersAsync(inValue);
        }

        /// <summary>
        /// Forwards the id-by-table-number request to the channel.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        CalraTec.GetAcsEmployeeIDsByTableNumbersResponse CalraTec.ILNetworkService.GetAcsEmployeeIDsByTableNumbers(CalraTec.GetAcsEmployeeIDsByTableNumbersRequest request)
        {
            return base.Channel.GetAcsEmployeeIDsByTableNumbers(request);
        }
        
        /// <summary>
        /// Takes the same int array as the full-record lookup above, but the reply carries only
        /// string ids, so the payload is smaller.
        /// </summary>
        public string[] GetAcsEmployeeIDsByTableNumbers(int[] tableNumbers)
        {
            CalraTec.GetAcsEmployeeIDsByTableNumbersRequest inValue = new CalraTec.GetAcsEmployeeIDsByTableNumbersRequest();
            inValue.tableNumbers = tableNumbers;
            CalraTec.GetAcsEmployeeIDsByTableNumbersResponse retVal = ((CalraTec.ILNetworkService)(this)).GetAcsEmployeeIDsByTableNumbers(inValue);
            // Returns the string array from GetAcsEmployeeIDsByTableNumbersResult.
            return retVal.GetAcsEmployeeIDsByTableNumbersResult;
        }
        
        /// <summary>
        /// Channel-native async form.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetAcsEmployeeIDsByTableNumbersResponse> CalraTec.ILNetworkService.GetAcsEmployeeIDsByTableNumbersAsync(CalraTec.GetAcsEmployeeIDsByTableNumbersRequest request)
        {
            return base.Channel.GetAcsEmployeeIDsByTableNumbersAsync(request);
        }
        
        /// <summary>
        /// Same single-field request. The caller unwraps the ids from the response after awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetAcsEmployeeIDsByTableNumbersResponse> GetAcsEmployeeIDsByTableNumbersAsync(int[] tableNumbers)
        {
            CalraTec.GetAcsEmployeeIDsByTableNumbersRequest inValue = new CalraTec.GetAcsEmployeeIDsByTableNumbersRequest();
            inValue.tableNumbers = tableNumbers;
            return ((CalraTec.ILNetworkService)(this)).GetAcsEmployeeIDsByTableNumbersAsync(inValue);
        }

        /// <summary>
        /// Forwards the employee documents request to the channel.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        CalraTec.GetAcsEmployeesDocumentsResponse CalraTec.ILNetworkService.GetAcsEmployeesDocuments(CalraTec.GetAcsEmployeesDocumentsRequest request)
        {
            return base.Channel.GetAcsEmployeesDocuments(request);
        }
        
        /// <summary>
        /// Sends one employee id and returns the AcsEmployeeDocumentsData object from the reply.
        /// </summary>
        public CalraTec.AcsEmployeeDocumentsData GetAcsEmployeesDocuments(string id)
        {
            CalraTec.GetAcsEmployeesDocumentsRequest inValue = new CalraTec.GetAcsEmployeesDocumentsRequest();
            inValue.id = id;
            CalraTec.GetAcsEmployeesDocumentsResponse retVal = ((CalraTec.ILNetworkService)(this)).GetAcsEmployeesDocuments(inValue);
            return retVal.GetAcsEmployeesDocumentsResult;
        }
        
        /// <summary>
        /// Returns the channel's Task directly.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetAcsEmployeesDocumentsResponse> CalraTec.ILNetworkService.GetAcsEmployeesDocumentsAsync(CalraTec.GetAcsEmployeesDocumentsRequest request)
        {
            return base.Channel.GetAcsEmployeesDocumentsAsync(request);
        }
        
        /// <summary>
        /// The awaited value is the response message holding GetAcsEmployeesDocumentsResult.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetAcsEmployeesDocumentsResponse> GetAcsEmployeesDocumentsAsync(string id)
        {
            CalraTec.GetAcsEmployeesDocumentsRequest inValue = new CalraTec.GetAcsEmployeesDocumentsRequest();
            inValue.id = id;
            return ((CalraTec.ILNetworkService)(this)).GetAcsEmployeesDocumentsAsync(inValue);
        }
        
        /// <summary>
        /// Synchronous forward of the photo-info request. The Task.Run wrapper below also calls
        /// this channel operation.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        CalraTec.GetAcsEmployeePhotoInfosResponse CalraTec.ILNetworkService.GetAcsEmployeePhotoInfos(CalraTec.GetAcsEmployeePhotoInfosRequest request)
        {
            return base.Channel.GetAcsEmployeePhotoInfos(request);
        }
        
        /// <summary>
        /// The only input is whether removed employees are included. The request carries no id, so
        /// the reply covers every employee the service reports.
        /// </summary>
        public CalraTec.AcsEmployeePhotosInfo[] GetAcsEmployeePhotoInfos(bool includeRemovedEmployees)
        {
            CalraTec.GetAcsEmployeePhotoInfosRequest inValue = new CalraTec.GetAcsEmployeePhotoInfosRequest();
            inValue.includeRemovedEmployees = includeRemovedEmployees;
            CalraTec.GetAcsEmployeePhotoInfosResponse retVal = ((CalraTec.ILNetworkService)(this)).GetAcsEmployeePhotoInfos(inValue);
            // Returns the AcsEmployeePhotosInfo array from the reply.
            return retVal.GetAcsEmployeePhotoInfosResult;
        }
        
        /// <summary>
        /// Runs the blocking photo-info call on a thread-pool thread, like GetAcsEmployeeAsync. A
        /// fault from the call is rethrown when the Task is awaited.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetAcsEmployeePhotoInfosResponse> CalraTec.ILNetworkService.GetAcsEmployeePhotoInfosAsync(CalraTec.GetAcsEmployeePhotoInfosRequest request)
        {
            return System.Threading.Tasks.Task.Run(() => base.Channel.GetAcsEmployeePhotoInfos(request)); // Mono's WCF runs a Task operation as a synchronous one returning a Task
        }
        
        /// <summary>
        /// Same single-flag request. The caller reads GetAcsEmployeePhotoInfosResult after
        /// awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetAcsEmployeePhotoInfosResponse> GetAcsEmployeePhotoInfosAsync(bool includeRemovedEmployees)
        {
            CalraTec.GetAcsEmployeePhotoInfosRequest inValue = new CalraTec.GetAcsEmployeePhotoInfosRequest();
            inValue.includeRemovedEmployees = includeRemovedEmployees;
            return ((CalraTec.ILNetworkService)(this)).GetAcsEmployeePhotoInfosAsync(inValue);
        }
        
        /// <summary>
        /// Synchronous forward of the single-photo request.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        CalraTec.GetAcsEmployeePhotoResponse CalraTec.ILNetworkService.GetAcsEmployeePhoto(CalraTec.GetAcsEmployeePhotoRequest request)
        {
            return base.Channel.GetAcsEmployeePhoto(request);
        }
        
        /// <summary>
        /// The employee id and an int photo number identify the image. The photo comes back as a
        /// raw byte array whose format this code does not inspect.
        /// </summary>
        public byte[] GetAcsEmployeePhoto(string employeeId, int photoNumber)
        {
            CalraTec.GetAcsEmployeePhotoRequest inValue = new CalraTec.GetAcsEmployeePhotoRequest();
            inValue.employeeId = employeeId;
            inValue.photoNumber = photoNumber;
            CalraTec.GetAcsEmployeePhotoResponse retVal = ((CalraTec.ILNetworkService)(this)).GetAcsEmployeePhoto(inValue);
            // Returns the byte array as received, so a null or empty array reaches the caller as
            // is.
            return retVal.GetAcsEmployeePhotoResult;
        }
        
        /// <summary>
        /// Also wraps the blocking call in Task.Run, so the photo bytes are fetched on a pool
        /// thread.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetAcsEmployeePhotoResponse> CalraTec.ILNetworkService.GetAcsEmployeePhotoAsync(CalraTec.GetAcsEmployeePhotoRequest request)
        {
            return System.Threading.Tasks.Task.Run(() => base.Channel.GetAcsEmployeePhoto(request)); // Mono's WCF runs a Task operation as a synchronous one returning a Task
        }
        
        /// <summary>
        /// Builds the same two-field request. The bytes are in GetAcsEmployeePhotoResult of the
        /// awaited response.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetAcsEmployeePhotoResponse> GetAcsEmployeePhotoAsync(string employeeId, int photoNumber)
        {
            CalraTec.GetAcsEmployeePhotoRequest inValue = new CalraTec.GetAcsEmployeePhotoRequest();
            inValue.employeeId = employeeId;
            inValue.photoNumber = photoNumber;
            return ((CalraTec.ILNetworkService)(this)).GetAcsEmployeePhotoAsync(inValue);
        }
        
        /// <summary>
        /// Forwards the typed photo request to the channel.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        CalraTec.GetAcsEmployeePhotoByTypeResponse CalraTec.ILNetworkService.GetAcsEmployeePhotoByType(CalraTec.GetAcsEmployeePhotoByTypeRequest request)
        {
            return base.Channel.GetAcsEmployeePhotoByType(request);
        }
        
        /// <summary>
        /// Adds an EmployeeImageType to the id and photo number. All three are set on the request,
        /// and the result is again raw bytes.
        /// </summary>
        public byte[] GetAcsEmployeePhotoByType(string employeeId, int photoNumber, CalraTec.EmployeeImageType imageType)
        {
            CalraTec.GetAcsEmployeePhotoByTypeRequest inValue = new CalraTec.GetAcsEmployeePhotoByTypeRequest();
            inValue.employeeId = employeeId;
            inValue.photoNumber = photoNumber;
            inValue.imageType = imageType;
            // Returns GetAcsEmployeePhotoByTypeResult unchanged.
            CalraTec.GetAcsEmployeePhotoByTypeResponse retVal = ((CalraTec.ILNetworkService)(this)).GetAcsEmployeePhotoByType(inValue);
            return retVal.GetAcsEmployeePhotoByTypeResult;
        }
        
        /// <summary>
        /// Unlike the untyped photo call, this async member uses the channel's native Task.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetAcsEmployeePhotoByTypeResponse> CalraTec.ILNetworkService.GetAcsEmployeePhotoByTypeAsync(CalraTec.GetAcsEmployeePhotoByTypeRequest request)
        {
            return base.Channel.GetAcsEmployeePhotoByTypeAsync(request);
        }
        
        /// <summary>
        /// Fills the same three fields as the synchronous form. The caller unwraps the bytes after
        /// awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetAcsEmployeePhotoByTypeResponse> GetAcsEmployeePhotoByTypeAsync(string employeeId, int photoNumber, CalraTec.EmployeeImageType imageType)
        {
            CalraTec.GetAcsEmployeePhotoByTypeRequest inValue = new CalraTec.GetAcsEmployeePhotoByTypeRequest();
            inValue.employeeId = employeeId;
            inValue.photoNumber = photoNumber;
            inValue.imageType = imageType;
            return ((CalraTec.ILNetworkService)(this)).GetAcsEmployeePhotoByTypeAsync(inValue);
        }
        
        /// <summary>
        /// Forwards the access-level request to the channel.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        CalraTec.GetEmployeesByAccessLevelResponse CalraTec.ILNetworkService.GetEmployeesByAccessLevel(CalraTec.GetEmployeesByAccessLevelRequest request)
        {
            return base.Channel.GetEmployeesByAccessLevel(request);
        }
        
        /// <summary>
        /// Sends one access level id and returns EmployeeShortInfo entries, a lighter type than
        /// AcsEmployeeFull.
        /// </summary>
        public CalraTec.EmployeeShortInfo[] GetEmployeesByAccessLevel(string accessLevelId)
        {
            CalraTec.GetEmployeesByAccessLevelRequest inValue = new CalraTec.GetEmployeesByAccessLevelRequest();
            inValue.accessLevelId = accessLevelId;
            CalraTec.GetEmployeesByAccessLevelResponse retVal = ((CalraTec.ILNetworkService)(this)).GetEmployeesByAccessLevel(inValue);
            // Returns the array from GetEmployeesByAccessLevelResult.
            return retVal.GetEmployeesByAccessLevelResult;
        }
        
        /// <summary>
        /// Channel-native async form.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetEmployeesByAccessLevelResponse> CalraTec.ILNetworkService.GetEmployeesByAccessLevelAsync(CalraTec.GetEmployeesByAccessLevelRequest request)
        {
            return base.Channel.GetEmployeesByAccessLevelAsync(request);
        }
        
        /// <summary>
        /// The awaited response holds the array in GetEmployeesByAccessLevelResult.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetEmployeesByAccessLevelResponse> GetEmployeesByAccessLevelAsync(string accessLevelId)
        {
            CalraTec.GetEmployeesByAccessLevelRequest inValue = new CalraTec.GetEmployeesByAccessLevelRequest();
            inValue.accessLevelId = accessLevelId;
            return ((CalraTec.ILNetworkService)(this)).GetEmployeesByAccessLevelAsync(inValue);
        }
        
        /// <summary>
        /// Forwards the key request for one employee to the channel.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        CalraTec.GetAcsKeysForEmployeeResponse CalraTec.ILNetworkService.GetAcsKeysForEmployee(CalraTec.GetAcsKeysForEmployeeRequest request)
        {
            return base.Channel.GetAcsKeysForEmployee(request);
        }
        
        /// <summary>
        /// Takes an employee id and returns the AcsKeyInfo array from the reply.
        /// </summary>
        public CalraTec.AcsKeyInfo[] GetAcsKeysForEmployee(string employeeId)
        {
            CalraTec.GetAcsKeysForEmployeeRequest inValue = new CalraTec.GetAcsKeysForEmployeeRequest();
            inValue.employeeId = employeeId;
            CalraTec.GetAcsKeysForEmployeeResponse retVal = ((CalraTec.ILNetworkService)(this)).GetAcsKeysForEmployee(inValue);
            // The array is returned as the reply holds it, empty or null included.
            return retVal.GetAcsKeysForEmployeeResult;
        }
    }
}
