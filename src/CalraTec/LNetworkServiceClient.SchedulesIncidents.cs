namespace CalraTec {
    using SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Schedule;
    using SyteLin.BeltaNo.DAL.Entities.Entity.Branch;
    using SyteLin.BeltaNo.DAL.Entities.Entity.IncidentDictionaries;
    
    
    public partial class LNetworkServiceClient : System.ServiceModel.ClientBase<ILNetworkService>, ILNetworkService {
        
        public System.Threading.Tasks.Task<GetClaimsForUserByUserLoginResponse> GetClaimsForUserByUserLoginAsync(string login) {
            GetClaimsForUserByUserLoginRequest inValue = new GetClaimsForUserByUserLoginRequest();
            inValue.login = login;
            return ((ILNetworkService)(this)).GetClaimsForUserByUserLoginAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAcsDaySchedulesResponse ILNetworkService.GetAcsDaySchedules(GetAcsDaySchedulesRequest request) {
            return base.Channel.GetAcsDaySchedules(request);
        }
        
        public AcsDaySchedule[] GetAcsDaySchedules() {
            GetAcsDaySchedulesRequest inValue = new GetAcsDaySchedulesRequest();
            GetAcsDaySchedulesResponse retVal = ((ILNetworkService)(this)).GetAcsDaySchedules(inValue);
            return retVal.GetAcsDaySchedulesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAcsDaySchedulesResponse> ILNetworkService.GetAcsDaySchedulesAsync(GetAcsDaySchedulesRequest request) {
            return base.Channel.GetAcsDaySchedulesAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetAcsDaySchedulesResponse> GetAcsDaySchedulesAsync() {
            GetAcsDaySchedulesRequest inValue = new GetAcsDaySchedulesRequest();
            return ((ILNetworkService)(this)).GetAcsDaySchedulesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAcsDaySchedulesByOwnerResponse ILNetworkService.GetAcsDaySchedulesByOwner(GetAcsDaySchedulesByOwnerRequest request) {
            return base.Channel.GetAcsDaySchedulesByOwner(request);
        }
        
        public AcsDaySchedule[] GetAcsDaySchedulesByOwner(AcsScheduleOwnerType owner) {
            GetAcsDaySchedulesByOwnerRequest inValue = new GetAcsDaySchedulesByOwnerRequest();
            inValue.owner = owner;
            GetAcsDaySchedulesByOwnerResponse retVal = ((ILNetworkService)(this)).GetAcsDaySchedulesByOwner(inValue);
            return retVal.GetAcsDaySchedulesByOwnerResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAcsDaySchedulesByOwnerResponse> ILNetworkService.GetAcsDaySchedulesByOwnerAsync(GetAcsDaySchedulesByOwnerRequest request) {
            return base.Channel.GetAcsDaySchedulesByOwnerAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetAcsDaySchedulesByOwnerResponse> GetAcsDaySchedulesByOwnerAsync(AcsScheduleOwnerType owner) {
            GetAcsDaySchedulesByOwnerRequest inValue = new GetAcsDaySchedulesByOwnerRequest();
            inValue.owner = owner;
            return ((ILNetworkService)(this)).GetAcsDaySchedulesByOwnerAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAcsDayScheduleResponse ILNetworkService.GetAcsDaySchedule(GetAcsDayScheduleRequest request) {
            return base.Channel.GetAcsDaySchedule(request);
        }
        
        public AcsDaySchedule GetAcsDaySchedule(string id) {
            GetAcsDayScheduleRequest inValue = new GetAcsDayScheduleRequest();
            inValue.id = id;
            GetAcsDayScheduleResponse retVal = ((ILNetworkService)(this)).GetAcsDaySchedule(inValue);
            return retVal.GetAcsDayScheduleResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAcsDayScheduleResponse> ILNetworkService.GetAcsDayScheduleAsync(GetAcsDayScheduleRequest request) {
            return base.Channel.GetAcsDayScheduleAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetAcsDayScheduleResponse> GetAcsDayScheduleAsync(string id) {
            GetAcsDayScheduleRequest inValue = new GetAcsDayScheduleRequest();
            inValue.id = id;
            return ((ILNetworkService)(this)).GetAcsDayScheduleAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAcsDayScheduleByOwnerResponse ILNetworkService.GetAcsDayScheduleByOwner(GetAcsDayScheduleByOwnerRequest request) {
            return base.Channel.GetAcsDayScheduleByOwner(request);
        }
        
        public AcsDaySchedule GetAcsDayScheduleByOwner(string id, AcsScheduleOwnerType owner) {
            GetAcsDayScheduleByOwnerRequest inValue = new GetAcsDayScheduleByOwnerRequest();
            inValue.id = id;
            inValue.owner = owner;
            GetAcsDayScheduleByOwnerResponse retVal = ((ILNetworkService)(this)).GetAcsDayScheduleByOwner(inValue);
            return retVal.GetAcsDayScheduleByOwnerResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAcsDayScheduleByOwnerResponse> ILNetworkService.GetAcsDayScheduleByOwnerAsync(GetAcsDayScheduleByOwnerRequest request) {
            return base.Channel.GetAcsDayScheduleByOwnerAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetAcsDayScheduleByOwnerResponse> GetAcsDayScheduleByOwnerAsync(string id, AcsScheduleOwnerType owner) {
            GetAcsDayScheduleByOwnerRequest inValue = new GetAcsDayScheduleByOwnerRequest();
            inValue.id = id;
            inValue.owner = owner;
            return ((ILNetworkService)(this)).GetAcsDayScheduleByOwnerAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAcsMultiDaySchedulesResponse ILNetworkService.GetAcsMultiDaySchedules(GetAcsMultiDaySchedulesRequest request) {
            return base.Channel.GetAcsMultiDaySchedules(request);
        }
        
        public AcsMultiDaySchedule[] GetAcsMultiDaySchedules() {
            GetAcsMultiDaySchedulesRequest inValue = new GetAcsMultiDaySchedulesRequest();
            GetAcsMultiDaySchedulesResponse retVal = ((ILNetworkService)(this)).GetAcsMultiDaySchedules(inValue);
            return retVal.GetAcsMultiDaySchedulesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAcsMultiDaySchedulesResponse> ILNetworkService.GetAcsMultiDaySchedulesAsync(GetAcsMultiDaySchedulesRequest request) {
            return base.Channel.GetAcsMultiDaySchedulesAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetAcsMultiDaySchedulesResponse> GetAcsMultiDaySchedulesAsync() {
            GetAcsMultiDaySchedulesRequest inValue = new GetAcsMultiDaySchedulesRequest();
            return ((ILNetworkService)(this)).GetAcsMultiDaySchedulesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAcsMultiDayScheduleResponse ILNetworkService.GetAcsMultiDaySchedule(GetAcsMultiDayScheduleRequest request) {
            return base.Channel.GetAcsMultiDaySchedule(request);
        }
        
        public AcsMultiDaySchedule GetAcsMultiDaySchedule(string id) {
            GetAcsMultiDayScheduleRequest inValue = new GetAcsMultiDayScheduleRequest();
            inValue.id = id;
            GetAcsMultiDayScheduleResponse retVal = ((ILNetworkService)(this)).GetAcsMultiDaySchedule(inValue);
            return retVal.GetAcsMultiDayScheduleResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAcsMultiDayScheduleResponse> ILNetworkService.GetAcsMultiDayScheduleAsync(GetAcsMultiDayScheduleRequest request) {
            return base.Channel.GetAcsMultiDayScheduleAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetAcsMultiDayScheduleResponse> GetAcsMultiDayScheduleAsync(string id) {
            GetAcsMultiDayScheduleRequest inValue = new GetAcsMultiDayScheduleRequest();
            inValue.id = id;
            return ((ILNetworkService)(this)).GetAcsMultiDayScheduleAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAcsWeekSlimSchedulesResponse ILNetworkService.GetAcsWeekSlimSchedules(GetAcsWeekSlimSchedulesRequest request) {
            return base.Channel.GetAcsWeekSlimSchedules(request);
        }
        
        public AcsWeekScheduleSlim[] GetAcsWeekSlimSchedules() {
            GetAcsWeekSlimSchedulesRequest inValue = new GetAcsWeekSlimSchedulesRequest();
            GetAcsWeekSlimSchedulesResponse retVal = ((ILNetworkService)(this)).GetAcsWeekSlimSchedules(inValue);
            return retVal.GetAcsWeekSlimSchedulesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAcsWeekSlimSchedulesResponse> ILNetworkService.GetAcsWeekSlimSchedulesAsync(GetAcsWeekSlimSchedulesRequest request) {
            return base.Channel.GetAcsWeekSlimSchedulesAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetAcsWeekSlimSchedulesResponse> GetAcsWeekSlimSchedulesAsync() {
            GetAcsWeekSlimSchedulesRequest inValue = new GetAcsWeekSlimSchedulesRequest();
            return ((ILNetworkService)(this)).GetAcsWeekSlimSchedulesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAcsWeekFullSchedulesResponse ILNetworkService.GetAcsWeekFullSchedules(GetAcsWeekFullSchedulesRequest request) {
            return base.Channel.GetAcsWeekFullSchedules(request);
        }
        
        public AcsWeekScheduleFull[] GetAcsWeekFullSchedules() {
            GetAcsWeekFullSchedulesRequest inValue = new GetAcsWeekFullSchedulesRequest();
            GetAcsWeekFullSchedulesResponse retVal = ((ILNetworkService)(this)).GetAcsWeekFullSchedules(inValue);
            return retVal.GetAcsWeekFullSchedulesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAcsWeekFullSchedulesResponse> ILNetworkService.GetAcsWeekFullSchedulesAsync(GetAcsWeekFullSchedulesRequest request) {
            return base.Channel.GetAcsWeekFullSchedulesAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetAcsWeekFullSchedulesResponse> GetAcsWeekFullSchedulesAsync() {
            GetAcsWeekFullSchedulesRequest inValue = new GetAcsWeekFullSchedulesRequest();
            return ((ILNetworkService)(this)).GetAcsWeekFullSchedulesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAcsWeekScheduleResponse ILNetworkService.GetAcsWeekSchedule(GetAcsWeekScheduleRequest request) {
            return base.Channel.GetAcsWeekSchedule(request);
        }
        
        public AcsWeekScheduleFull GetAcsWeekSchedule(string id) {
            GetAcsWeekScheduleRequest inValue = new GetAcsWeekScheduleRequest();
            inValue.id = id;
            GetAcsWeekScheduleResponse retVal = ((ILNetworkService)(this)).GetAcsWeekSchedule(inValue);
            return retVal.GetAcsWeekScheduleResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAcsWeekScheduleResponse> ILNetworkService.GetAcsWeekScheduleAsync(GetAcsWeekScheduleRequest request) {
            return base.Channel.GetAcsWeekScheduleAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetAcsWeekScheduleResponse> GetAcsWeekScheduleAsync(string id) {
            GetAcsWeekScheduleRequest inValue = new GetAcsWeekScheduleRequest();
            inValue.id = id;
            return ((ILNetworkService)(this)).GetAcsWeekScheduleAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAcsCustomDaysResponse ILNetworkService.GetAcsCustomDays(GetAcsCustomDaysRequest request) {
            return base.Channel.GetAcsCustomDays(request);
        }
        
        public AcsCustomDay[] GetAcsCustomDays() {
            GetAcsCustomDaysRequest inValue = new GetAcsCustomDaysRequest();
            GetAcsCustomDaysResponse retVal = ((ILNetworkService)(this)).GetAcsCustomDays(inValue);
            return retVal.GetAcsCustomDaysResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAcsCustomDaysResponse> ILNetworkService.GetAcsCustomDaysAsync(GetAcsCustomDaysRequest request) {
            return base.Channel.GetAcsCustomDaysAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetAcsCustomDaysResponse> GetAcsCustomDaysAsync() {
            GetAcsCustomDaysRequest inValue = new GetAcsCustomDaysRequest();
            return ((ILNetworkService)(this)).GetAcsCustomDaysAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAcsCustomDayResponse ILNetworkService.GetAcsCustomDay(GetAcsCustomDayRequest request) {
            return base.Channel.GetAcsCustomDay(request);
        }
        
        public AcsCustomDay GetAcsCustomDay(string id) {
            GetAcsCustomDayRequest inValue = new GetAcsCustomDayRequest();
            inValue.id = id;
            GetAcsCustomDayResponse retVal = ((ILNetworkService)(this)).GetAcsCustomDay(inValue);
            return retVal.GetAcsCustomDayResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAcsCustomDayResponse> ILNetworkService.GetAcsCustomDayAsync(GetAcsCustomDayRequest request) {
            return base.Channel.GetAcsCustomDayAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetAcsCustomDayResponse> GetAcsCustomDayAsync(string id) {
            GetAcsCustomDayRequest inValue = new GetAcsCustomDayRequest();
            inValue.id = id;
            return ((ILNetworkService)(this)).GetAcsCustomDayAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAcsWorkDaysWithTransferResponse ILNetworkService.GetAcsWorkDaysWithTransfer(GetAcsWorkDaysWithTransferRequest request) {
            return base.Channel.GetAcsWorkDaysWithTransfer(request);
        }
        
        public AcsWorkDayWithTransfer[] GetAcsWorkDaysWithTransfer() {
            GetAcsWorkDaysWithTransferRequest inValue = new GetAcsWorkDaysWithTransferRequest();
            GetAcsWorkDaysWithTransferResponse retVal = ((ILNetworkService)(this)).GetAcsWorkDaysWithTransfer(inValue);
            return retVal.GetAcsWorkDaysWithTransferResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAcsWorkDaysWithTransferResponse> ILNetworkService.GetAcsWorkDaysWithTransferAsync(GetAcsWorkDaysWithTransferRequest request) {
            return base.Channel.GetAcsWorkDaysWithTransferAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetAcsWorkDaysWithTransferResponse> GetAcsWorkDaysWithTransferAsync() {
            GetAcsWorkDaysWithTransferRequest inValue = new GetAcsWorkDaysWithTransferRequest();
            return ((ILNetworkService)(this)).GetAcsWorkDaysWithTransferAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAcsWorkDayWithTransferResponse ILNetworkService.GetAcsWorkDayWithTransfer(GetAcsWorkDayWithTransferRequest request) {
            return base.Channel.GetAcsWorkDayWithTransfer(request);
        }
        
        public AcsWorkDayWithTransfer GetAcsWorkDayWithTransfer(string id) {
            GetAcsWorkDayWithTransferRequest inValue = new GetAcsWorkDayWithTransferRequest();
            inValue.id = id;
            GetAcsWorkDayWithTransferResponse retVal = ((ILNetworkService)(this)).GetAcsWorkDayWithTransfer(inValue);
            return retVal.GetAcsWorkDayWithTransferResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAcsWorkDayWithTransferResponse> ILNetworkService.GetAcsWorkDayWithTransferAsync(GetAcsWorkDayWithTransferRequest request) {
            return base.Channel.GetAcsWorkDayWithTransferAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetAcsWorkDayWithTransferResponse> GetAcsWorkDayWithTransferAsync(string id) {
            GetAcsWorkDayWithTransferRequest inValue = new GetAcsWorkDayWithTransferRequest();
            inValue.id = id;
            return ((ILNetworkService)(this)).GetAcsWorkDayWithTransferAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetDictionaryElementResponse ILNetworkService.GetDictionaryElement(GetDictionaryElementRequest request) {
            return base.Channel.GetDictionaryElement(request);
        }
        
        public DictionaryElementInfo GetDictionaryElement(string id, DictionaryType type) {
            GetDictionaryElementRequest inValue = new GetDictionaryElementRequest();
            inValue.id = id;
            inValue.type = type;
            GetDictionaryElementResponse retVal = ((ILNetworkService)(this)).GetDictionaryElement(inValue);
            return retVal.GetDictionaryElementResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetDictionaryElementResponse> ILNetworkService.GetDictionaryElementAsync(GetDictionaryElementRequest request) {
            return base.Channel.GetDictionaryElementAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetDictionaryElementResponse> GetDictionaryElementAsync(string id, DictionaryType type) {
            GetDictionaryElementRequest inValue = new GetDictionaryElementRequest();
            inValue.id = id;
            inValue.type = type;
            return ((ILNetworkService)(this)).GetDictionaryElementAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetDictionaryElementsResponse ILNetworkService.GetDictionaryElements(GetDictionaryElementsRequest request) {
            return base.Channel.GetDictionaryElements(request);
        }
        
        public DictionaryElementsInfoData GetDictionaryElements(int pageNumber, int pageSize, DictionaryElementSortedColumn sortedColumn, SortOrder sortOrder, DictionaryType type, bool isIgnoreIncientRigths) {
            GetDictionaryElementsRequest inValue = new GetDictionaryElementsRequest();
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            inValue.type = type;
            inValue.isIgnoreIncientRigths = isIgnoreIncientRigths;
            GetDictionaryElementsResponse retVal = ((ILNetworkService)(this)).GetDictionaryElements(inValue);
            return retVal.GetDictionaryElementsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetDictionaryElementsResponse> ILNetworkService.GetDictionaryElementsAsync(GetDictionaryElementsRequest request) {
            return base.Channel.GetDictionaryElementsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetDictionaryElementsResponse> GetDictionaryElementsAsync(int pageNumber, int pageSize, DictionaryElementSortedColumn sortedColumn, SortOrder sortOrder, DictionaryType type, bool isIgnoreIncientRigths) {
            GetDictionaryElementsRequest inValue = new GetDictionaryElementsRequest();
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            inValue.type = type;
            inValue.isIgnoreIncientRigths = isIgnoreIncientRigths;
            return ((ILNetworkService)(this)).GetDictionaryElementsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetCardTypeResponse ILNetworkService.GetCardType(GetCardTypeRequest request) {
            return base.Channel.GetCardType(request);
        }
        
        public CardTypeInfo GetCardType(string id) {
            GetCardTypeRequest inValue = new GetCardTypeRequest();
            inValue.id = id;
            GetCardTypeResponse retVal = ((ILNetworkService)(this)).GetCardType(inValue);
            return retVal.GetCardTypeResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetCardTypeResponse> ILNetworkService.GetCardTypeAsync(GetCardTypeRequest request) {
            return base.Channel.GetCardTypeAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetCardTypeResponse> GetCardTypeAsync(string id) {
            GetCardTypeRequest inValue = new GetCardTypeRequest();
            inValue.id = id;
            return ((ILNetworkService)(this)).GetCardTypeAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAllBranchResponse ILNetworkService.GetAllBranch(GetAllBranchRequest request) {
            return base.Channel.GetAllBranch(request);
        }
        
        public BranchData GetAllBranch(int pageNumber, int pageSize, BranchSortedColumn sortedColumn, SortOrder sortOrder) {
            GetAllBranchRequest inValue = new GetAllBranchRequest();
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            GetAllBranchResponse retVal = ((ILNetworkService)(this)).GetAllBranch(inValue);
            return retVal.GetAllBranchResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAllBranchResponse> ILNetworkService.GetAllBranchAsync(GetAllBranchRequest request) {
            return base.Channel.GetAllBranchAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetAllBranchResponse> GetAllBranchAsync(int pageNumber, int pageSize, BranchSortedColumn sortedColumn, SortOrder sortOrder) {
            GetAllBranchRequest inValue = new GetAllBranchRequest();
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            return ((ILNetworkService)(this)).GetAllBranchAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetBranchResponse ILNetworkService.GetBranch(GetBranchRequest request) {
            return base.Channel.GetBranch(request);
        }
        
        public BranchInfo GetBranch(string _id) {
            GetBranchRequest inValue = new GetBranchRequest();
            inValue._id = _id;
            GetBranchResponse retVal = ((ILNetworkService)(this)).GetBranch(inValue);
            return retVal.GetBranchResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetBranchResponse> ILNetworkService.GetBranchAsync(GetBranchRequest request) {
            return base.Channel.GetBranchAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetBranchResponse> GetBranchAsync(string _id) {
            GetBranchRequest inValue = new GetBranchRequest();
            inValue._id = _id;
            return ((ILNetworkService)(this)).GetBranchAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetIncidentsResponse ILNetworkService.GetIncidents(GetIncidentsRequest request) {
            return base.Channel.GetIncidents(request);
        }
        
        public IncidentsInfoData GetIncidents(int pageNumber, int pageSize, IncidentSortedColumn sortedColumn, SortOrder sortOrder, IncidentsFilter filter) {
            GetIncidentsRequest inValue = new GetIncidentsRequest();
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            inValue.filter = filter;
            GetIncidentsResponse retVal = ((ILNetworkService)(this)).GetIncidents(inValue);
            return retVal.GetIncidentsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetIncidentsResponse> ILNetworkService.GetIncidentsAsync(GetIncidentsRequest request) {
            return base.Channel.GetIncidentsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetIncidentsResponse> GetIncidentsAsync(int pageNumber, int pageSize, IncidentSortedColumn sortedColumn, SortOrder sortOrder, IncidentsFilter filter) {
            GetIncidentsRequest inValue = new GetIncidentsRequest();
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            inValue.filter = filter;
            return ((ILNetworkService)(this)).GetIncidentsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetIncidentResponse ILNetworkService.GetIncident(GetIncidentRequest request) {
            return base.Channel.GetIncident(request);
        }
        
        public IncidentElementFullInfo GetIncident(string id) {
            GetIncidentRequest inValue = new GetIncidentRequest();
            inValue.id = id;
            GetIncidentResponse retVal = ((ILNetworkService)(this)).GetIncident(inValue);
            return retVal.GetIncidentResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetIncidentResponse> ILNetworkService.GetIncidentAsync(GetIncidentRequest request) {
            return base.Channel.GetIncidentAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetIncidentResponse> GetIncidentAsync(string id) {
            GetIncidentRequest inValue = new GetIncidentRequest();
            inValue.id = id;
            return ((ILNetworkService)(this)).GetIncidentAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        SearchFirebirdIncidentsResponse ILNetworkService.SearchFirebirdIncidents(SearchFirebirdIncidentsRequest request) {
            return base.Channel.SearchFirebirdIncidents(request);
        }
        
        public FirebirdIncidentEventsResult[] SearchFirebirdIncidents(ViolatorFilter filter) {
            SearchFirebirdIncidentsRequest inValue = new SearchFirebirdIncidentsRequest();
            inValue.filter = filter;
            SearchFirebirdIncidentsResponse retVal = ((ILNetworkService)(this)).SearchFirebirdIncidents(inValue);
            return retVal.SearchFirebirdIncidentsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<SearchFirebirdIncidentsResponse> ILNetworkService.SearchFirebirdIncidentsAsync(SearchFirebirdIncidentsRequest request) {
            return base.Channel.SearchFirebirdIncidentsAsync(request);
        }
        
        public System.Threading.Tasks.Task<SearchFirebirdIncidentsResponse> SearchFirebirdIncidentsAsync(ViolatorFilter filter) {
            SearchFirebirdIncidentsRequest inValue = new SearchFirebirdIncidentsRequest();
            inValue.filter = filter;
            return ((ILNetworkService)(this)).SearchFirebirdIncidentsAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        FindViolationByEmployeeResponse ILNetworkService.FindViolationByEmployee(FindViolationByEmployeeRequest request) {
            return base.Channel.FindViolationByEmployee(request);
        }
        
        public Violation[] FindViolationByEmployee(ViolatorFilter violatorFilter) {
            FindViolationByEmployeeRequest inValue = new FindViolationByEmployeeRequest();
            inValue.violatorFilter = violatorFilter;
            FindViolationByEmployeeResponse retVal = ((ILNetworkService)(this)).FindViolationByEmployee(inValue);
            return retVal.FindViolationByEmployeeResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<FindViolationByEmployeeResponse> ILNetworkService.FindViolationByEmployeeAsync(FindViolationByEmployeeRequest request) {
            return base.Channel.FindViolationByEmployeeAsync(request);
        }
        
        public System.Threading.Tasks.Task<FindViolationByEmployeeResponse> FindViolationByEmployeeAsync(ViolatorFilter violatorFilter) {
            FindViolationByEmployeeRequest inValue = new FindViolationByEmployeeRequest();
            inValue.violatorFilter = violatorFilter;
            return ((ILNetworkService)(this)).FindViolationByEmployeeAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetIncidentTemplatesResponse ILNetworkService.GetIncidentTemplates(GetIncidentTemplatesRequest request) {
            return base.Channel.GetIncidentTemplates(request);
        }
        
        public IncidentTemplateInfo[] GetIncidentTemplates() {
            GetIncidentTemplatesRequest inValue = new GetIncidentTemplatesRequest();
            GetIncidentTemplatesResponse retVal = ((ILNetworkService)(this)).GetIncidentTemplates(inValue);
            return retVal.GetIncidentTemplatesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetIncidentTemplatesResponse> ILNetworkService.GetIncidentTemplatesAsync(GetIncidentTemplatesRequest request) {
            return base.Channel.GetIncidentTemplatesAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetIncidentTemplatesResponse> GetIncidentTemplatesAsync() {
            GetIncidentTemplatesRequest inValue = new GetIncidentTemplatesRequest();
            return ((ILNetworkService)(this)).GetIncidentTemplatesAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetOrganizationForEmployeeResponse ILNetworkService.GetOrganizationForEmployee(GetOrganizationForEmployeeRequest request) {
            return base.Channel.GetOrganizationForEmployee(request);
        }
        
        public DictionaryElementInfo[] GetOrganizationForEmployee(string employeeId) {
            GetOrganizationForEmployeeRequest inValue = new GetOrganizationForEmployeeRequest();
            inValue.employeeId = employeeId;
            GetOrganizationForEmployeeResponse retVal = ((ILNetworkService)(this)).GetOrganizationForEmployee(inValue);
            return retVal.GetOrganizationForEmployeeResult;
        }
    }
}
