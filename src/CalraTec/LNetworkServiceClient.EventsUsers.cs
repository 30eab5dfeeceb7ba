/*
 * Exposes event-log, user, user-group and claim queries of ILNetworkService as a client proxy
 * built on ClientBase. Each operation pairs an explicit interface member, which hands a ready
 * request message to base.Channel, with a public wrapper that takes plain arguments, copies each
 * into a new request object field by field and calls that member through an interface cast. The
 * sync wrappers unwrap the response and return only its result member. The async wrappers return
 * the Task of the whole response message instead. Beyond what ClientBase holds, no state is kept
 * here, and no argument is checked or exception caught.
 */
namespace CalraTec {
    using SyteLin.RusGuard.DAL.Entities.Entity.Security;
    using System.ServiceModel;
    using System.Threading.Tasks;
    using System;
    using System.ComponentModel;
    
    
    public partial class LNetworkServiceClient : System.ServiceModel.ClientBase<CalraTec.ILNetworkService>, CalraTec.ILNetworkService {
        /// <summary>
        /// Packs the eleven query arguments into a GetEventsRequest and returns only the LogData
        /// carried back in the response. Nothing here checks them. A null or empty array, an
        /// inverted fromDateTime/toDateTime pair or a zero or negative page value all go out
        /// unchanged, and any exception from the channel reaches the caller.
        /// </summary>
        public LogData GetEvents(long fromMessageId, DateTime fromDateTime, DateTime toDateTime, LogMsgType[] msgTypes, LogMsgSubType[] msgSubTypes, string[] subjectIDs, LogSubjectType subjectType, int pageNumber, int pageSize, LogMessageSortedColumn sortedColumn, SortOrder sortOrder) {
            // A fresh request object per call is kept in a local, so two calls made at once on
            // this client never write into the same message.
            GetEventsRequest inValue = new GetEventsRequest();
            // fromMessageId and the date window are both copied, and this code does not choose one
            // over the other or derive either from the other.
            inValue.fromMessageId = fromMessageId;
            inValue.fromDateTime = fromDateTime;
            inValue.toDateTime = toDateTime;
            inValue.msgTypes = msgTypes;
            inValue.msgSubTypes = msgSubTypes;
            inValue.subjectIDs = subjectIDs;
            inValue.subjectType = subjectType;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            // The cast is required because the request-message overload is an explicit interface
            // member. It can only be named through an ILNetworkService reference, so without the
            // cast the call would not resolve to it at all.
            GetEventsResponse retVal = ((CalraTec.ILNetworkService)(this)).GetEvents(inValue);
            // If the response object were null, reading its result member would throw
            // NullReferenceException, because no null check is made before the member access.
            return retVal.GetEventsResult;
        }
        
        /// <summary>
        /// Message-level member, hidden from default IntelliSense listings by EditorBrowsable
        /// Advanced. It passes the request straight to the channel and returns the channel's task
        /// without awaiting it, so completion, faults and cancellation all come from the channel
        /// unchanged.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetEventsResponse> CalraTec.ILNetworkService.GetEventsAsync(CalraTec.GetEventsRequest request) {
            return base.Channel.GetEventsAsync(request);
        }
        
