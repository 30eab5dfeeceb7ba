/*
 * Forwards calls about user passes, reactions and their actions, reports and report parameters to
 * a remote service through the WCF channel that ClientBase holds. Each operation has an explicit
 * ILNetworkService member that hands a request message straight to base.Channel. Most operations
 * also have a public member that builds that request from plain arguments and calls the explicit
 * member through an interface cast. The synchronous public forms then unwrap the single result
 * property, while the async forms return the response message task unchanged. This class keeps no
 * state of its own beyond ClientBase, and every call needs a channel that is still open and not
 * faulted.
 */
namespace CalraTec {
    using SyteLin.BeltaNo.DAL.Entities.Entity.Branch;
    public partial class LNetworkServiceClient : System.ServiceModel.ClientBase<ILNetworkService>, ILNetworkService {
        
        /// <summary>
        /// EditorBrowsableState.Advanced keeps this request-message form out of default
        /// IntelliSense lists. As an explicit implementation it can only be reached through an
        /// ILNetworkService reference, never through the class type. It passes the request to
        /// base.Channel without changing it, so transport errors and service faults reach the
        /// caller as exceptions raised by the channel call.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetUserPassesResponse ILNetworkService.GetUserPasses(CalraTec.GetUserPassesRequest request) {
            return base.Channel.GetUserPasses(request);
        }
        
        /// <summary>
        /// The request built here has no fields to set, because the operation takes no arguments.
        /// The array returned is whatever the service placed in GetUserPassesResult; this method
        /// does no null or empty check, so callers must handle both.
        /// </summary>
        public UserPassSlimData[] GetUserPasses() {
            CalraTec.GetUserPassesRequest inValue = new CalraTec.GetUserPassesRequest();
            // The cast to ILNetworkService is needed because the explicit member above has no
            // public name on the class. Without the cast the call would not compile, since the
            // class exposes no public overload that takes the request type. The same cast pattern
            // appears in every wrapper below.
            CalraTec.GetUserPassesResponse retVal = ((CalraTec.ILNetworkService)(this)).GetUserPasses(inValue);
            return retVal.GetUserPassesResult;
        }
        
