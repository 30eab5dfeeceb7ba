namespace CalraTec {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class LNetworkServiceClient : System.ServiceModel.ClientBase<CalraTec.ILNetworkService>, CalraTec.ILNetworkService {
        public LNetworkServiceClient() {
        }
        
        public LNetworkServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public LNetworkServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public LNetworkServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public LNetworkServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		CalraTec.GetAdditionalFieldsResponse CalraTec.ILNetworkService.GetAdditionalFields(CalraTec.GetAdditionalFieldsRequest request) {
			return base.Channel.GetAdditionalFields(request);
		}
		
		public CalraTec.AdditionalFieldValue[] GetAdditionalFields(CalraTec.OwnerFieldType ownerType, string ownerId, CalraTec.SavedFieldContext savedFieldContext) {
			CalraTec.GetAdditionalFieldsRequest inValue = new CalraTec.GetAdditionalFieldsRequest();
			inValue.ownerType = ownerType;
			inValue.ownerId = ownerId;
			inValue.savedFieldContext = savedFieldContext;
			CalraTec.GetAdditionalFieldsResponse retVal = ((CalraTec.ILNetworkService)(this)).GetAdditionalFields(inValue);
			return retVal.GetAdditionalFieldsResult;
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		System.Threading.Tasks.Task<CalraTec.GetAdditionalFieldsResponse> CalraTec.ILNetworkService.GetAdditionalFieldsAsync(CalraTec.GetAdditionalFieldsRequest request) {
			return base.Channel.GetAdditionalFieldsAsync(request);
		}
		
		public System.Threading.Tasks.Task<CalraTec.GetAdditionalFieldsResponse> GetAdditionalFieldsAsync(CalraTec.OwnerFieldType ownerType, string ownerId, CalraTec.SavedFieldContext savedFieldContext) {
			CalraTec.GetAdditionalFieldsRequest inValue = new CalraTec.GetAdditionalFieldsRequest();
			inValue.ownerType = ownerType;
			inValue.ownerId = ownerId;
			inValue.savedFieldContext = savedFieldContext;
			return ((CalraTec.ILNetworkService)(this)).GetAdditionalFieldsAsync(inValue);
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		CalraTec.GetAdditionalFieldsValueForOwnersResponse CalraTec.ILNetworkService.GetAdditionalFieldsValueForOwners(CalraTec.GetAdditionalFieldsValueForOwnersRequest request) {
			return base.Channel.GetAdditionalFieldsValueForOwners(request);
		}
		
		public CalraTec.OwnerAdditionalFieldsValue[] GetAdditionalFieldsValueForOwners(CalraTec.OwnerFieldType ownerType, string[] ownerIds) {
			CalraTec.GetAdditionalFieldsValueForOwnersRequest inValue = new CalraTec.GetAdditionalFieldsValueForOwnersRequest();
			inValue.ownerType = ownerType;
			inValue.ownerIds = ownerIds;
			CalraTec.GetAdditionalFieldsValueForOwnersResponse retVal = ((CalraTec.ILNetworkService)(this)).GetAdditionalFieldsValueForOwners(inValue);
			return retVal.GetAdditionalFieldsValueForOwnersResult;
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		System.Threading.Tasks.Task<CalraTec.GetAdditionalFieldsValueForOwnersResponse> CalraTec.ILNetworkService.GetAdditionalFieldsValueForOwnersAsync(CalraTec.GetAdditionalFieldsValueForOwnersRequest request) {
			return base.Channel.GetAdditionalFieldsValueForOwnersAsync(request);
		}
		
		public System.Threading.Tasks.Task<CalraTec.GetAdditionalFieldsValueForOwnersResponse> GetAdditionalFieldsValueForOwnersAsync(CalraTec.OwnerFieldType ownerType, string[] ownerIds) {
			CalraTec.GetAdditionalFieldsValueForOwnersRequest inValue = new CalraTec.GetAdditionalFieldsValueForOwnersRequest();
			inValue.ownerType = ownerType;
			inValue.ownerIds = ownerIds;
			return ((CalraTec.ILNetworkService)(this)).GetAdditionalFieldsValueForOwnersAsync(inValue);
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		CalraTec.GetAdditionalFieldsForOwnersResponse CalraTec.ILNetworkService.GetAdditionalFieldsForOwners(CalraTec.GetAdditionalFieldsForOwnersRequest request) {
			return base.Channel.GetAdditionalFieldsForOwners(request);
		}
		
		public CalraTec.OwnerAdditionalFieldsValue[] GetAdditionalFieldsForOwners(CalraTec.OwnerFieldType ownerType, string[] ownerIds, CalraTec.SavedFieldContext savedFieldContext) {
			CalraTec.GetAdditionalFieldsForOwnersRequest inValue = new CalraTec.GetAdditionalFieldsForOwnersRequest();
			inValue.ownerType = ownerType;
			inValue.ownerIds = ownerIds;
			inValue.savedFieldContext = savedFieldContext;
			CalraTec.GetAdditionalFieldsForOwnersResponse retVal = ((CalraTec.ILNetworkService)(this)).GetAdditionalFieldsForOwners(inValue);
			return retVal.GetAdditionalFieldsForOwnersResult;
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		System.Threading.Tasks.Task<CalraTec.GetAdditionalFieldsForOwnersResponse> CalraTec.ILNetworkService.GetAdditionalFieldsForOwnersAsync(CalraTec.GetAdditionalFieldsForOwnersRequest request) {
			return base.Channel.GetAdditionalFieldsForOwnersAsync(request);
		}
		
		public System.Threading.Tasks.Task<CalraTec.GetAdditionalFieldsForOwnersResponse> GetAdditionalFieldsForOwnersAsync(CalraTec.OwnerFieldType ownerType, string[] ownerIds, CalraTec.SavedFieldContext savedFieldContext) {
			CalraTec.GetAdditionalFieldsForOwnersRequest inValue = new CalraTec.GetAdditionalFieldsForOwnersRequest();
			inValue.ownerType = ownerType;
			inValue.ownerIds = ownerIds;
			inValue.savedFieldContext = savedFieldContext;
			return ((CalraTec.ILNetworkService)(this)).GetAdditionalFieldsForOwnersAsync(inValue);
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		CalraTec.GetPhotoOrdersResponse CalraTec.ILNetworkService.GetPhotoOrders(CalraTec.GetPhotoOrdersRequest request) {
			return base.Channel.GetPhotoOrders(request);
		}
		
		public CalraTec.PhotoOrder[] GetPhotoOrders(CalraTec.OwnerFieldType ownerType) {
			CalraTec.GetPhotoOrdersRequest inValue = new CalraTec.GetPhotoOrdersRequest();
			inValue.ownerType = ownerType;
			CalraTec.GetPhotoOrdersResponse retVal = ((CalraTec.ILNetworkService)(this)).GetPhotoOrders(inValue);
			return retVal.GetPhotoOrdersResult;
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		System.Threading.Tasks.Task<CalraTec.GetPhotoOrdersResponse> CalraTec.ILNetworkService.GetPhotoOrdersAsync(CalraTec.GetPhotoOrdersRequest request) {
			return base.Channel.GetPhotoOrdersAsync(request);
		}
		
		public System.Threading.Tasks.Task<CalraTec.GetPhotoOrdersResponse> GetPhotoOrdersAsync(CalraTec.OwnerFieldType ownerType) {
			CalraTec.GetPhotoOrdersRequest inValue = new CalraTec.GetPhotoOrdersRequest();
			inValue.ownerType = ownerType;
			return ((CalraTec.ILNetworkService)(this)).GetPhotoOrdersAsync(inValue);
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		CalraTec.GetTagsByMifareProfileIDResponse CalraTec.ILNetworkService.GetTagsByMifareProfileID(CalraTec.GetTagsByMifareProfileIDRequest request) {
			return base.Channel.GetTagsByMifareProfileID(request);
		}
		
		public CalraTec.MifareProfileTagsData[] GetTagsByMifareProfileID(string mifareID) {
			CalraTec.GetTagsByMifareProfileIDRequest inValue = new CalraTec.GetTagsByMifareProfileIDRequest();
			inValue.mifareID = mifareID;
			CalraTec.GetTagsByMifareProfileIDResponse retVal = ((CalraTec.ILNetworkService)(this)).GetTagsByMifareProfileID(inValue);
			return retVal.GetTagsByMifareProfileIDResult;
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		System.Threading.Tasks.Task<CalraTec.GetTagsByMifareProfileIDResponse> CalraTec.ILNetworkService.GetTagsByMifareProfileIDAsync(CalraTec.GetTagsByMifareProfileIDRequest request) {
			return base.Channel.GetTagsByMifareProfileIDAsync(request);
		}
		
		public System.Threading.Tasks.Task<CalraTec.GetTagsByMifareProfileIDResponse> GetTagsByMifareProfileIDAsync(string mifareID) {
			CalraTec.GetTagsByMifareProfileIDRequest inValue = new CalraTec.GetTagsByMifareProfileIDRequest();
			inValue.mifareID = mifareID;
			return ((CalraTec.ILNetworkService)(this)).GetTagsByMifareProfileIDAsync(inValue);
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		CalraTec.GetTagsByReportIDResponse CalraTec.ILNetworkService.GetTagsByReportID(CalraTec.GetTagsByReportIDRequest request) {
			return base.Channel.GetTagsByReportID(request);
		}
		
		public CalraTec.ReportTagsData[] GetTagsByReportID(string reportID) {
			CalraTec.GetTagsByReportIDRequest inValue = new CalraTec.GetTagsByReportIDRequest();
			inValue.reportID = reportID;
			CalraTec.GetTagsByReportIDResponse retVal = ((CalraTec.ILNetworkService)(this)).GetTagsByReportID(inValue);
			return retVal.GetTagsByReportIDResult;
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		System.Threading.Tasks.Task<CalraTec.GetTagsByReportIDResponse> CalraTec.ILNetworkService.GetTagsByReportIDAsync(CalraTec.GetTagsByReportIDRequest request) {
			return base.Channel.GetTagsByReportIDAsync(request);
		}
		
		public System.Threading.Tasks.Task<CalraTec.GetTagsByReportIDResponse> GetTagsByReportIDAsync(string reportID) {
			CalraTec.GetTagsByReportIDRequest inValue = new CalraTec.GetTagsByReportIDRequest();
			inValue.reportID = reportID;
			return ((CalraTec.ILNetworkService)(this)).GetTagsByReportIDAsync(inValue);
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		CalraTec.GetTagsByEmployeeGroupIDResponse CalraTec.ILNetworkService.GetTagsByEmployeeGroupID(CalraTec.GetTagsByEmployeeGroupIDRequest request) {
			return base.Channel.GetTagsByEmployeeGroupID(request);
		}
		
		public CalraTec.EmployeeGroupTagsData[] GetTagsByEmployeeGroupID(string employeeGroupID, bool isShowRemoved) {
			CalraTec.GetTagsByEmployeeGroupIDRequest inValue = new CalraTec.GetTagsByEmployeeGroupIDRequest();
			inValue.employeeGroupID = employeeGroupID;
			inValue.isShowRemoved = isShowRemoved;
			CalraTec.GetTagsByEmployeeGroupIDResponse retVal = ((CalraTec.ILNetworkService)(this)).GetTagsByEmployeeGroupID(inValue);
			return retVal.GetTagsByEmployeeGroupIDResult;
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		System.Threading.Tasks.Task<CalraTec.GetTagsByEmployeeGroupIDResponse> CalraTec.ILNetworkService.GetTagsByEmployeeGroupIDAsync(CalraTec.GetTagsByEmployeeGroupIDRequest request) {
			return base.Channel.GetTagsByEmployeeGroupIDAsync(request);
		}
		
		public System.Threading.Tasks.Task<CalraTec.GetTagsByEmployeeGroupIDResponse> GetTagsByEmployeeGroupIDAsync(string employeeGroupID, bool isShowRemoved) {
			CalraTec.GetTagsByEmployeeGroupIDRequest inValue = new CalraTec.GetTagsByEmployeeGroupIDRequest();
			inValue.employeeGroupID = employeeGroupID;
			inValue.isShowRemoved = isShowRemoved;
			return ((CalraTec.ILNetworkService)(this)).GetTagsByEmployeeGroupIDAsync(inValue);
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		CalraTec.GetTagsByAccessLevelIDResponse CalraTec.ILNetworkService.GetTagsByAccessLevelID(CalraTec.GetTagsByAccessLevelIDRequest request) {
			return base.Channel.GetTagsByAccessLevelID(request);
		}
		
		public CalraTec.AccessLevelTagsData[] GetTagsByAccessLevelID(string accessLevelID) {
			CalraTec.GetTagsByAccessLevelIDRequest inValue = new CalraTec.GetTagsByAccessLevelIDRequest();
			inValue.accessLevelID = accessLevelID;
			CalraTec.GetTagsByAccessLevelIDResponse retVal = ((CalraTec.ILNetworkService)(this)).GetTagsByAccessLevelID(inValue);
			return retVal.GetTagsByAccessLevelIDResult;
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		System.Threading.Tasks.Task<CalraTec.GetTagsByAccessLevelIDResponse> CalraTec.ILNetworkService.GetTagsByAccessLevelIDAsync(CalraTec.GetTagsByAccessLevelIDRequest request) {
			return base.Channel.GetTagsByAccessLevelIDAsync(request);
		}
		
		public System.Threading.Tasks.Task<CalraTec.GetTagsByAccessLevelIDResponse> GetTagsByAccessLevelIDAsync(string accessLevelID) {
			CalraTec.GetTagsByAccessLevelIDRequest inValue = new CalraTec.GetTagsByAccessLevelIDRequest();
			inValue.accessLevelID = accessLevelID;
			return ((CalraTec.ILNetworkService)(this)).GetTagsByAccessLevelIDAsync(inValue);
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		CalraTec.GetTagsByBoxAccessLevelIDResponse CalraTec.ILNetworkService.GetTagsByBoxAccessLevelID(CalraTec.GetTagsByBoxAccessLevelIDRequest request) {
			return base.Channel.GetTagsByBoxAccessLevelID(request);
		}
		
		public CalraTec.BoxAccessLevelTagsData[] GetTagsByBoxAccessLevelID(string accessLevelID) {
			CalraTec.GetTagsByBoxAccessLevelIDRequest inValue = new CalraTec.GetTagsByBoxAccessLevelIDRequest();
			inValue.accessLevelID = accessLevelID;
			CalraTec.GetTagsByBoxAccessLevelIDResponse retVal = ((CalraTec.ILNetworkService)(this)).GetTagsByBoxAccessLevelID(inValue);
			return retVal.GetTagsByBoxAccessLevelIDResult;
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		System.Threading.Tasks.Task<CalraTec.GetTagsByBoxAccessLevelIDResponse> CalraTec.ILNetworkService.GetTagsByBoxAccessLevelIDAsync(CalraTec.GetTagsByBoxAccessLevelIDRequest request) {
			return base.Channel.GetTagsByBoxAccessLevelIDAsync(request);
		}
		
		public System.Threading.Tasks.Task<CalraTec.GetTagsByBoxAccessLevelIDResponse> GetTagsByBoxAccessLevelIDAsync(string accessLevelID) {
			CalraTec.GetTagsByBoxAccessLevelIDRequest inValue = new CalraTec.GetTagsByBoxAccessLevelIDRequest();
			inValue.accessLevelID = accessLevelID;
			return ((CalraTec.ILNetworkService)(this)).GetTagsByBoxAccessLevelIDAsync(inValue);
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		CalraTec.GetTagsByResourceIDResponse CalraTec.ILNetworkService.GetTagsByResourceID(CalraTec.GetTagsByResourceIDRequest request) {
			return base.Channel.GetTagsByResourceID(request);
		}
		
		public CalraTec.ResourceTagsData[] GetTagsByResourceID(string resourceID) {
			CalraTec.GetTagsByResourceIDRequest inValue = new CalraTec.GetTagsByResourceIDRequest();
			inValue.resourceID = resourceID;
			CalraTec.GetTagsByResourceIDResponse retVal = ((CalraTec.ILNetworkService)(this)).GetTagsByResourceID(inValue);
			return retVal.GetTagsByResourceIDResult;
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		System.Threading.Tasks.Task<CalraTec.GetTagsByResourceIDResponse> CalraTec.ILNetworkService.GetTagsByResourceIDAsync(CalraTec.GetTagsByResourceIDRequest request) {
			return base.Channel.GetTagsByResourceIDAsync(request);
		}
		
		public System.Threading.Tasks.Task<CalraTec.GetTagsByResourceIDResponse> GetTagsByResourceIDAsync(string resourceID) {
			CalraTec.GetTagsByResourceIDRequest inValue = new CalraTec.GetTagsByResourceIDRequest();
			inValue.resourceID = resourceID;
			return ((CalraTec.ILNetworkService)(this)).GetTagsByResourceIDAsync(inValue);
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		CalraTec.GetFilterTagsByResourceIDResponse CalraTec.ILNetworkService.GetFilterTagsByResourceID(CalraTec.GetFilterTagsByResourceIDRequest request) {
			return base.Channel.GetFilterTagsByResourceID(request);
		}
		
		public CalraTec.ResourceFilterTagsData[] GetFilterTagsByResourceID(string resourceID) {
			CalraTec.GetFilterTagsByResourceIDRequest inValue = new CalraTec.GetFilterTagsByResourceIDRequest();
			inValue.resourceID = resourceID;
			CalraTec.GetFilterTagsByResourceIDResponse retVal = ((CalraTec.ILNetworkService)(this)).GetFilterTagsByResourceID(inValue);
			return retVal.GetFilterTagsByResourceIDResult;
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		System.Threading.Tasks.Task<CalraTec.GetFilterTagsByResourceIDResponse> CalraTec.ILNetworkService.GetFilterTagsByResourceIDAsync(CalraTec.GetFilterTagsByResourceIDRequest request) {
			return base.Channel.GetFilterTagsByResourceIDAsync(request);
		}
		
		public System.Threading.Tasks.Task<CalraTec.GetFilterTagsByResourceIDResponse> GetFilterTagsByResourceIDAsync(string resourceID) {
			CalraTec.GetFilterTagsByResourceIDRequest inValue = new CalraTec.GetFilterTagsByResourceIDRequest();
			inValue.resourceID = resourceID;
			return ((CalraTec.ILNetworkService)(this)).GetFilterTagsByResourceIDAsync(inValue);
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		CalraTec.GetFilterTagsForResourcesResponse CalraTec.ILNetworkService.GetFilterTagsForResources(CalraTec.GetFilterTagsForResourcesRequest request) {
			return base.Channel.GetFilterTagsForResources(request);
		}
		
		public CalraTec.ResourceFilterTagsData[] GetFilterTagsForResources() {
			CalraTec.GetFilterTagsForResourcesRequest inValue = new CalraTec.GetFilterTagsForResourcesRequest();
			CalraTec.GetFilterTagsForResourcesResponse retVal = ((CalraTec.ILNetworkService)(this)).GetFilterTagsForResources(inValue);
			return retVal.GetFilterTagsForResourcesResult;
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		System.Threading.Tasks.Task<CalraTec.GetFilterTagsForResourcesResponse> CalraTec.ILNetworkService.GetFilterTagsForResourcesAsync(CalraTec.GetFilterTagsForResourcesRequest request) {
			return base.Channel.GetFilterTagsForResourcesAsync(request);
		}
		
		public System.Threading.Tasks.Task<CalraTec.GetFilterTagsForResourcesResponse> GetFilterTagsForResourcesAsync() {
			CalraTec.GetFilterTagsForResourcesRequest inValue = new CalraTec.GetFilterTagsForResourcesRequest();
			return ((CalraTec.ILNetworkService)(this)).GetFilterTagsForResourcesAsync(inValue);
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		CalraTec.GetTagsResponse CalraTec.ILNetworkService.GetTags(CalraTec.GetTagsRequest request) {
			return base.Channel.GetTags(request);
		}
		
		public CalraTec.TagFullInfo[] GetTags() {
			CalraTec.GetTagsRequest inValue = new CalraTec.GetTagsRequest();
			CalraTec.GetTagsResponse retVal = ((CalraTec.ILNetworkService)(this)).GetTags(inValue);
			return retVal.GetTagsResult;
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		System.Threading.Tasks.Task<CalraTec.GetTagsResponse> CalraTec.ILNetworkService.GetTagsAsync(CalraTec.GetTagsRequest request) {
			return base.Channel.GetTagsAsync(request);
		}
		
		public System.Threading.Tasks.Task<CalraTec.GetTagsResponse> GetTagsAsync() {
			CalraTec.GetTagsRequest inValue = new CalraTec.GetTagsRequest();
			return ((CalraTec.ILNetworkService)(this)).GetTagsAsync(inValue);
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		CalraTec.GetFilterTagsResponse CalraTec.ILNetworkService.GetFilterTags(CalraTec.GetFilterTagsRequest request) {
			return base.Channel.GetFilterTags(request);
		}
		
		public CalraTec.FilterTagFullInfo[] GetFilterTags() {
			CalraTec.GetFilterTagsRequest inValue = new CalraTec.GetFilterTagsRequest();
			CalraTec.GetFilterTagsResponse retVal = ((CalraTec.ILNetworkService)(this)).GetFilterTags(inValue);
			return retVal.GetFilterTagsResult;
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		System.Threading.Tasks.Task<CalraTec.GetFilterTagsResponse> CalraTec.ILNetworkService.GetFilterTagsAsync(CalraTec.GetFilterTagsRequest request) {
			return base.Channel.GetFilterTagsAsync(request);
		}
		
		public System.Threading.Tasks.Task<CalraTec.GetFilterTagsResponse> GetFilterTagsAsync() {
			CalraTec.GetFilterTagsRequest inValue = new CalraTec.GetFilterTagsRequest();
			return ((CalraTec.ILNetworkService)(this)).GetFilterTagsAsync(inValue);
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		CalraTec.GetFavoriteFoldersResponse CalraTec.ILNetworkService.GetFavoriteFolders(CalraTec.GetFavoriteFoldersRequest request) {
			return base.Channel.GetFavoriteFolders(request);
		}
		
		public CalraTec.FavoriteFolderInfo[] GetFavoriteFolders(string userId, string folderId, System.Nullable<int> left_key, bool isIncludeChilds) {
			CalraTec.GetFavoriteFoldersRequest inValue = new CalraTec.GetFavoriteFoldersRequest();
			inValue.userId = userId;
			inValue.folderId = folderId;
			inValue.left_key = left_key;
			inValue.isIncludeChilds = isIncludeChilds;
			CalraTec.GetFavoriteFoldersResponse retVal = ((CalraTec.ILNetworkService)(this)).GetFavoriteFolders(inValue);
			return retVal.GetFavoriteFoldersResult;
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		System.Threading.Tasks.Task<CalraTec.GetFavoriteFoldersResponse> CalraTec.ILNetworkService.GetFavoriteFoldersAsync(CalraTec.GetFavoriteFoldersRequest request) {
			return base.Channel.GetFavoriteFoldersAsync(request);
		}
		
		public System.Threading.Tasks.Task<CalraTec.GetFavoriteFoldersResponse> GetFavoriteFoldersAsync(string userId, string folderId, System.Nullable<int> left_key, bool isIncludeChilds) {
			CalraTec.GetFavoriteFoldersRequest inValue = new CalraTec.GetFavoriteFoldersRequest();
			inValue.userId = userId;
			inValue.folderId = folderId;
			inValue.left_key = left_key;
			inValue.isIncludeChilds = isIncludeChilds;
			return ((CalraTec.ILNetworkService)(this)).GetFavoriteFoldersAsync(inValue);
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		CalraTec.GetFavoriteFoldersByWorkplaceResponse CalraTec.ILNetworkService.GetFavoriteFoldersByWorkplace(CalraTec.GetFavoriteFoldersByWorkplaceRequest request) {
			return base.Channel.GetFavoriteFoldersByWorkplace(request);
		}
		
		public CalraTec.FavoriteFolderInfo[] GetFavoriteFoldersByWorkplace(string workpplaceId, string folderId, System.Nullable<int> left_key, bool isIncludeChilds) {
			CalraTec.GetFavoriteFoldersByWorkplaceRequest inValue = new CalraTec.GetFavoriteFoldersByWorkplaceRequest();
			inValue.workpplaceId = workpplaceId;
			inValue.folderId = folderId;
			inValue.left_key = left_key;
			inValue.isIncludeChilds = isIncludeChilds;
			CalraTec.GetFavoriteFoldersByWorkplaceResponse retVal = ((CalraTec.ILNetworkService)(this)).GetFavoriteFoldersByWorkplace(inValue);
			return retVal.GetFavoriteFoldersByWorkplaceResult;
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		System.Threading.Tasks.Task<CalraTec.GetFavoriteFoldersByWorkplaceResponse> CalraTec.ILNetworkService.GetFavoriteFoldersByWorkplaceAsync(CalraTec.GetFavoriteFoldersByWorkplaceRequest request) {
			return base.Channel.GetFavoriteFoldersByWorkplaceAsync(request);
		}
		
		public System.Threading.Tasks.Task<CalraTec.GetFavoriteFoldersByWorkplaceResponse> GetFavoriteFoldersByWorkplaceAsync(string workpplaceId, string folderId, System.Nullable<int> left_key, bool isIncludeChilds) {
			CalraTec.GetFavoriteFoldersByWorkplaceRequest inValue = new CalraTec.GetFavoriteFoldersByWorkplaceRequest();
			inValue.workpplaceId = workpplaceId;
			inValue.folderId = folderId;
			inValue.left_key = left_key;
			inValue.isIncludeChilds = isIncludeChilds;
			return ((CalraTec.ILNetworkService)(this)).GetFavoriteFoldersByWorkplaceAsync(inValue);
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		CalraTec.GetFavoriteFoldersWithEmployeeGroupsResponse CalraTec.ILNetworkService.GetFavoriteFoldersWithEmployeeGroups(CalraTec.GetFavoriteFoldersWithEmployeeGroupsRequest request) {
			return base.Channel.GetFavoriteFoldersWithEmployeeGroups(request);
		}
		
		public CalraTec.FavoriteFolderInfoWithEmployeeGroup[] GetFavoriteFoldersWithEmployeeGroups(string userId, string folderId) {
			CalraTec.GetFavoriteFoldersWithEmployeeGroupsRequest inValue = new CalraTec.GetFavoriteFoldersWithEmployeeGroupsRequest();
			inValue.userId = userId;
			inValue.folderId = folderId;
			CalraTec.GetFavoriteFoldersWithEmployeeGroupsResponse retVal = ((CalraTec.ILNetworkService)(this)).GetFavoriteFoldersWithEmployeeGroups(inValue);
			return retVal.GetFavoriteFoldersWithEmployeeGroupsResult;
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		System.Threading.Tasks.Task<CalraTec.GetFavoriteFoldersWithEmployeeGroupsResponse> CalraTec.ILNetworkService.GetFavoriteFoldersWithEmployeeGroupsAsync(CalraTec.GetFavoriteFoldersWithEmployeeGroupsRequest request) {
			return base.Channel.GetFavoriteFoldersWithEmployeeGroupsAsync(request);
		}
		
		public System.Threading.Tasks.Task<CalraTec.GetFavoriteFoldersWithEmployeeGroupsResponse> GetFavoriteFoldersWithEmployeeGroupsAsync(string userId, string folderId) {
			CalraTec.GetFavoriteFoldersWithEmployeeGroupsRequest inValue = new CalraTec.GetFavoriteFoldersWithEmployeeGroupsRequest();
			inValue.userId = userId;
			inValue.folderId = folderId;
			return ((CalraTec.ILNetworkService)(this)).GetFavoriteFoldersWithEmployeeGroupsAsync(inValue);
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		CalraTec.GetFavoriteFoldersWithEmployeeGroupsByWorkplaceResponse CalraTec.ILNetworkService.GetFavoriteFoldersWithEmployeeGroupsByWorkplace(CalraTec.GetFavoriteFoldersWithEmployeeGroupsByWorkplaceRequest request) {
			return base.Channel.GetFavoriteFoldersWithEmployeeGroupsByWorkplace(request);
		}
		
		public CalraTec.FavoriteFolderInfoWithEmployeeGroup[] GetFavoriteFoldersWithEmployeeGroupsByWorkplace(string workpplaceId, string folderId) {
			CalraTec.GetFavoriteFoldersWithEmployeeGroupsByWorkplaceRequest inValue = new CalraTec.GetFavoriteFoldersWithEmployeeGroupsByWorkplaceRequest();
			inValue.workpplaceId = workpplaceId;
			inValue.folderId = folderId;
			CalraTec.GetFavoriteFoldersWithEmployeeGroupsByWorkplaceResponse retVal = ((CalraTec.ILNetworkService)(this)).GetFavoriteFoldersWithEmployeeGroupsByWorkplace(inValue);
			return retVal.GetFavoriteFoldersWithEmployeeGroupsByWorkplaceResult;
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		System.Threading.Tasks.Task<CalraTec.GetFavoriteFoldersWithEmployeeGroupsByWorkplaceResponse> CalraTec.ILNetworkService.GetFavoriteFoldersWithEmployeeGroupsByWorkplaceAsync(CalraTec.GetFavoriteFoldersWithEmployeeGroupsByWorkplaceRequest request) {
			return base.Channel.GetFavoriteFoldersWithEmployeeGroupsByWorkplaceAsync(request);
		}
		
		public System.Threading.Tasks.Task<CalraTec.GetFavoriteFoldersWithEmployeeGroupsByWorkplaceResponse> GetFavoriteFoldersWithEmployeeGroupsByWorkplaceAsync(string workpplaceId, string folderId) {
			CalraTec.GetFavoriteFoldersWithEmployeeGroupsByWorkplaceRequest inValue = new CalraTec.GetFavoriteFoldersWithEmployeeGroupsByWorkplaceRequest();
			inValue.workpplaceId = workpplaceId;
			inValue.folderId = folderId;
			return ((CalraTec.ILNetworkService)(this)).GetFavoriteFoldersWithEmployeeGroupsByWorkplaceAsync(inValue);
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		CalraTec.GetFavoriteFolderForEmployeeGroupResponse CalraTec.ILNetworkService.GetFavoriteFolderForEmployeeGroup(CalraTec.GetFavoriteFolderForEmployeeGroupRequest request) {
			return base.Channel.GetFavoriteFolderForEmployeeGroup(request);
		}
		
		public CalraTec.FavoriteFolderInfo GetFavoriteFolderForEmployeeGroup(string userId, string employeeGroupId) {
			CalraTec.GetFavoriteFolderForEmployeeGroupRequest inValue = new CalraTec.GetFavoriteFolderForEmployeeGroupRequest();
			inValue.userId = userId;
			inValue.employeeGroupId = employeeGroupId;
			CalraTec.GetFavoriteFolderForEmployeeGroupResponse retVal = ((CalraTec.ILNetworkService)(this)).GetFavoriteFolderForEmployeeGroup(inValue);
			return retVal.GetFavoriteFolderForEmployeeGroupResult;
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		System.Threading.Tasks.Task<CalraTec.GetFavoriteFolderForEmployeeGroupResponse> CalraTec.ILNetworkService.GetFavoriteFolderForEmployeeGroupAsync(CalraTec.GetFavoriteFolderForEmployeeGroupRequest request) {
			return base.Channel.GetFavoriteFolderForEmployeeGroupAsync(request);
		}
		
		public System.Threading.Tasks.Task<CalraTec.GetFavoriteFolderForEmployeeGroupResponse> GetFavoriteFolderForEmployeeGroupAsync(string userId, string employeeGroupId) {
			CalraTec.GetFavoriteFolderForEmployeeGroupRequest inValue = new CalraTec.GetFavoriteFolderForEmployeeGroupRequest();
			inValue.userId = userId;
			inValue.employeeGroupId = employeeGroupId;
			return ((CalraTec.ILNetworkService)(this)).GetFavoriteFolderForEmployeeGroupAsync(inValue);
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		CalraTec.GetFavoriteFolderForEmployeeGroupByWorkplaceResponse CalraTec.ILNetworkService.GetFavoriteFolderForEmployeeGroupByWorkplace(CalraTec.GetFavoriteFolderForEmployeeGroupByWorkplaceRequest request) {
			return base.Channel.GetFavoriteFolderForEmployeeGroupByWorkplace(request);
		}
		
		public CalraTec.FavoriteFolderInfo GetFavoriteFolderForEmployeeGroupByWorkplace(string workpplaceId, string employeeGroupId) {
			CalraTec.GetFavoriteFolderForEmployeeGroupByWorkplaceRequest inValue = new CalraTec.GetFavoriteFolderForEmployeeGroupByWorkplaceRequest();
			inValue.workpplaceId = workpplaceId;
			inValue.employeeGroupId = employeeGroupId;
			CalraTec.GetFavoriteFolderForEmployeeGroupByWorkplaceResponse retVal = ((CalraTec.ILNetworkService)(this)).GetFavoriteFolderForEmployeeGroupByWorkplace(inValue);
			return retVal.GetFavoriteFolderForEmployeeGroupByWorkplaceResult;
		}
		
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		System.Threading.Tasks.Task<CalraTec.GetFavoriteFolderForEmployeeGroupByWorkplaceResponse> CalraTec.ILNetworkService.GetFavoriteFolderForEmployeeGroupByWorkplaceAsync(CalraTec.GetFavoriteFolderForEmployeeGroupByWorkplaceRequest request) {
			return base.Channel.GetFavoriteFolderForEmployeeGroupByWorkplaceAsync(request);
		}
		
		public System.Threading.Tasks.Task<CalraTec.GetFavoriteFolderForEmployeeGroupByWorkplaceResponse> GetFavoriteFolderForEmployeeGroupByWorkplaceAsync(string workpplaceId, string employeeGroupId) {
			CalraTec.GetFavoriteFolderForEmployeeGroupByWorkplaceRequest inValue = new CalraTec.GetFavoriteFolderForEmployeeGroupByWorkplaceRequest();
			inValue.workpplaceId = workpplaceId;
			inValue.employeeGroupId = employeeGroupId;
			return ((CalraTec.ILNetworkService)(this)).GetFavoriteFolderForEmployeeGroupByWorkplaceAsync(inValue);
		}
	}
}