        /// <summary>
        /// Async counterpart of GetEvents that fills the same eleven request fields. It returns
        /// Task&lt;GetEventsResponse&gt; rather than LogData, so the caller must read
        /// GetEventsResult from the completed response.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetEventsResponse> GetEventsAsync(long fromMessageId, DateTime fromDateTime, DateTime toDateTime, LogMsgType[] msgTypes, LogMsgSubType[] msgSubTypes, string[] subjectIDs, LogSubjectType subjectType, int pageNumber, int pageSize, LogMessageSortedColumn sortedColumn, SortOrder sortOrder) {
            // All fields are set before the channel is called, so the request is complete by the
            // time the task exists.
            CalraTec.GetEventsRequest inValue = new CalraTec.GetEventsRequest();
            inValue.fromMessageId = fromMessageId;
            inValue.fromDateTime = fromDateTime;
            inValue.toDateTime = toDateTime;
            inValue.msgTypes = msgTypes;
            inValue.msgSubTypes = msgSubTypes;
            inValue.subjectIDs = subjectIDs;
            inValue.subjectType = subjectType;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            // The channel's task is returned as is, with no async state machine. An exception the
            // channel throws while starting the call escapes from this method at once, while a
            // failure of the operation itself appears only when the task is awaited.
            return ((CalraTec.ILNetworkService)(this)).GetEventsAsync(inValue);
        }
        
        /// <summary>
        /// Sends the last-event request unchanged over the channel and returns the response
        /// message. As a synchronous channel call, it holds the calling thread until the reply
        /// arrives or the call fails.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        CalraTec.GetLastEventResponse CalraTec.ILNetworkService.GetLastEvent(CalraTec.GetLastEventRequest request) {
            return base.Channel.GetLastEvent(request);
        }
        
        /// <summary>
        /// Takes only the type, subtype and subject filters of GetEvents. There is no date window,
        /// starting message id, paging or sort, and the LogData of the response is returned.
        /// </summary>
        public LogData GetLastEvent(LogMsgType[] msgTypes, LogMsgSubType[] msgSubTypes, string[] subjectIDs, LogSubjectType subjectType) {
            GetLastEventRequest inValue = new GetLastEventRequest();
            inValue.msgTypes = msgTypes;
            inValue.msgSubTypes = msgSubTypes;
            inValue.subjectIDs = subjectIDs;
            inValue.subjectType = subjectType;
            // Goes through the interface cast to the explicit member above, which is what reaches
            // base.Channel for this operation.
            GetLastEventResponse retVal = ((ILNetworkService)(this)).GetLastEvent(inValue);
            // The result member is read only after the synchronous call has returned, so an
            // exception from the call means this line never runs.
            return retVal.GetLastEventResult;
        }
        
        /// <summary>
        /// Returns the channel's task for the last-event request directly. Nothing is awaited or
        /// wrapped here.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetLastEventResponse> CalraTec.ILNetworkService.GetLastEventAsync(CalraTec.GetLastEventRequest request) {
            return base.Channel.GetLastEventAsync(request);
        }
        
        /// <summary>
        /// Builds the same four-field request as GetLastEvent, but hands back the response task.
        /// The caller unwraps GetLastEventResult after awaiting it.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetLastEventResponse> GetLastEventAsync(LogMsgType[] msgTypes, LogMsgSubType[] msgSubTypes, string[] subjectIDs, LogSubjectType subjectType) {
            CalraTec.GetLastEventRequest inValue = new CalraTec.GetLastEventRequest();
            inValue.msgTypes = msgTypes;
            inValue.msgSubTypes = msgSubTypes;
            inValue.subjectIDs = subjectIDs;
            inValue.subjectType = subjectType;
            return ((CalraTec.ILNetworkService)(this)).GetLastEventAsync(inValue);
        }
        
        /// <summary>
        /// Forwards the device-filtered request to the channel and returns its response message,
        /// blocking until the call completes.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        CalraTec.GetEventsByDeviceIDsResponse CalraTec.ILNetworkService.GetEventsByDeviceIDs(CalraTec.GetEventsByDeviceIDsRequest request) {
            return base.Channel.GetEventsByDeviceIDs(request);
        }
        
        /// <summary>
        /// Same arguments as GetEvents plus a deviceIDs array placed between msgSubTypes and
        /// subjectIDs. Both of those arrays are string[], so swapping them at a call site still
        /// compiles and silently filters on the wrong list.
        /// </summary>
        public LogData GetEventsByDeviceIDs(long fromMessageId, DateTime fromDateTime, DateTime toDateTime, LogMsgType[] msgTypes, LogMsgSubType[] msgSubTypes, string[] deviceIDs, string[] subjectIDs, LogSubjectType subjectType, int pageNumber, int pageSize, LogMessageSortedColumn sortedColumn, SortOrder sortOrder) {
            GetEventsByDeviceIDsRequest inValue = new GetEventsByDeviceIDsRequest();
            inValue.fromMessageId = fromMessageId;
            inValue.fromDateTime = fromDateTime;
            inValue.toDateTime = toDateTime;
            inValue.msgTypes = msgTypes;
            inValue.msgSubTypes = msgSubTypes;
            // deviceIDs goes into its own request field, separate from subjectIDs, so the two
            // lists travel as distinct filters.
            inValue.deviceIDs = deviceIDs;
            inValue.subjectIDs = subjectIDs;
            inValue.subjectType = subjectType;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            // Resolves to the explicit GetEventsByDeviceIDs member through the cast; only that
            // member talks to the channel.
            GetEventsByDeviceIDsResponse retVal = ((ILNetworkService)(this)).GetEventsByDeviceIDs(inValue);
            // Returns just the LogData and drops the response envelope.
            return retVal.GetEventsByDeviceIDsResult;
        }
        
        /// <summary>
        /// Hands the device-filtered request to the channel unchanged and returns the task the
        /// channel produces.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetEventsByDeviceIDsResponse> CalraTec.ILNetworkService.GetEventsByDeviceIDsAsync(CalraTec.GetEventsByDeviceIDsRequest request) {
            return base.Channel.GetEventsByDeviceIDsAsync(request);
        }
        
        /// <summary>
        /// Twelve-argument async twin of GetEventsByDeviceIDs. The argument order matches the sync
        /// method, so a call can switch between the two without reordering.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetEventsByDeviceIDsResponse> GetEventsByDeviceIDsAsync(long fromMessageId, DateTime fromDateTime, DateTime toDateTime, LogMsgType[] msgTypes, LogMsgSubType[] msgSubTypes, string[] deviceIDs, string[] subjectIDs, LogSubjectType subjectType, int pageNumber, int pageSize, LogMessageSortedColumn sortedColumn, SortOrder sortOrder) {
            CalraTec.GetEventsByDeviceIDsRequest inValue = new CalraTec.GetEventsByDeviceIDsRequest();
            inValue.fromMessageId = fromMessageId;
            inValue.fromDateTime = fromDateTime;
            inValue.toDateTime = toDateTime;
            inValue.msgTypes = msgTypes;
            inValue.msgSubTypes = msgSubTypes;
            inValue.deviceIDs = deviceIDs;
            inValue.subjectIDs = subjectIDs;
            inValue.subjectType = subjectType;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            // The returned task yields the whole GetEventsByDeviceIDsResponse; reading
            // GetEventsByDeviceIDsResult is left to the caller.
            return ((CalraTec.ILNetworkService)(this)).GetEventsByDeviceIDsAsync(inValue);
        }
        
        /// <summary>
        /// Passes the filtered-events request to the channel and returns the reply message. It is
        /// the message-level entry point behind both GetFilteredEvents wrappers in this file.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        CalraTec.GetFilteredEventsResponse CalraTec.ILNetworkService.GetFilteredEvents(CalraTec.GetFilteredEventsRequest request) {
            return base.Channel.GetFilteredEvents(request);
        }
        
        /// <summary>
        /// Widest query in this client: the twelve GetEventsByDeviceIDs arguments plus a second
        /// subject list with its own LogSubjectType and four flags, eighteen in all. Every one is
        /// copied into GetFilteredEventsRequest, and the LogData of the response is returned.
        /// </summary>
        public LogData GetFilteredEvents(long fromMessageId, DateTime fromDateTime, DateTime toDateTime, LogMsgType[] msgTypes, LogMsgSubType[] msgSubTypes, string[] deviceIDs, string[] subjectIDs, LogSubjectType subjectType, int pageNumber, int pageSize, LogMessageSortedColumn sortedColumn, SortOrder sortOrder, bool isShowEventsWithRelatedData, string[] subjectIDs2, LogSubjectType subjectType2, Nullable<bool> isShowRemovedEmployes, bool isEmptyConsider, bool isReturnLogCount) {
            GetFilteredEventsRequest inValue = new GetFilteredEventsRequest();
            inValue.fromMessageId = fromMessageId;
            inValue.fromDateTime = fromDateTime;
            inValue.toDateTime = toDateTime;
            inValue.msgTypes = msgTypes;
            inValue.msgSubTypes = msgSubTypes;
            inValue.deviceIDs = deviceIDs;
            inValue.subjectIDs = subjectIDs;
            inValue.subjectType = subjectType;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            // isShowEventsWithRelatedData is copied as given; what it includes is not decided by
            // this code.
            inValue.isShowEventsWithRelatedData = isShowEventsWithRelatedData;
            // subjectIDs2 and subjectType2 form a second pair, set independently of subjectIDs and
            // subjectType. This code does not merge, compare or order the two pairs.
            inValue.subjectIDs2 = subjectIDs2;
            inValue.subjectType2 = subjectType2;
            // Being Nullable<bool>, this flag keeps three states, so a null argument goes into the
            // request as null rather than being turned into false.
            inValue.isShowRemovedEmployes = isShowRemovedEmployes;
            // isEmptyConsider and isReturnLogCount are plain bools and are always sent. A caller
            // cannot leave them unset, and false is a real value in the request.
            inValue.isEmptyConsider = isEmptyConsider;
            inValue.isReturnLogCount = isReturnLogCount;
            // Calls the explicit GetFilteredEvents member through the interface, the same path the
            // shorter queries use.
            GetFilteredEventsResponse retVal = ((ILNetworkService)(this)).GetFilteredEvents(inValue);
            return retVal.GetFilteredEventsResult;
        }
        
        /// <summary>
        /// Returns the channel's task for the filtered request without awaiting it.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetFilteredEventsResponse> CalraTec.ILNetworkService.GetFilteredEventsAsync(CalraTec.GetFilteredEventsRequest request) {
            return base.Channel.GetFilteredEventsAsync(request);
        }
        
        /// <summary>
        /// Async form of GetFilteredEvents with the identical eighteen parameters in the identical
        /// order. The task resolves to the full response, not to LogData.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetFilteredEventsResponse> GetFilteredEventsAsync(long fromMessageId, DateTime fromDateTime, DateTime toDateTime, LogMsgType[] msgTypes, LogMsgSubType[] msgSubTypes, string[] deviceIDs, string[] subjectIDs, LogSubjectType subjectType, int pageNumber, int pageSize, LogMessageSortedColumn sortedColumn, SortOrder sortOrder, bool isShowEventsWithRelatedData, string[] subjectIDs2, LogSubjectType subjectType2, Nullable<bool> isShowRemovedEmployes, bool isEmptyConsider, bool isReturnLogCount) {
            CalraTec.GetFilteredEventsRequest inValue = new CalraTec.GetFilteredEventsRequest();
            inValue.fromMessageId = fromMessageId;
            inValue.fromDateTime = fromDateTime;
            inValue.toDateTime = toDateTime;
            inValue.msgTypes = msgTypes;
            inValue.msgSubTypes = msgSubTypes;
            inValue.deviceIDs = deviceIDs;
            inValue.subjectIDs = subjectIDs;
            inValue.subjectType = subjectType;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            inValue.isShowEventsWithRelatedData = isShowEventsWithRelatedData;
            inValue.subjectIDs2 = subjectIDs2;
            inValue.subjectType2 = subjectType2;
            // The nullable flag is passed through here too, so null and false stay distinct on the
            // async path as well.
            inValue.isShowRemovedEmployes = isShowRemovedEmployes;
            inValue.isEmptyConsider = isEmptyConsider;
            inValue.isReturnLogCount = isReturnLogCount;
            // Any error thrown while the channel starts the call leaves this method at once; later
            // failures show up only when the task is awaited.
            return ((CalraTec.ILNetworkService)(this)).GetFilteredEventsAsync(inValue);
        }
        
        /// <summary>
        /// Sends the last-event-by-device request unchanged and returns the response message from
        /// the channel.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        CalraTec.GetLastEventByDeviceIDsResponse CalraTec.ILNetworkService.GetLastEventByDeviceIDs(CalraTec.GetLastEventByDeviceIDsRequest request) {
            return base.Channel.GetLastEventByDeviceIDs(request);
        }
        
        /// <summary>
        /// GetLastEvent with an added deviceIDs list placed before subjectIDs. Both are string[],
        /// so keep the order at call sites; no paging, dates or sort are involved.
        /// </summary>
        public LogData GetLastEventByDeviceIDs(LogMsgType[] msgTypes, LogMsgSubType[] msgSubTypes, string[] deviceIDs, string[] subjectIDs, LogSubjectType subjectType) {
            GetLastEventByDeviceIDsRequest inValue = new GetLastEventByDeviceIDsRequest();
            inValue.msgTypes = msgTypes;
            inValue.msgSubTypes = msgSubTypes;
            inValue.deviceIDs = deviceIDs;
            inValue.subjectIDs = subjectIDs;
            inValue.subjectType = subjectType;
            // Dispatches through the interface cast to the explicit member, which forwards to
            // base.Channel.
            GetLastEventByDeviceIDsResponse retVal = ((ILNetworkService)(this)).GetLastEventByDeviceIDs(inValue);
            return retVal.GetLastEventByDeviceIDsResult;
        }
        
        /// <summary>
        /// Returns the channel's task for this request directly.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetLastEventByDeviceIDsResponse> CalraTec.ILNetworkService.GetLastEventByDeviceIDsAsync(CalraTec.GetLastEventByDeviceIDsRequest request) {
            return base.Channel.GetLastEventByDeviceIDsAsync(request);
        }
        
        /// <summary>
        /// Fills the same five fields as the sync version and returns the response task for the
        /// caller to unwrap.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetLastEventByDeviceIDsResponse> GetLastEventByDeviceIDsAsync(LogMsgType[] msgTypes, LogMsgSubType[] msgSubTypes, string[] deviceIDs, string[] subjectIDs, LogSubjectType subjectType) {
            CalraTec.GetLastEventByDeviceIDsRequest inValue = new CalraTec.GetLastEventByDeviceIDsRequest();
            inValue.msgTypes = msgTypes;
            inValue.msgSubTypes = msgSubTypes;
            inValue.deviceIDs = deviceIDs;
            inValue.subjectIDs = subjectIDs;
            inValue.subjectType = subjectType;
            return ((CalraTec.ILNetworkService)(this)).GetLastEventByDeviceIDsAsync(inValue);
        }
        
        /// <summary>
        /// Forwards the device-type-filtered request to the channel and returns the response
        /// message.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        CalraTec.GetEventsByDeviceTypesResponse CalraTec.ILNetworkService.GetEventsByDeviceTypes(CalraTec.GetEventsByDeviceTypesRequest request) {
            return base.Channel.GetEventsByDeviceTypes(request);
        }
        
        /// <summary>
        /// Like GetEventsByDeviceIDs, but filters by deviceTypes, which is typed string[], not an
        /// enum. The values are sent verbatim, with no check that they name a known type.
        /// </summary>
        public LogData GetEventsByDeviceTypes(long fromMessageId, DateTime fromDateTime, DateTime toDateTime, LogMsgType[] msgTypes, LogMsgSubType[] msgSubTypes, string[] deviceTypes, string[] subjectIDs, LogSubjectType subjectType, int pageNumber, int pageSize, LogMessageSortedColumn sortedColumn, SortOrder sortOrder) {
            GetEventsByDeviceTypesRequest inValue = new GetEventsByDeviceTypesRequest();
            inValue.fromMessageId = fromMessageId;
            inValue.fromDateTime = fromDateTime;
            inValue.toDateTime = toDateTime;
            inValue.msgTypes = msgTypes;
            inValue.msgSubTypes = msgSubTypes;
            // deviceTypes fills its own request field in the slot deviceIDs takes in the sibling
            // query, and sits next to subjectIDs with the same string[] type.
            inValue.deviceTypes = deviceTypes;
            inValue.subjectIDs = subjectIDs;
            inValue.subjectType = subjectType;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            // Goes through the explicit interface member, which in turn calls base.Channel.
            GetEventsByDeviceTypesResponse retVal = ((ILNetworkService)(this)).GetEventsByDeviceTypes(inValue);
            return retVal.GetEventsByDeviceTypesResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetEventsByDeviceTypesResponse> CalraTec.ILNetworkService.GetEventsByDeviceTypesAsync(CalraTec.GetEventsByDeviceTypesRequest request) {
            // Hands the device-type request to the channel and returns the resulting task
            // unchanged.
            return base.Channel.GetEventsByDeviceTypesAsync(request);
        }
        
        /// <summary>
        /// Async counterpart with the same twelve parameters. Its task yields
        /// GetEventsByDeviceTypesResponse, whose GetEventsByDeviceTypesResult holds the LogData.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetEventsByDeviceTypesResponse> GetEventsByDeviceTypesAsync(long fromMessageId, DateTime fromDateTime, DateTime toDateTime, LogMsgType[] msgTypes, LogMsgSubType[] msgSubTypes, string[] deviceTypes, string[] subjectIDs, LogSubjectType subjectType, int pageNumber, int pageSize, LogMessageSortedColumn sortedColumn, SortOrder sortOrder) {
            CalraTec.GetEventsByDeviceTypesRequest inValue = new CalraTec.GetEventsByDeviceTypesRequest();
            inValue.fromMessageId = fromMessageId;
            inValue.fromDateTime = fromDateTime;
            inValue.toDateTime = toDateTime;
            inValue.msgTypes = msgTypes;
            inValue.msgSubTypes = msgSubTypes;
            inValue.deviceTypes = deviceTypes;
            inValue.subjectIDs = subjectIDs;
            inValue.subjectType = subjectType;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            return ((CalraTec.ILNetworkService)(this)).GetEventsByDeviceTypesAsync(inValue);
        }
        
        /// <summary>
        /// Sends the last-event-by-device-type request over the channel and returns the reply
        /// message.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        CalraTec.GetLastEventByDeviceTypesResponse CalraTec.ILNetworkService.GetLastEventByDeviceTypes(CalraTec.GetLastEventByDeviceTypesRequest request) {
            return base.Channel.GetLastEventByDeviceTypes(request);
        }
        
        /// <summary>
        /// Five-argument last-event query keyed by device types instead of device ids. The LogData
        /// from the response is returned.
        /// </summary>
        public LogData GetLastEventByDeviceTypes(LogMsgType[] msgTypes, LogMsgSubType[] msgSubTypes, string[] deviceTypes, string[] subjectIDs, LogSubjectType subjectType) {
            GetLastEventByDeviceTypesRequest inValue = new GetLastEventByDeviceTypesRequest();
            inValue.msgTypes = msgTypes;
            inValue.msgSubTypes = msgSubTypes;
            inValue.deviceTypes = deviceTypes;
            inValue.subjectIDs = subjectIDs;
            inValue.subjectType = subjectType;
            GetLastEventByDeviceTypesResponse retVal = ((ILNetworkService)(this)).GetLastEventByDeviceTypes(inValue);
            return retVal.GetLastEventByDeviceTypesResult;
        }
        
        /// <summary>
        /// Returns the channel task for the last-event-by-device-type request without awaiting it.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetLastEventByDeviceTypesResponse> CalraTec.ILNetworkService.GetLastEventByDeviceTypesAsync(CalraTec.GetLastEventByDeviceTypesRequest request) {
            return base.Channel.GetLastEventByDeviceTypesAsync(request);
        }
        
        /// <summary>
        /// Copies the five filters into a new request and returns the response task, leaving
        /// unwrapping to the caller.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetLastEventByDeviceTypesResponse> GetLastEventByDeviceTypesAsync(LogMsgType[] msgTypes, LogMsgSubType[] msgSubTypes, string[] deviceTypes, string[] subjectIDs, LogSubjectType subjectType) {
            CalraTec.GetLastEventByDeviceTypesRequest inValue = new CalraTec.GetLastEventByDeviceTypesRequest();
            inValue.msgTypes = msgTypes;
            inValue.msgSubTypes = msgSubTypes;
            inValue.deviceTypes = deviceTypes;
            inValue.subjectIDs = subjectIDs;
            inValue.subjectType = subjectType;
            return ((CalraTec.ILNetworkService)(this)).GetLastEventByDeviceTypesAsync(inValue);
        }
        
        /// <summary>
        /// Forwards the single-user request to the channel and returns the response message.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        CalraTec.GetUserResponse CalraTec.ILNetworkService.GetUser(CalraTec.GetUserRequest request) {
            return base.Channel.GetUser(request);
        }
        
        /// <summary>
        /// Looks up one user by id and returns the LUser from the response. The id is sent as
        /// given, with no trimming or null check, and whatever the response carries, null included,
        /// is returned as is.
        /// </summary>
        public CalraTec.LUser GetUser(string id) {
            CalraTec.GetUserRequest inValue = new CalraTec.GetUserRequest();
            inValue.id = id;
            CalraTec.GetUserResponse retVal = ((CalraTec.ILNetworkService)(this)).GetUser(inValue);
            return retVal.GetUserResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetUserResponse> CalraTec.ILNetworkService.GetUserAsync(CalraTec.GetUserRequest request) {
            return base.Channel.GetUserAsync(request);
        }
        
        /// <summary>
        /// Async lookup by id. It returns Task&lt;GetUserResponse&gt;, so GetUserResult must be
        /// read after awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetUserResponse> GetUserAsync(string id) {
            CalraTec.GetUserRequest inValue = new CalraTec.GetUserRequest();
            inValue.id = id;
            return ((CalraTec.ILNetworkService)(this)).GetUserAsync(inValue);
        }
        
        /// <summary>
        /// Sends the operator request unchanged over the channel and returns its response.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        CalraTec.GetOperatorResponse CalraTec.ILNetworkService.GetOperator(CalraTec.GetOperatorRequest request) {
            return base.Channel.GetOperator(request);
        }
        
        /// <summary>
        /// Returns the same LUser type as GetUser but keys the lookup on a login string instead of
        /// an id. Passing an id here, or a login to GetUser, still compiles because both are
        /// strings.
        /// </summary>
        public CalraTec.LUser GetOperator(string login) {
            CalraTec.GetOperatorRequest inValue = new CalraTec.GetOperatorRequest();
            inValue.login = login;
            CalraTec.GetOperatorResponse retVal = ((CalraTec.ILNetworkService)(this)).GetOperator(inValue);
            return retVal.GetOperatorResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetOperatorResponse> CalraTec.ILNetworkService.GetOperatorAsync(CalraTec.GetOperatorRequest request) {
            return base.Channel.GetOperatorAsync(request);
        }
        
        /// <summary>
        /// Async lookup by login that returns the whole GetOperatorResponse task.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetOperatorResponse> GetOperatorAsync(string login) {
            CalraTec.GetOperatorRequest inValue = new CalraTec.GetOperatorRequest();
            inValue.login = login;
            return ((CalraTec.ILNetworkService)(this)).GetOperatorAsync(inValue);
        }
        
        /// <summary>
        /// Passes the paged user-list request to the channel and returns the reply message.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        CalraTec.GetUsersResponse CalraTec.ILNetworkService.GetUsers(CalraTec.GetUsersRequest request) {
            return base.Channel.GetUsers(request);
        }
        
        /// <summary>
        /// Paged user listing that returns LUsersData. It sorts with UserSortedColumn, a different
        /// enum from the log queries' LogMessageSortedColumn, while SortOrder is shared with them.
        /// </summary>
        public CalraTec.LUsersData GetUsers(int pageNumber, int pageSize, UserSortedColumn sortedColumn, SortOrder sortOrder) {
            CalraTec.GetUsersRequest inValue = new CalraTec.GetUsersRequest();
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            CalraTec.GetUsersResponse retVal = ((CalraTec.ILNetworkService)(this)).GetUsers(inValue);
            return retVal.GetUsersResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetUsersResponse> CalraTec.ILNetworkService.GetUsersAsync(CalraTec.GetUsersRequest request) {
            return base.Channel.GetUsersAsync(request);
        }
        
        /// <summary>
        /// Async paged listing with the same four arguments; the task yields the response envelope.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetUsersResponse> GetUsersAsync(int pageNumber, int pageSize, UserSortedColumn sortedColumn, SortOrder sortOrder) {
            CalraTec.GetUsersRequest inValue = new CalraTec.GetUsersRequest();
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            return ((CalraTec.ILNetworkService)(this)).GetUsersAsync(inValue);
        }
        
        /// <summary>
        /// Forwards the single-group request and returns the response message.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        CalraTec.GetUserGroupResponse CalraTec.ILNetworkService.GetUserGroup(CalraTec.GetUserGroupRequest request) {
            return base.Channel.GetUserGroup(request);
        }
        
        /// <summary>
        /// Fetches one user group by id and returns the LUserGroup from the response, with no check
        /// on the id.
        /// </summary>
        public CalraTec.LUserGroup GetUserGroup(string id) {
            CalraTec.GetUserGroupRequest inValue = new CalraTec.GetUserGroupRequest();
            inValue.id = id;
            CalraTec.GetUserGroupResponse retVal = ((CalraTec.ILNetworkService)(this)).GetUserGroup(inValue);
            return retVal.GetUserGroupResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetUserGroupResponse> CalraTec.ILNetworkService.GetUserGroupAsync(CalraTec.GetUserGroupRequest request) {
            return base.Channel.GetUserGroupAsync(request);
        }
        
        /// <summary>
        /// Async group lookup returning the full response task.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetUserGroupResponse> GetUserGroupAsync(string id) {
            CalraTec.GetUserGroupRequest inValue = new CalraTec.GetUserGroupRequest();
            inValue.id = id;
            return ((CalraTec.ILNetworkService)(this)).GetUserGroupAsync(inValue);
        }
        
        /// <summary>
        /// Sends the paged group-list request to the channel unchanged.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        CalraTec.GetUserGroupsResponse CalraTec.ILNetworkService.GetUserGroups(CalraTec.GetUserGroupsRequest request) {
            return base.Channel.GetUserGroups(request);
        }
        
        /// <summary>
        /// Paged group listing that returns LUserGroupsData and sorts with UserGroupSortedColumn.
        /// </summary>
        public CalraTec.LUserGroupsData GetUserGroups(int pageNumber, int pageSize, UserGroupSortedColumn sortedColumn, SortOrder sortOrder) {
            CalraTec.GetUserGroupsRequest inValue = new CalraTec.GetUserGroupsRequest();
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            CalraTec.GetUserGroupsResponse retVal = ((CalraTec.ILNetworkService)(this)).GetUserGroups(inValue);
            return retVal.GetUserGroupsResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetUserGroupsResponse> CalraTec.ILNetworkService.GetUserGroupsAsync(CalraTec.GetUserGroupsRequest request) {
            return base.Channel.GetUserGroupsAsync(request);
        }
        
        /// <summary>
        /// Async group listing with the same paging and sort arguments, returning the response
        /// task.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetUserGroupsResponse> GetUserGroupsAsync(int pageNumber, int pageSize, UserGroupSortedColumn sortedColumn, SortOrder sortOrder) {
            CalraTec.GetUserGroupsRequest inValue = new CalraTec.GetUserGroupsRequest();
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            return ((CalraTec.ILNetworkService)(this)).GetUserGroupsAsync(inValue);
        }
        
        /// <summary>
        /// Forwards the groups-of-a-user request to the channel and returns its reply.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        CalraTec.GetUserGroupsByUserIDResponse CalraTec.ILNetworkService.GetUserGroupsByUserID(CalraTec.GetUserGroupsByUserIDRequest request) {
            return base.Channel.GetUserGroupsByUserID(request);
        }
        
        /// <summary>
        /// Lists the groups of one user with paging and sort. It returns the same LUserGroupsData
        /// and UserGroupSortedColumn as GetUserGroups, so results of both can be handled by the
        /// same code.
        /// </summary>
        public CalraTec.LUserGroupsData GetUserGroupsByUserID(string userID, int pageNumber, int pageSize, UserGroupSortedColumn sortedColumn, SortOrder sortOrder) {
            CalraTec.GetUserGroupsByUserIDRequest inValue = new CalraTec.GetUserGroupsByUserIDRequest();
            inValue.userID = userID;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            CalraTec.GetUserGroupsByUserIDResponse retVal = ((CalraTec.ILNetworkService)(this)).GetUserGroupsByUserID(inValue);
            return retVal.GetUserGroupsByUserIDResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetUserGroupsByUserIDResponse> CalraTec.ILNetworkService.GetUserGroupsByUserIDAsync(CalraTec.GetUserGroupsByUserIDRequest request) {
            return base.Channel.GetUserGroupsByUserIDAsync(request);
        }
        
        /// <summary>
        /// Async variant; userID comes first, ahead of the four paging and sort arguments, as in
        /// the sync method.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetUserGroupsByUserIDResponse> GetUserGroupsByUserIDAsync(string userID, int pageNumber, int pageSize, UserGroupSortedColumn sortedColumn, SortOrder sortOrder) {
            CalraTec.GetUserGroupsByUserIDRequest inValue = new CalraTec.GetUserGroupsByUserIDRequest();
            inValue.userID = userID;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            return ((CalraTec.ILNetworkService)(this)).GetUserGroupsByUserIDAsync(inValue);
        }
        
        /// <summary>
        /// Passes the users-of-a-group request to the channel and returns the response message.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        CalraTec.GetUsersByUserGroupIDResponse CalraTec.ILNetworkService.GetUsersByUserGroupID(CalraTec.GetUsersByUserGroupIDRequest request) {
            return base.Channel.GetUsersByUserGroupID(request);
        }
        
        /// <summary>
        /// Inverse of GetUserGroupsByUserID: lists the users of one group, paged and sorted with
        /// UserSortedColumn, as LUsersData.
        /// </summary>
        public CalraTec.LUsersData GetUsersByUserGroupID(string userGroupID, int pageNumber, int pageSize, UserSortedColumn sortedColumn, SortOrder sortOrder) {
            CalraTec.GetUsersByUserGroupIDRequest inValue = new CalraTec.GetUsersByUserGroupIDRequest();
            inValue.userGroupID = userGroupID;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            CalraTec.GetUsersByUserGroupIDResponse retVal = ((CalraTec.ILNetworkService)(this)).GetUsersByUserGroupID(inValue);
            return retVal.GetUsersByUserGroupIDResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetUsersByUserGroupIDResponse> CalraTec.ILNetworkService.GetUsersByUserGroupIDAsync(CalraTec.GetUsersByUserGroupIDRequest request) {
            return base.Channel.GetUsersByUserGroupIDAsync(request);
        }
        
        /// <summary>
        /// Async variant returning Task&lt;GetUsersByUserGroupIDResponse&gt; for the caller to
        /// unwrap.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetUsersByUserGroupIDResponse> GetUsersByUserGroupIDAsync(string userGroupID, int pageNumber, int pageSize, UserSortedColumn sortedColumn, SortOrder sortOrder) {
            CalraTec.GetUsersByUserGroupIDRequest inValue = new CalraTec.GetUsersByUserGroupIDRequest();
            inValue.userGroupID = userGroupID;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            return ((CalraTec.ILNetworkService)(this)).GetUsersByUserGroupIDAsync(inValue);
        }
        
        /// <summary>
        /// Forwards the single-claim request over the channel and returns its reply.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        CalraTec.GetClaimResponse CalraTec.ILNetworkService.GetClaim(CalraTec.GetClaimRequest request) {
            return base.Channel.GetClaim(request);
        }
        
        /// <summary>
        /// Fetches one ClaimInfo by claimId, sent exactly as given.
        /// </summary>
        public CalraTec.ClaimInfo GetClaim(string claimId) {
            CalraTec.GetClaimRequest inValue = new CalraTec.GetClaimRequest();
            inValue.claimId = claimId;
            CalraTec.GetClaimResponse retVal = ((CalraTec.ILNetworkService)(this)).GetClaim(inValue);
            return retVal.GetClaimResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetClaimResponse> CalraTec.ILNetworkService.GetClaimAsync(CalraTec.GetClaimRequest request) {
            return base.Channel.GetClaimAsync(request);
        }
        
        /// <summary>
        /// Async claim lookup that returns the response task, not the ClaimInfo.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetClaimResponse> GetClaimAsync(string claimId) {
            CalraTec.GetClaimRequest inValue = new CalraTec.GetClaimRequest();
            inValue.claimId = claimId;
            return ((CalraTec.ILNetworkService)(this)).GetClaimAsync(inValue);
        }
        
        /// <summary>
        /// Sends the group-claims request to the channel and returns the response message.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        CalraTec.GetClaimsForUserGroupResponse CalraTec.ILNetworkService.GetClaimsForUserGroup(CalraTec.GetClaimsForUserGroupRequest request) {
            return base.Channel.GetClaimsForUserGroup(request);
        }
        
        /// <summary>
        /// Returns the ClaimInfo array for one user group straight from the response. No copy or
        /// empty-array substitution is made here, so a null array from the response reaches the
        /// caller as null.
        /// </summary>
        public CalraTec.ClaimInfo[] GetClaimsForUserGroup(string userGroupId) {
            CalraTec.GetClaimsForUserGroupRequest inValue = new CalraTec.GetClaimsForUserGroupRequest();
            inValue.userGroupId = userGroupId;
            CalraTec.GetClaimsForUserGroupResponse retVal = ((CalraTec.ILNetworkService)(this)).GetClaimsForUserGroup(inValue);
            return retVal.GetClaimsForUserGroupResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetClaimsForUserGroupResponse> CalraTec.ILNetworkService.GetClaimsForUserGroupAsync(CalraTec.GetClaimsForUserGroupRequest request) {
            return base.Channel.GetClaimsForUserGroupAsync(request);
        }
        
        /// <summary>
        /// Async form returning the response task; GetClaimsForUserGroupResult holds the array.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetClaimsForUserGroupResponse> GetClaimsForUserGroupAsync(string userGroupId) {
            CalraTec.GetClaimsForUserGroupRequest inValue = new CalraTec.GetClaimsForUserGroupRequest();
            inValue.userGroupId = userGroupId;
            return ((CalraTec.ILNetworkService)(this)).GetClaimsForUserGroupAsync(inValue);
        }
        
        /// <summary>
        /// Forwards the claims-by-user-id request to the channel unchanged.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        CalraTec.GetClaimsForUserByUserIdResponse CalraTec.ILNetworkService.GetClaimsForUserByUserId(CalraTec.GetClaimsForUserByUserIdRequest request) {
            return base.Channel.GetClaimsForUserByUserId(request);
        }
        
        /// <summary>
        /// Returns the ClaimInfo array for a user identified by id, taken as is from the response.
        /// </summary>
        public CalraTec.ClaimInfo[] GetClaimsForUserByUserId(string userId) {
            CalraTec.GetClaimsForUserByUserIdRequest inValue = new CalraTec.GetClaimsForUserByUserIdRequest();
            inValue.userId = userId;
            CalraTec.GetClaimsForUserByUserIdResponse retVal = ((CalraTec.ILNetworkService)(this)).GetClaimsForUserByUserId(inValue);
            return retVal.GetClaimsForUserByUserIdResult;
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetClaimsForUserByUserIdResponse> CalraTec.ILNetworkService.GetClaimsForUserByUserIdAsync(CalraTec.GetClaimsForUserByUserIdRequest request) {
            return base.Channel.GetClaimsForUserByUserIdAsync(request);
        }
        
        /// <summary>
        /// Async form keyed by user id, returning the whole response task.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetClaimsForUserByUserIdResponse> GetClaimsForUserByUserIdAsync(string userId) {
            CalraTec.GetClaimsForUserByUserIdRequest inValue = new CalraTec.GetClaimsForUserByUserIdRequest();
            inValue.userId = userId;
            return ((CalraTec.ILNetworkService)(this)).GetClaimsForUserByUserIdAsync(inValue);
        }
        
        /// <summary>
        /// Sends the claims-by-login request to the channel and returns the reply message.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        CalraTec.GetClaimsForUserByUserLoginResponse CalraTec.ILNetworkService.GetClaimsForUserByUserLogin(CalraTec.GetClaimsForUserByUserLoginRequest request) {
            return base.Channel.GetClaimsForUserByUserLogin(request);
        }
        
        /// <summary>
        /// Same ClaimInfo array result as GetClaimsForUserByUserId, but keyed on a login string.
        /// Both keys are strings, so mixing them up compiles.
        /// </summary>
        public CalraTec.ClaimInfo[] GetClaimsForUserByUserLogin(string login) {
            CalraTec.GetClaimsForUserByUserLoginRequest inValue = new CalraTec.GetClaimsForUserByUserLoginRequest();
            inValue.login = login;
            CalraTec.GetClaimsForUserByUserLoginResponse retVal = ((CalraTec.ILNetworkService)(this)).GetClaimsForUserByUserLogin(inValue);
            return retVal.GetClaimsForUserByUserLoginResult;
        }
        
        /// <summary>
        /// Returns the channel's task for the claims-by-login request without awaiting it. The
        /// caller reads GetClaimsForUserByUserLoginResult from the completed response.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetClaimsForUserByUserLoginResponse> CalraTec.ILNetworkService.GetClaimsForUserByUserLoginAsync(CalraTec.GetClaimsForUserByUserLoginRequest request) {
            return base.Channel.GetClaimsForUserByUserLoginAsync(request);
        }
    }
}