        /// <summary>
        /// Returns the channel's task without awaiting it, so no continuation runs in this class
        /// and the response message reaches the caller exactly as the channel produced it.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetUserPassesResponse> CalraTec.ILNetworkService.GetUserPassesAsync(CalraTec.GetUserPassesRequest request) {
            return base.Channel.GetUserPassesAsync(request);
        }
        
        /// <summary>
        /// Unlike the synchronous GetUserPasses, this returns Task&lt;GetUserPassesResponse&gt;
        /// rather than the array. After awaiting, callers must read GetUserPassesResult themselves
        /// to get the UserPassSlimData entries.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetUserPassesResponse> GetUserPassesAsync() {
            CalraTec.GetUserPassesRequest inValue = new CalraTec.GetUserPassesRequest();
            return ((CalraTec.ILNetworkService)(this)).GetUserPassesAsync(inValue);
        }
        
        /// <summary>
        /// Sends a LoadUserPassRequest that carries a single id field; the reply's
        /// LoadUserPassResult holds one UserPassFullData object rather than an array.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.LoadUserPassResponse ILNetworkService.LoadUserPass(CalraTec.LoadUserPassRequest request) {
            return base.Channel.LoadUserPass(request);
        }
        
        /// <summary>
        /// Returns the full record for one pass, whereas GetUserPasses returns the slim form for
        /// all of them. The id argument is sent without any check here, so a null, empty or unknown
        /// id is left for the service to reject or answer.
        /// </summary>
        public UserPassFullData LoadUserPass(string id) {
            CalraTec.LoadUserPassRequest inValue = new CalraTec.LoadUserPassRequest();
            inValue.id = id;
            // Goes through the explicit member so that the sync and async paths share the same
            // request type and the same forwarding to base.Channel.
            CalraTec.LoadUserPassResponse retVal = ((CalraTec.ILNetworkService)(this)).LoadUserPass(inValue);
            return retVal.LoadUserPassResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.LoadUserPassResponse> CalraTec.ILNetworkService.LoadUserPassAsync(CalraTec.LoadUserPassRequest request) {
            return base.Channel.LoadUserPassAsync(request);
        }
        
        /// <summary>
        /// Fills the request the same way as LoadUserPass, but hands back the pending response
        /// message; the pass is in LoadUserPassResult once the task completes.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.LoadUserPassResponse> LoadUserPassAsync(string id) {
            CalraTec.LoadUserPassRequest inValue = new CalraTec.LoadUserPassRequest();
            inValue.id = id;
            return ((CalraTec.ILNetworkService)(this)).LoadUserPassAsync(inValue);
        }
        
        /// <summary>
        /// Forwards the parameterless reactions request to the channel; the reply's
        /// GetReactionsResult is a ReactionSlimInfo array.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetReactionsResponse ILNetworkService.GetReactions(CalraTec.GetReactionsRequest request) {
            return base.Channel.GetReactions(request);
        }
        
        /// <summary>
        /// Returns the slim list of reactions. GetReactionFullInfo, further on, takes one id and
        /// returns a ReactionFullInfo, so callers that need detail make a second round trip for
        /// each entry.
        /// </summary>
        public ReactionSlimInfo[] GetReactions() {
            CalraTec.GetReactionsRequest inValue = new CalraTec.GetReactionsRequest();
            CalraTec.GetReactionsResponse retVal = ((CalraTec.ILNetworkService)(this)).GetReactions(inValue);
            return retVal.GetReactionsResult;
        }
        
        /// <summary>
        /// Async counterpart that the public GetReactionsAsync reaches through the interface cast.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetReactionsResponse> CalraTec.ILNetworkService.GetReactionsAsync(CalraTec.GetReactionsRequest request) {
            return base.Channel.GetReactionsAsync(request);
        }
        
        /// <summary>
        /// The request still has to be created even though it has no fields, because the channel
        /// contract takes a request message, not an empty argument list.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetReactionsResponse> GetReactionsAsync() {
            CalraTec.GetReactionsRequest inValue = new CalraTec.GetReactionsRequest();
            return ((CalraTec.ILNetworkService)(this)).GetReactionsAsync(inValue);
        }
        
        /// <summary>
        /// Forwards a request whose id field selects the reaction; the reply wraps a single
        /// ReactionFullInfo in GetReactionFullInfoResult.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetReactionFullInfoResponse ILNetworkService.GetReactionFullInfo(CalraTec.GetReactionFullInfoRequest request) {
            return base.Channel.GetReactionFullInfo(request);
        }
        
        /// <summary>
        /// The id is copied into the request's id property before the call. No lookup or caching
        /// happens here, so every call goes to the service again.
        /// </summary>
        public ReactionFullInfo GetReactionFullInfo(string id) {
            CalraTec.GetReactionFullInfoRequest inValue = new CalraTec.GetReactionFullInfoRequest();
            inValue.id = id;
            CalraTec.GetReactionFullInfoResponse retVal = ((CalraTec.ILNetworkService)(this)).GetReactionFullInfo(inValue);
            return retVal.GetReactionFullInfoResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetReactionFullInfoResponse> CalraTec.ILNetworkService.GetReactionFullInfoAsync(CalraTec.GetReactionFullInfoRequest request) {
            return base.Channel.GetReactionFullInfoAsync(request);
        }
        
        /// <summary>
        /// Task form of GetReactionFullInfo; the awaited GetReactionFullInfoResponse exposes the
        /// reaction through GetReactionFullInfoResult.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetReactionFullInfoResponse> GetReactionFullInfoAsync(string id) {
            CalraTec.GetReactionFullInfoRequest inValue = new CalraTec.GetReactionFullInfoRequest();
            inValue.id = id;
            return ((CalraTec.ILNetworkService)(this)).GetReactionFullInfoAsync(inValue);
        }
        
        /// <summary>
        /// The request for this operation uses a field named actionId rather than id, and the
        /// explicit member passes it through unchanged.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetEmployeesOfReactionActionResponse ILNetworkService.GetEmployeesOfReactionAction(CalraTec.GetEmployeesOfReactionActionRequest request) {
            return base.Channel.GetEmployeesOfReactionAction(request);
        }
        
        /// <summary>
        /// Sends the action identifier as actionId and returns a plain string array. The strings
        /// are whatever the service chose to put in the result; no conversion to employee objects
        /// takes place here.
        /// </summary>
        public string[] GetEmployeesOfReactionAction(string actionId) {
            CalraTec.GetEmployeesOfReactionActionRequest inValue = new CalraTec.GetEmployeesOfReactionActionRequest();
            inValue.actionId = actionId;
            CalraTec.GetEmployeesOfReactionActionResponse retVal = ((CalraTec.ILNetworkService)(this)).GetEmployeesOfReactionAction(inValue);
            return retVal.GetEmployeesOfReactionActionResult;
        }
        
        /// <summary>
        /// Async channel call for the employees of a reaction action, returned without awaiting.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetEmployeesOfReactionActionResponse> CalraTec.ILNetworkService.GetEmployeesOfReactionActionAsync(CalraTec.GetEmployeesOfReactionActionRequest request) {
            return base.Channel.GetEmployeesOfReactionActionAsync(request);
        }
        
        /// <summary>
        /// Builds the same actionId request as the synchronous form. The caller gets the response
        /// message and reads GetEmployeesOfReactionActionResult after awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetEmployeesOfReactionActionResponse> GetEmployeesOfReactionActionAsync(string actionId) {
            CalraTec.GetEmployeesOfReactionActionRequest inValue = new CalraTec.GetEmployeesOfReactionActionRequest();
            inValue.actionId = actionId;
            return ((CalraTec.ILNetworkService)(this)).GetEmployeesOfReactionActionAsync(inValue);
        }
        
        /// <summary>
        /// Same shape as the employee lookup above; only the request type and the result property
        /// name differ.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetEmployeeGroupsOfReactionActionResponse ILNetworkService.GetEmployeeGroupsOfReactionAction(CalraTec.GetEmployeeGroupsOfReactionActionRequest request) {
            return base.Channel.GetEmployeeGroupsOfReactionAction(request);
        }
        
        /// <summary>
        /// Sends actionId and returns the group strings from
        /// GetEmployeeGroupsOfReactionActionResult. A caller that needs both employees and groups
        /// for one action makes two separate service calls.
        /// </summary>
        public string[] GetEmployeeGroupsOfReactionAction(string actionId) {
            CalraTec.GetEmployeeGroupsOfReactionActionRequest inValue = new CalraTec.GetEmployeeGroupsOfReactionActionRequest();
            inValue.actionId = actionId;
            CalraTec.GetEmployeeGroupsOfReactionActionResponse retVal = ((CalraTec.ILNetworkService)(this)).GetEmployeeGroupsOfReactionAction(inValue);
            return retVal.GetEmployeeGroupsOfReactionActionResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetEmployeeGroupsOfReactionActionResponse> CalraTec.ILNetworkService.GetEmployeeGroupsOfReactionActionAsync(CalraTec.GetEmployeeGroupsOfReactionActionRequest request) {
            return base.Channel.GetEmployeeGroupsOfReactionActionAsync(request);
        }
        
        /// <summary>
        /// Task version of the group lookup; the actionId is set before the interface call so the
        /// request is complete when it reaches the channel.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetEmployeeGroupsOfReactionActionResponse> GetEmployeeGroupsOfReactionActionAsync(string actionId) {
            CalraTec.GetEmployeeGroupsOfReactionActionRequest inValue = new CalraTec.GetEmployeeGroupsOfReactionActionRequest();
            inValue.actionId = actionId;
            return ((CalraTec.ILNetworkService)(this)).GetEmployeeGroupsOfReactionActionAsync(inValue);
        }
        
        /// <summary>
        /// Forwards the SMS action request; this operation and the three that follow each have
        /// their own request and response types, although all carry a single id.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetReactionSendSMSActionResponse ILNetworkService.GetReactionSendSMSAction(CalraTec.GetReactionSendSMSActionRequest request) {
            return base.Channel.GetReactionSendSMSAction(request);
        }
        
        /// <summary>
        /// Returns one ReactionSendSMSActionSlimInfo rather than an array, so the id names a single
        /// action. A null result is passed back to the caller as it is.
        /// </summary>
        public ReactionSendSMSActionSlimInfo GetReactionSendSMSAction(string id) {
            CalraTec.GetReactionSendSMSActionRequest inValue = new CalraTec.GetReactionSendSMSActionRequest();
            inValue.id = id;
            CalraTec.GetReactionSendSMSActionResponse retVal = ((CalraTec.ILNetworkService)(this)).GetReactionSendSMSAction(inValue);
            return retVal.GetReactionSendSMSActionResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetReactionSendSMSActionResponse> CalraTec.ILNetworkService.GetReactionSendSMSActionAsync(CalraTec.GetReactionSendSMSActionRequest request) {
            return base.Channel.GetReactionSendSMSActionAsync(request);
        }
        
        /// <summary>
        /// Same request as GetReactionSendSMSAction; the pending task yields a
        /// GetReactionSendSMSActionResponse whose result property holds the action.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetReactionSendSMSActionResponse> GetReactionSendSMSActionAsync(string id) {
            CalraTec.GetReactionSendSMSActionRequest inValue = new CalraTec.GetReactionSendSMSActionRequest();
            inValue.id = id;
            return ((CalraTec.ILNetworkService)(this)).GetReactionSendSMSActionAsync(inValue);
        }
        
        /// <summary>
        /// Forwards the email action request in the same way as the SMS one, with its own message
        /// types.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetReactionSendEmailActionResponse ILNetworkService.GetReactionSendEmailAction(CalraTec.GetReactionSendEmailActionRequest request) {
            return base.Channel.GetReactionSendEmailAction(request);
        }
        
        /// <summary>
        /// Returns the single ReactionSendEmailActionSlimInfo that the service reports for the id.
        /// The id is not checked against the SMS or other action kinds here; choosing the right
        /// getter is up to the caller.
        /// </summary>
        public ReactionSendEmailActionSlimInfo GetReactionSendEmailAction(string id) {
            CalraTec.GetReactionSendEmailActionRequest inValue = new CalraTec.GetReactionSendEmailActionRequest();
            inValue.id = id;
            CalraTec.GetReactionSendEmailActionResponse retVal = ((CalraTec.ILNetworkService)(this)).GetReactionSendEmailAction(inValue);
            return retVal.GetReactionSendEmailActionResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetReactionSendEmailActionResponse> CalraTec.ILNetworkService.GetReactionSendEmailActionAsync(CalraTec.GetReactionSendEmailActionRequest request) {
            return base.Channel.GetReactionSendEmailActionAsync(request);
        }
        
        /// <summary>
        /// Async email action lookup; callers unwrap GetReactionSendEmailActionResult after
        /// awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetReactionSendEmailActionResponse> GetReactionSendEmailActionAsync(string id) {
            CalraTec.GetReactionSendEmailActionRequest inValue = new CalraTec.GetReactionSendEmailActionRequest();
            inValue.id = id;
            return ((CalraTec.ILNetworkService)(this)).GetReactionSendEmailActionAsync(inValue);
        }
        
        /// <summary>
        /// Forwards the execute-program action request unchanged to the channel.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetReactionExecuteProgramActionResponse ILNetworkService.GetReactionExecuteProgramAction(CalraTec.GetReactionExecuteProgramActionRequest request) {
            return base.Channel.GetReactionExecuteProgramAction(request);
        }
        
        /// <summary>
        /// Follows the same id-in, single-object-out pattern as the SMS and email getters,
        /// returning ReactionExecuteProgramActionSlimInfo.
        /// </summary>
        public ReactionExecuteProgramActionSlimInfo GetReactionExecuteProgramAction(string id) {
            CalraTec.GetReactionExecuteProgramActionRequest inValue = new CalraTec.GetReactionExecuteProgramActionRequest();
            inValue.id = id;
            CalraTec.GetReactionExecuteProgramActionResponse retVal = ((CalraTec.ILNetworkService)(this)).GetReactionExecuteProgramAction(inValue);
            return retVal.GetReactionExecuteProgramActionResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetReactionExecuteProgramActionResponse> CalraTec.ILNetworkService.GetReactionExecuteProgramActionAsync(CalraTec.GetReactionExecuteProgramActionRequest request) {
            return base.Channel.GetReactionExecuteProgramActionAsync(request);
        }
        
        /// <summary>
        /// Task form of the execute-program lookup; the response message is returned as produced by
        /// the channel.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetReactionExecuteProgramActionResponse> GetReactionExecuteProgramActionAsync(string id) {
            CalraTec.GetReactionExecuteProgramActionRequest inValue = new CalraTec.GetReactionExecuteProgramActionRequest();
            inValue.id = id;
            return ((CalraTec.ILNetworkService)(this)).GetReactionExecuteProgramActionAsync(inValue);
        }
        
        /// <summary>
        /// Forwards the record-video action request; it is the last of the four per-kind action
        /// getters in this file.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetReactionRecordVideoActionResponse ILNetworkService.GetReactionRecordVideoAction(CalraTec.GetReactionRecordVideoActionRequest request) {
            return base.Channel.GetReactionRecordVideoAction(request);
        }
        
        /// <summary>
        /// Returns a single ReactionRecordVideoActionSlimInfo for the given id. Adding a new action
        /// kind would follow the same four-member pattern with a new request and response pair on
        /// ILNetworkService.
        /// </summary>
        public ReactionRecordVideoActionSlimInfo GetReactionRecordVideoAction(string id) {
            CalraTec.GetReactionRecordVideoActionRequest inValue = new CalraTec.GetReactionRecordVideoActionRequest();
            inValue.id = id;
            CalraTec.GetReactionRecordVideoActionResponse retVal = ((CalraTec.ILNetworkService)(this)).GetReactionRecordVideoAction(inValue);
            return retVal.GetReactionRecordVideoActionResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetReactionRecordVideoActionResponse> CalraTec.ILNetworkService.GetReactionRecordVideoActionAsync(CalraTec.GetReactionRecordVideoActionRequest request) {
            return base.Channel.GetReactionRecordVideoActionAsync(request);
        }
        
        /// <summary>
        /// Async record-video lookup; GetReactionRecordVideoActionResult is read by the caller
        /// after the task completes.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetReactionRecordVideoActionResponse> GetReactionRecordVideoActionAsync(string id) {
            CalraTec.GetReactionRecordVideoActionRequest inValue = new CalraTec.GetReactionRecordVideoActionRequest();
            inValue.id = id;
            return ((CalraTec.ILNetworkService)(this)).GetReactionRecordVideoActionAsync(inValue);
        }
        
        /// <summary>
        /// The request field here is reportIdentity rather than reportId, and the explicit member
        /// sends it without change.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetReportsResponse ILNetworkService.GetReports(CalraTec.GetReportsRequest request) {
            return base.Channel.GetReports(request);
        }
        
        /// <summary>
        /// Sends reportIdentity and returns ReportSlimInfo entries. FindReports, further on, takes
        /// the same kind of argument and returns the same element type, but it calls a separate
        /// service operation, so the two can differ in what they match.
        /// </summary>
        public ReportSlimInfo[] GetReports(string reportIdentity) {
            CalraTec.GetReportsRequest inValue = new CalraTec.GetReportsRequest();
            inValue.reportIdentity = reportIdentity;
            CalraTec.GetReportsResponse retVal = ((CalraTec.ILNetworkService)(this)).GetReports(inValue);
            return retVal.GetReportsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetReportsResponse> CalraTec.ILNetworkService.GetReportsAsync(CalraTec.GetReportsRequest request) {
            return base.Channel.GetReportsAsync(request);
        }
        
        /// <summary>
        /// Task form of GetReports; the caller reads GetReportsResult after awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetReportsResponse> GetReportsAsync(string reportIdentity) {
            CalraTec.GetReportsRequest inValue = new CalraTec.GetReportsRequest();
            inValue.reportIdentity = reportIdentity;
            return ((CalraTec.ILNetworkService)(this)).GetReportsAsync(inValue);
        }
        
        /// <summary>
        /// First of the report-parameter lookups, each of which sends a reportId and gets back the
        /// options for one report.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetDriversOfReportParametersResponse ILNetworkService.GetDriversOfReportParameters(CalraTec.GetDriversOfReportParametersRequest request) {
            return base.Channel.GetDriversOfReportParameters(request);
        }
        
        /// <summary>
        /// Returns driver entries as plain strings taken from GetDriversOfReportParametersResult;
        /// the string format is set by the service.
        /// </summary>
        public string[] GetDriversOfReportParameters(string reportId) {
            CalraTec.GetDriversOfReportParametersRequest inValue = new CalraTec.GetDriversOfReportParametersRequest();
            inValue.reportId = reportId;
            CalraTec.GetDriversOfReportParametersResponse retVal = ((CalraTec.ILNetworkService)(this)).GetDriversOfReportParameters(inValue);
            return retVal.GetDriversOfReportParametersResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetDriversOfReportParametersResponse> CalraTec.ILNetworkService.GetDriversOfReportParametersAsync(CalraTec.GetDriversOfReportParametersRequest request) {
            return base.Channel.GetDriversOfReportParametersAsync(request);
        }
        
        /// <summary>
        /// Async driver lookup; reportId is set before the request is passed on through the
        /// interface.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetDriversOfReportParametersResponse> GetDriversOfReportParametersAsync(string reportId) {
            CalraTec.GetDriversOfReportParametersRequest inValue = new CalraTec.GetDriversOfReportParametersRequest();
            inValue.reportId = reportId;
            return ((CalraTec.ILNetworkService)(this)).GetDriversOfReportParametersAsync(inValue);
        }
        
        /// <summary>
        /// This request uses a field called id rather than reportId, unlike the other
        /// report-parameter lookups around it.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetLogMessageSubtypesOfReportParametersResponse ILNetworkService.GetLogMessageSubtypesOfReportParameters(CalraTec.GetLogMessageSubtypesOfReportParametersRequest request) {
            return base.Channel.GetLogMessageSubtypesOfReportParameters(request);
        }
        
        /// <summary>
        /// Although it belongs with the report-parameter calls, the argument goes into the id
        /// property. Renaming the parameter to reportId would not change the wire field, which
        /// stays id. The result is typed LogMsgSubType[] rather than strings.
        /// </summary>
        public LogMsgSubType[] GetLogMessageSubtypesOfReportParameters(string id) {
            CalraTec.GetLogMessageSubtypesOfReportParametersRequest inValue = new CalraTec.GetLogMessageSubtypesOfReportParametersRequest();
            inValue.id = id;
            CalraTec.GetLogMessageSubtypesOfReportParametersResponse retVal = ((CalraTec.ILNetworkService)(this)).GetLogMessageSubtypesOfReportParameters(inValue);
            return retVal.GetLogMessageSubtypesOfReportParametersResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetLogMessageSubtypesOfReportParametersResponse> CalraTec.ILNetworkService.GetLogMessageSubtypesOfReportParametersAsync(CalraTec.GetLogMessageSubtypesOfReportParametersRequest request) {
            return base.Channel.GetLogMessageSubtypesOfReportParametersAsync(request);
        }
        
        /// <summary>
        /// Async form; sets the same id field and returns the response message holding the
        /// LogMsgSubType array.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetLogMessageSubtypesOfReportParametersResponse> GetLogMessageSubtypesOfReportParametersAsync(string id) {
            CalraTec.GetLogMessageSubtypesOfReportParametersRequest inValue = new CalraTec.GetLogMessageSubtypesOfReportParametersRequest();
            inValue.id = id;
            return ((CalraTec.ILNetworkService)(this)).GetLogMessageSubtypesOfReportParametersAsync(inValue);
        }
        
        /// <summary>
        /// Forwards a request that carries both reportId and the isShowRemoved flag.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetEmployeesOfReportParametersResponse ILNetworkService.GetEmployeesOfReportParameters(CalraTec.GetEmployeesOfReportParametersRequest request) {
            return base.Channel.GetEmployeesOfReportParameters(request);
        }
        
        /// <summary>
        /// Both fields are set before the call. Because isShowRemoved is a bool with no default
        /// here, the caller always states whether removed employees are wanted, and the filtering
        /// itself happens on the service side.
        /// </summary>
        public string[] GetEmployeesOfReportParameters(string reportId, bool isShowRemoved) {
            CalraTec.GetEmployeesOfReportParametersRequest inValue = new CalraTec.GetEmployeesOfReportParametersRequest();
            inValue.reportId = reportId;
            inValue.isShowRemoved = isShowRemoved;
            // Only GetEmployeesOfReportParametersResult is taken from the response; any other
            // content of the reply is dropped by this wrapper.
            CalraTec.GetEmployeesOfReportParametersResponse retVal = ((CalraTec.ILNetworkService)(this)).GetEmployeesOfReportParameters(inValue);
            return retVal.GetEmployeesOfReportParametersResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetEmployeesOfReportParametersResponse> CalraTec.ILNetworkService.GetEmployeesOfReportParametersAsync(CalraTec.GetEmployeesOfReportParametersRequest request) {
            return base.Channel.GetEmployeesOfReportParametersAsync(request);
        }
        
        /// <summary>
        /// Async form with the same two fields; both must be set before the interface call, or the
        /// request would go out with the flag at its default of false.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetEmployeesOfReportParametersResponse> GetEmployeesOfReportParametersAsync(string reportId, bool isShowRemoved) {
            CalraTec.GetEmployeesOfReportParametersRequest inValue = new CalraTec.GetEmployeesOfReportParametersRequest();
            inValue.reportId = reportId;
            inValue.isShowRemoved = isShowRemoved;
            return ((CalraTec.ILNetworkService)(this)).GetEmployeesOfReportParametersAsync(inValue);
        }
        
        /// <summary>
        /// Group counterpart of the employee parameter lookup, with the same reportId and
        /// isShowRemoved fields.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetEmployeeGroupsOfReportParametersResponse ILNetworkService.GetEmployeeGroupsOfReportParameters(CalraTec.GetEmployeeGroupsOfReportParametersRequest request) {
            return base.Channel.GetEmployeeGroupsOfReportParameters(request);
        }
        
        /// <summary>
        /// Mirrors GetEmployeesOfReportParameters: the same flag is sent, and the returned strings
        /// come from GetEmployeeGroupsOfReportParametersResult.
        /// </summary>
        public string[] GetEmployeeGroupsOfReportParameters(string reportId, bool isShowRemoved) {
            CalraTec.GetEmployeeGroupsOfReportParametersRequest inValue = new CalraTec.GetEmployeeGroupsOfReportParametersRequest();
            inValue.reportId = reportId;
            inValue.isShowRemoved = isShowRemoved;
            CalraTec.GetEmployeeGroupsOfReportParametersResponse retVal = ((CalraTec.ILNetworkService)(this)).GetEmployeeGroupsOfReportParameters(inValue);
            return retVal.GetEmployeeGroupsOfReportParametersResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetEmployeeGroupsOfReportParametersResponse> CalraTec.ILNetworkService.GetEmployeeGroupsOfReportParametersAsync(CalraTec.GetEmployeeGroupsOfReportParametersRequest request) {
            return base.Channel.GetEmployeeGroupsOfReportParametersAsync(request);
        }
        
        /// <summary>
        /// Task form of the group lookup; both fields are copied into the request before it is
        /// handed on.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetEmployeeGroupsOfReportParametersResponse> GetEmployeeGroupsOfReportParametersAsync(string reportId, bool isShowRemoved) {
            CalraTec.GetEmployeeGroupsOfReportParametersRequest inValue = new CalraTec.GetEmployeeGroupsOfReportParametersRequest();
            inValue.reportId = reportId;
            inValue.isShowRemoved = isShowRemoved;
            return ((CalraTec.ILNetworkService)(this)).GetEmployeeGroupsOfReportParametersAsync(inValue);
        }
        
        /// <summary>
        /// Forwards the work-zone parameter request; it sends reportId only, with no removed-items
        /// flag.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetWorkZonesOfReportParametersResponse ILNetworkService.GetWorkZonesOfReportParameters(CalraTec.GetWorkZonesOfReportParametersRequest request) {
            return base.Channel.GetWorkZonesOfReportParameters(request);
        }
        
        /// <summary>
        /// Returns work zones as strings for the given report. Unlike the employee and group
        /// lookups there is no isShowRemoved argument, so the caller cannot pick that filter here.
        /// </summary>
        public string[] GetWorkZonesOfReportParameters(string reportId) {
            CalraTec.GetWorkZonesOfReportParametersRequest inValue = new CalraTec.GetWorkZonesOfReportParametersRequest();
            inValue.reportId = reportId;
            CalraTec.GetWorkZonesOfReportParametersResponse retVal = ((CalraTec.ILNetworkService)(this)).GetWorkZonesOfReportParameters(inValue);
            return retVal.GetWorkZonesOfReportParametersResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetWorkZonesOfReportParametersResponse> CalraTec.ILNetworkService.GetWorkZonesOfReportParametersAsync(CalraTec.GetWorkZonesOfReportParametersRequest request) {
            return base.Channel.GetWorkZonesOfReportParametersAsync(request);
        }
        
        /// <summary>
        /// Async work-zone lookup returning the response message unchanged.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetWorkZonesOfReportParametersResponse> GetWorkZonesOfReportParametersAsync(string reportId) {
            CalraTec.GetWorkZonesOfReportParametersRequest inValue = new CalraTec.GetWorkZonesOfReportParametersRequest();
            inValue.reportId = reportId;
            return ((CalraTec.ILNetworkService)(this)).GetWorkZonesOfReportParametersAsync(inValue);
        }
        
        /// <summary>
        /// Forwards the incident-type parameter request; the reply carries typed IncidentTypeInfo
        /// objects rather than strings.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetIncidentTypeOfReportParametersResponse ILNetworkService.GetIncidentTypeOfReportParameters(CalraTec.GetIncidentTypeOfReportParametersRequest request) {
            return base.Channel.GetIncidentTypeOfReportParameters(request);
        }
        
        /// <summary>
        /// Sends reportId and returns the IncidentTypeInfo array taken from
        /// GetIncidentTypeOfReportParametersResult.
        /// </summary>
        public IncidentTypeInfo[] GetIncidentTypeOfReportParameters(string reportId) {
            CalraTec.GetIncidentTypeOfReportParametersRequest inValue = new CalraTec.GetIncidentTypeOfReportParametersRequest();
            inValue.reportId = reportId;
            CalraTec.GetIncidentTypeOfReportParametersResponse retVal = ((CalraTec.ILNetworkService)(this)).GetIncidentTypeOfReportParameters(inValue);
            return retVal.GetIncidentTypeOfReportParametersResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetIncidentTypeOfReportParametersResponse> CalraTec.ILNetworkService.GetIncidentTypeOfReportParametersAsync(CalraTec.GetIncidentTypeOfReportParametersRequest request) {
            return base.Channel.GetIncidentTypeOfReportParametersAsync(request);
        }
        
        /// <summary>
        /// Task form of the incident-type lookup; callers unwrap
        /// GetIncidentTypeOfReportParametersResult after awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetIncidentTypeOfReportParametersResponse> GetIncidentTypeOfReportParametersAsync(string reportId) {
            CalraTec.GetIncidentTypeOfReportParametersRequest inValue = new CalraTec.GetIncidentTypeOfReportParametersRequest();
            inValue.reportId = reportId;
            return ((CalraTec.ILNetworkService)(this)).GetIncidentTypeOfReportParametersAsync(inValue);
        }
        
        /// <summary>
        /// Forwards the vehicle-type parameter request with a single reportId field.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetVehicleTypesOfReportParametersResponse ILNetworkService.GetVehicleTypesOfReportParameters(CalraTec.GetVehicleTypesOfReportParametersRequest request) {
            return base.Channel.GetVehicleTypesOfReportParameters(request);
        }
        
        /// <summary>
        /// Returns vehicle types as strings, like the driver and work-zone lookups and unlike the
        /// typed incident-type result.
        /// </summary>
        public string[] GetVehicleTypesOfReportParameters(string reportId) {
            CalraTec.GetVehicleTypesOfReportParametersRequest inValue = new CalraTec.GetVehicleTypesOfReportParametersRequest();
            inValue.reportId = reportId;
            CalraTec.GetVehicleTypesOfReportParametersResponse retVal = ((CalraTec.ILNetworkService)(this)).GetVehicleTypesOfReportParameters(inValue);
            return retVal.GetVehicleTypesOfReportParametersResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetVehicleTypesOfReportParametersResponse> CalraTec.ILNetworkService.GetVehicleTypesOfReportParametersAsync(CalraTec.GetVehicleTypesOfReportParametersRequest request) {
            return base.Channel.GetVehicleTypesOfReportParametersAsync(request);
        }
        
        /// <summary>
        /// Async vehicle-type lookup; reportId is set before the interface call.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetVehicleTypesOfReportParametersResponse> GetVehicleTypesOfReportParametersAsync(string reportId) {
            CalraTec.GetVehicleTypesOfReportParametersRequest inValue = new CalraTec.GetVehicleTypesOfReportParametersRequest();
            inValue.reportId = reportId;
            return ((CalraTec.ILNetworkService)(this)).GetVehicleTypesOfReportParametersAsync(inValue);
        }
        
        /// <summary>
        /// Forwards the branch parameter request; its result type BranchInfo comes from the Branch
        /// entity namespace imported at the top of the file.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetBranchOfReportParametersResponse ILNetworkService.GetBranchOfReportParameters(CalraTec.GetBranchOfReportParametersRequest request) {
            return base.Channel.GetBranchOfReportParameters(request);
        }
        
        /// <summary>
        /// Returns BranchInfo entries for the report, which is the only place in this file that
        /// needs the Branch entity namespace.
        /// </summary>
        public BranchInfo[] GetBranchOfReportParameters(string reportId) {
            CalraTec.GetBranchOfReportParametersRequest inValue = new CalraTec.GetBranchOfReportParametersRequest();
            inValue.reportId = reportId;
            CalraTec.GetBranchOfReportParametersResponse retVal = ((CalraTec.ILNetworkService)(this)).GetBranchOfReportParameters(inValue);
            return retVal.GetBranchOfReportParametersResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetBranchOfReportParametersResponse> CalraTec.ILNetworkService.GetBranchOfReportParametersAsync(CalraTec.GetBranchOfReportParametersRequest request) {
            return base.Channel.GetBranchOfReportParametersAsync(request);
        }
        
        /// <summary>
        /// Task form of the branch lookup, returning GetBranchOfReportParametersResponse for the
        /// caller to unwrap.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetBranchOfReportParametersResponse> GetBranchOfReportParametersAsync(string reportId) {
            CalraTec.GetBranchOfReportParametersRequest inValue = new CalraTec.GetBranchOfReportParametersRequest();
            inValue.reportId = reportId;
            return ((CalraTec.ILNetworkService)(this)).GetBranchOfReportParametersAsync(inValue);
        }
        
        /// <summary>
        /// Forwards the search request; it goes to its own operation on the channel, separate from
        /// GetReports.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.FindReportsResponse ILNetworkService.FindReports(CalraTec.FindReportsRequest request) {
            return base.Channel.FindReports(request);
        }
        
        /// <summary>
        /// Same signature and return type as GetReports, but routed to the FindReports operation.
        /// Swapping one call for the other changes which service operation runs, not how the
        /// request is built.
        /// </summary>
        public ReportSlimInfo[] FindReports(string reportIdentity) {
            CalraTec.FindReportsRequest inValue = new CalraTec.FindReportsRequest();
            inValue.reportIdentity = reportIdentity;
            CalraTec.FindReportsResponse retVal = ((CalraTec.ILNetworkService)(this)).FindReports(inValue);
            return retVal.FindReportsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.FindReportsResponse> CalraTec.ILNetworkService.FindReportsAsync(CalraTec.FindReportsRequest request) {
            return base.Channel.FindReportsAsync(request);
        }
        
        /// <summary>
        /// Async search; the ReportSlimInfo array is in FindReportsResult once the task completes.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.FindReportsResponse> FindReportsAsync(string reportIdentity) {
            CalraTec.FindReportsRequest inValue = new CalraTec.FindReportsRequest();
            inValue.reportIdentity = reportIdentity;
            return ((CalraTec.ILNetworkService)(this)).FindReportsAsync(inValue);
        }
        
        /// <summary>
        /// First of the reaction-event lookups, which send an eventId field instead of actionId or
        /// reportId.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetEmployeesOfReactionEventResponse ILNetworkService.GetEmployeesOfReactionEvent(CalraTec.GetEmployeesOfReactionEventRequest request) {
            return base.Channel.GetEmployeesOfReactionEvent(request);
        }
        
        /// <summary>
        /// Sends eventId and returns the employee strings for that reaction event, in the same way
        /// as the action-level lookup but against a different operation.
        /// </summary>
        public string[] GetEmployeesOfReactionEvent(string eventId) {
            CalraTec.GetEmployeesOfReactionEventRequest inValue = new CalraTec.GetEmployeesOfReactionEventRequest();
            inValue.eventId = eventId;
            CalraTec.GetEmployeesOfReactionEventResponse retVal = ((CalraTec.ILNetworkService)(this)).GetEmployeesOfReactionEvent(inValue);
            return retVal.GetEmployeesOfReactionEventResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetEmployeesOfReactionEventResponse> CalraTec.ILNetworkService.GetEmployeesOfReactionEventAsync(CalraTec.GetEmployeesOfReactionEventRequest request) {
            return base.Channel.GetEmployeesOfReactionEventAsync(request);
        }
        
        /// <summary>
        /// Task form of the event employee lookup; eventId is set before the request is forwarded.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetEmployeesOfReactionEventResponse> GetEmployeesOfReactionEventAsync(string eventId) {
            CalraTec.GetEmployeesOfReactionEventRequest inValue = new CalraTec.GetEmployeesOfReactionEventRequest();
            inValue.eventId = eventId;
            return ((CalraTec.ILNetworkService)(this)).GetEmployeesOfReactionEventAsync(inValue);
        }
        
        /// <summary>
        /// Forwards the event group request with its eventId field unchanged.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetEmployeeGroupsOfReactionEventResponse ILNetworkService.GetEmployeeGroupsOfReactionEvent(CalraTec.GetEmployeeGroupsOfReactionEventRequest request) {
            return base.Channel.GetEmployeeGroupsOfReactionEvent(request);
        }
        
        /// <summary>
        /// Returns group strings for the reaction event from
        /// GetEmployeeGroupsOfReactionEventResult.
        /// </summary>
        public string[] GetEmployeeGroupsOfReactionEvent(string eventId) {
            CalraTec.GetEmployeeGroupsOfReactionEventRequest inValue = new CalraTec.GetEmployeeGroupsOfReactionEventRequest();
            inValue.eventId = eventId;
            CalraTec.GetEmployeeGroupsOfReactionEventResponse retVal = ((CalraTec.ILNetworkService)(this)).GetEmployeeGroupsOfReactionEvent(inValue);
            return retVal.GetEmployeeGroupsOfReactionEventResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetEmployeeGroupsOfReactionEventResponse> CalraTec.ILNetworkService.GetEmployeeGroupsOfReactionEventAsync(CalraTec.GetEmployeeGroupsOfReactionEventRequest request) {
            return base.Channel.GetEmployeeGroupsOfReactionEventAsync(request);
        }
        
        /// <summary>
        /// Async event group lookup returning the response message untouched.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetEmployeeGroupsOfReactionEventResponse> GetEmployeeGroupsOfReactionEventAsync(string eventId) {
            CalraTec.GetEmployeeGroupsOfReactionEventRequest inValue = new CalraTec.GetEmployeeGroupsOfReactionEventRequest();
            inValue.eventId = eventId;
            return ((CalraTec.ILNetworkService)(this)).GetEmployeeGroupsOfReactionEventAsync(inValue);
        }
        
        /// <summary>
        /// Forwards the event driver request; it is shaped like the report-parameter driver lookup
        /// but keyed by eventId.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetDriversOfReactionEventResponse ILNetworkService.GetDriversOfReactionEvent(CalraTec.GetDriversOfReactionEventRequest request) {
            return base.Channel.GetDriversOfReactionEvent(request);
        }
        
        /// <summary>
        /// Returns driver strings for the reaction event; no filtering for removed entries is
        /// offered by this operation.
        /// </summary>
        public string[] GetDriversOfReactionEvent(string eventId) {
            CalraTec.GetDriversOfReactionEventRequest inValue = new CalraTec.GetDriversOfReactionEventRequest();
            inValue.eventId = eventId;
            CalraTec.GetDriversOfReactionEventResponse retVal = ((CalraTec.ILNetworkService)(this)).GetDriversOfReactionEvent(inValue);
            return retVal.GetDriversOfReactionEventResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetDriversOfReactionEventResponse> CalraTec.ILNetworkService.GetDriversOfReactionEventAsync(CalraTec.GetDriversOfReactionEventRequest request) {
            return base.Channel.GetDriversOfReactionEventAsync(request);
        }
        
        /// <summary>
        /// Task form of the event driver lookup; callers read GetDriversOfReactionEventResult after
        /// awaiting.
        /// </summary>
        public System.Threading.Tasks.Task<CalraTec.GetDriversOfReactionEventResponse> GetDriversOfReactionEventAsync(string eventId) {
            CalraTec.GetDriversOfReactionEventRequest inValue = new CalraTec.GetDriversOfReactionEventRequest();
            inValue.eventId = eventId;
            return ((CalraTec.ILNetworkService)(this)).GetDriversOfReactionEventAsync(inValue);
        }
        
        /// <summary>
        /// Like the report-parameter subtype lookup, this request uses an id field, not eventId,
        /// even though it belongs with the reaction-event calls.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CalraTec.GetLogMessageSubtypesOfReactionEventResponse ILNetworkService.GetLogMessageSubtypesOfReactionEvent(CalraTec.GetLogMessageSubtypesOfReactionEventRequest request) {
            return base.Channel.GetLogMessageSubtypesOfReactionEvent(request);
        }
        
        /// <summary>
        /// Sends the argument as id and returns the LogMsgSubType array from
        /// GetLogMessageSubtypesOfReactionEventResult, with no null check on it.
        /// </summary>
        public LogMsgSubType[] GetLogMessageSubtypesOfReactionEvent(string id) {
            CalraTec.GetLogMessageSubtypesOfReactionEventRequest inValue = new CalraTec.GetLogMessageSubtypesOfReactionEventRequest();
            inValue.id = id;
            CalraTec.GetLogMessageSubtypesOfReactionEventResponse retVal = ((CalraTec.ILNetworkService)(this)).GetLogMessageSubtypesOfReactionEvent(inValue);
            return retVal.GetLogMessageSubtypesOfReactionEventResult;
        }
        
        /// <summary>
        /// Async channel call for the event's log message subtypes. Within this class it can only
        /// be reached through an ILNetworkService reference, because it is an explicit
        /// implementation; callers then read GetLogMessageSubtypesOfReactionEventResult from the
        /// awaited response.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<CalraTec.GetLogMessageSubtypesOfReactionEventResponse> CalraTec.ILNetworkService.GetLogMessageSubtypesOfReactionEventAsync(CalraTec.GetLogMessageSubtypesOfReactionEventRequest request) {
            return base.Channel.GetLogMessageSubtypesOfReactionEventAsync(request);
        }
    }
}
