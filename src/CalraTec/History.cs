	namespace CalraTec {
		using System.Diagnostics;
		using System.Xml.Serialization;
		using System.ServiceModel;
		using System.ComponentModel;
		
		
		[System.Diagnostics.DebuggerStepThroughAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
		[MessageContractAttribute(WrapperName="GetAcsAccessLevelsSlimInfo", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
		public partial class GetAcsAccessLevelsSlimInfoRequest {
		}
		
		[System.Diagnostics.DebuggerStepThroughAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
		[MessageContractAttribute(WrapperName="GetAcsAccessLevelsSlimInfoResponse", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
		public partial class GetAcsAccessLevelsSlimInfoResponse {
			
			[System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ACS.A" +
    "ccessLevels")]
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
			[System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
			public AcsAccessLevelSlimInfo[] GetAcsAccessLevelsSlimInfoResult;
			
			public GetAcsAccessLevelsSlimInfoResponse() {
			}
			
			public GetAcsAccessLevelsSlimInfoResponse(AcsAccessLevelSlimInfo[] GetAcsAccessLevelsSlimInfoResult) {
				this.GetAcsAccessLevelsSlimInfoResult = GetAcsAccessLevelsSlimInfoResult;
			}
		}
		
		[System.Diagnostics.DebuggerStepThroughAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
		[MessageContractAttribute(WrapperName="GetAlcoGroupsSlimInfo", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
		public partial class GetAlcoGroupsSlimInfoRequest {
		}
		
		[System.Diagnostics.DebuggerStepThroughAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
		[MessageContractAttribute(WrapperName="GetAlcoGroupsSlimInfoResponse", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
		public partial class GetAlcoGroupsSlimInfoResponse {
			
			[System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ACS.Al" +
    "coGroup")]
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
			[System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
			public AcsAlcoGroupSlimInfo[] GetAlcoGroupsSlimInfoResult;
			
			public GetAlcoGroupsSlimInfoResponse() {
			}
			
			public GetAlcoGroupsSlimInfoResponse(AcsAlcoGroupSlimInfo[] GetAlcoGroupsSlimInfoResult) {
				this.GetAlcoGroupsSlimInfoResult = GetAlcoGroupsSlimInfoResult;
			}
		}
		
		[System.Diagnostics.DebuggerStepThroughAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
		[MessageContractAttribute(WrapperName="GetEmployeePostionsForAlcoGroupResponse", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
		public partial class GetEmployeePostionsForAlcoGroupResponse {
			
			[System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ACS")]
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
			[System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
			public EmployeePositionSlimInfo[] GetEmployeePostionsForAlcoGroupResult;
			
			public GetEmployeePostionsForAlcoGroupResponse() {
			}
			
			public GetEmployeePostionsForAlcoGroupResponse(EmployeePositionSlimInfo[] GetEmployeePostionsForAlcoGroupResult) {
				this.GetEmployeePostionsForAlcoGroupResult = GetEmployeePostionsForAlcoGroupResult;
			}
		}
		
		[System.Diagnostics.DebuggerStepThroughAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
		[MessageContractAttribute(WrapperName="GetPositionCodes", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
		public partial class GetPositionCodesRequest {
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
			public string alcoGroupId;
			
			public GetPositionCodesRequest() {
			}
			
			public GetPositionCodesRequest(string alcoGroupId) {
				this.alcoGroupId = alcoGroupId;
			}
		}
		
		[System.Diagnostics.DebuggerStepThroughAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
		[MessageContractAttribute(WrapperName="GetEmployeeGroupsForAlcoGroup", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
		public partial class GetEmployeeGroupsForAlcoGroupRequest {
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
			public string groupID;
			
			public GetEmployeeGroupsForAlcoGroupRequest() {
			}
			
			public GetEmployeeGroupsForAlcoGroupRequest(string groupID) {
				this.groupID = groupID;
			}
		}
		
		[System.Diagnostics.DebuggerStepThroughAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
		[MessageContractAttribute(WrapperName="GetEmployeeGroupsForAlcoGroupResponse", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
		public partial class GetEmployeeGroupsForAlcoGroupResponse {
			
			[System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entity.ACS" +
    ".AlcoGroup")]
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
			[System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
			public EmployeeGroupForAlcoGroupFull[] GetEmployeeGroupsForAlcoGroupResult;
			
			public GetEmployeeGroupsForAlcoGroupResponse() {
			}
			
			public GetEmployeeGroupsForAlcoGroupResponse(EmployeeGroupForAlcoGroupFull[] GetEmployeeGroupsForAlcoGroupResult) {
				this.GetEmployeeGroupsForAlcoGroupResult = GetEmployeeGroupsForAlcoGroupResult;
			}
		}
		
		[System.Diagnostics.DebuggerStepThroughAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
		[MessageContractAttribute(WrapperName="GetAcsAccessPointDriversResponse", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
		public partial class GetAcsAccessPointDriversResponse {
			
			[System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
    "y.ACS.AccessLevels.AcsAccesPoints")]
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
			[System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
			public AcsAccessPointDriverInfo[] GetAcsAccessPointDriversResult;
			
			public GetAcsAccessPointDriversResponse() {
			}
			
			public GetAcsAccessPointDriversResponse(AcsAccessPointDriverInfo[] GetAcsAccessPointDriversResult) {
				this.GetAcsAccessPointDriversResult = GetAcsAccessPointDriversResult;
			}
		}
		
		[System.Diagnostics.DebuggerStepThroughAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
		[MessageContractAttribute(WrapperName="GetAcsAccessPoints", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
		public partial class GetAcsAccessPointsRequest {
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
			public string accessLevelId;
			
			public GetAcsAccessPointsRequest() {
			}
			
			public GetAcsAccessPointsRequest(string accessLevelId) {
				this.accessLevelId = accessLevelId;
			}
		}
		
		[System.Diagnostics.DebuggerStepThroughAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
		[MessageContractAttribute(WrapperName="GetAcsAccessPointsResponse", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
		public partial class GetAcsAccessPointsResponse {
			
			[System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
    "y.ACS.AccessLevels.AcsAccesPoints")]
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
			[System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
			public AcsAccessPointSlimInfo[] GetAcsAccessPointsResult;
			
			public GetAcsAccessPointsResponse() {
			}
			
			public GetAcsAccessPointsResponse(AcsAccessPointSlimInfo[] GetAcsAccessPointsResult) {
				this.GetAcsAccessPointsResult = GetAcsAccessPointsResult;
			}
		}
		
		[System.Diagnostics.DebuggerStepThroughAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
		[MessageContractAttribute(WrapperName="GeFilteredtDrivers", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
		public partial class GeFilteredtDriversRequest {
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
			[System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
			public string searchString;
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=1)]
			public int pageNumber;
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=2)]
			public int pageSize;
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=3)]
			public AccessPointSortType sortType;
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=4)]
			public SortOrder sortOrder;
			
			public GeFilteredtDriversRequest() {
			}
			
			public GeFilteredtDriversRequest(string searchString, int pageNumber, int pageSize, AccessPointSortType sortType, SortOrder sortOrder) {
				this.searchString = searchString;
				this.pageNumber = pageNumber;
				this.pageSize = pageSize;
				this.sortType = sortType;
				this.sortOrder = sortOrder;
			}
		}
		
		[System.Diagnostics.DebuggerStepThroughAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
		[MessageContractAttribute(WrapperName="GeFilteredtDriversResponse", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
		public partial class GeFilteredtDriversResponse {
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
			[System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
			public AccessPointData GeFilteredtDriversResult;
			
			public GeFilteredtDriversResponse() {
			}
			
			public GeFilteredtDriversResponse(AccessPointData GeFilteredtDriversResult) {
				this.GeFilteredtDriversResult = GeFilteredtDriversResult;
			}
		}
		
		[System.Diagnostics.DebuggerStepThroughAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
		[MessageContractAttribute(WrapperName="GetWorkZonesByDriverID", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
		public partial class GetWorkZonesByDriverIDRequest {
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
			public string driverID;
			
			public GetWorkZonesByDriverIDRequest() {
			}
			
			public GetWorkZonesByDriverIDRequest(string driverID) {
				this.driverID = driverID;
			}
		}
		
		[System.Diagnostics.DebuggerStepThroughAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
		[MessageContractAttribute(WrapperName="GetWorkZonesByDriverIDResponse", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
		public partial class GetWorkZonesByDriverIDResponse {
			
			[System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.datacontract.org/2004/07/SyteLin.BeltaNo.DAL.Entities.Entit" +
    "y.TimeTracking")]
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
			[System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
			public WorkZoneSlimInfo[] GetWorkZonesByDriverIDResult;
			
			public GetWorkZonesByDriverIDResponse() {
			}
			
			public GetWorkZonesByDriverIDResponse(WorkZoneSlimInfo[] GetWorkZonesByDriverIDResult) {
				this.GetWorkZonesByDriverIDResult = GetWorkZonesByDriverIDResult;
			}
		}
		
		[System.Diagnostics.DebuggerStepThroughAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
		[MessageContractAttribute(WrapperName="GetWorkZonesByEmployeeID", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
		public partial class GetWorkZonesByEmployeeIDRequest {
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
			public string employeeID;
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=1)]
			public int pageNumber;
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=2)]
			public int pageSize;
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=3)]
			public WorkZoneSortedColumn sortedColumn;
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=4)]
			public SortOrder sortOrder;
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=5)]
			public WorkZonesOwner workZonesOwner;
			
			public GetWorkZonesByEmployeeIDRequest() {
			}
			
			public GetWorkZonesByEmployeeIDRequest(string employeeID, int pageNumber, int pageSize, WorkZoneSortedColumn sortedColumn, SortOrder sortOrder, WorkZonesOwner workZonesOwner) {
				this.employeeID = employeeID;
				this.pageNumber = pageNumber;
				this.pageSize = pageSize;
				this.sortedColumn = sortedColumn;
				this.sortOrder = sortOrder;
				this.workZonesOwner = workZonesOwner;
			}
		}
		
		[System.Diagnostics.DebuggerStepThroughAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
		[MessageContractAttribute(WrapperName="GetWorkZonesByEmployeeIDResponse", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
		public partial class GetWorkZonesByEmployeeIDResponse {
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
			[System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
			public WorkZonesData GetWorkZonesByEmployeeIDResult;
			
			public GetWorkZonesByEmployeeIDResponse() {
			}
			
			public GetWorkZonesByEmployeeIDResponse(WorkZonesData GetWorkZonesByEmployeeIDResult) {
				this.GetWorkZonesByEmployeeIDResult = GetWorkZonesByEmployeeIDResult;
			}
		}
		
		[System.Diagnostics.DebuggerStepThroughAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
		[MessageContractAttribute(WrapperName="GetWorkZonesByEmployeeIDIncludeRemovedEmployees", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
		public partial class GetWorkZonesByEmployeeIDIncludeRemovedEmployeesRequest {
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
			public string employeeID;
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=1)]
			public int pageNumber;
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=2)]
			public int pageSize;
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=3)]
			public WorkZoneSortedColumn sortedColumn;
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=4)]
			public SortOrder sortOrder;
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=5)]
			public WorkZonesOwner workZonesOwner;
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=6)]
			public bool includeRemovedEmployees;
			
			public GetWorkZonesByEmployeeIDIncludeRemovedEmployeesRequest() {
			}
			
			public GetWorkZonesByEmployeeIDIncludeRemovedEmployeesRequest(string employeeID, int pageNumber, int pageSize, WorkZoneSortedColumn sortedColumn, SortOrder sortOrder, WorkZonesOwner workZonesOwner, bool includeRemovedEmployees) {
				this.employeeID = employeeID;
				this.pageNumber = pageNumber;
				this.pageSize = pageSize;
				this.sortedColumn = sortedColumn;
				this.sortOrder = sortOrder;
				this.workZonesOwner = workZonesOwner;
				this.includeRemovedEmployees = includeRemovedEmployees;
			}
		}
		
		[System.Diagnostics.DebuggerStepThroughAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
		[MessageContractAttribute(WrapperName="GetWorkZonesByEmployeeIDIncludeRemovedEmployeesResponse", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
		public partial class GetWorkZonesByEmployeeIDIncludeRemovedEmployeesResponse {
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
			[System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
			public WorkZonesData GetWorkZonesByEmployeeIDIncludeRemovedEmployeesResult;
			
			public GetWorkZonesByEmployeeIDIncludeRemovedEmployeesResponse() {
			}
			
			public GetWorkZonesByEmployeeIDIncludeRemovedEmployeesResponse(WorkZonesData GetWorkZonesByEmployeeIDIncludeRemovedEmployeesResult) {
				this.GetWorkZonesByEmployeeIDIncludeRemovedEmployeesResult = GetWorkZonesByEmployeeIDIncludeRemovedEmployeesResult;
			}
		}
		
		[System.Diagnostics.DebuggerStepThroughAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
		[MessageContractAttribute(WrapperName="GetWorkZonesByEmployeeGroupID", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
		public partial class GetWorkZonesByEmployeeGroupIDRequest {
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
			public string employeeGroupID;
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=1)]
			public int pageNumber;
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=2)]
			public int pageSize;
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=3)]
			public WorkZoneSortedColumn sortedColumn;
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=4)]
			public SortOrder sortOrder;
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=5)]
			public WorkZonesOwner workZonessOwner;
			
			public GetWorkZonesByEmployeeGroupIDRequest() {
			}
			
			public GetWorkZonesByEmployeeGroupIDRequest(string employeeGroupID, int pageNumber, int pageSize, WorkZoneSortedColumn sortedColumn, SortOrder sortOrder, WorkZonesOwner workZonessOwner) {
				this.employeeGroupID = employeeGroupID;
				this.pageNumber = pageNumber;
				this.pageSize = pageSize;
				this.sortedColumn = sortedColumn;
				this.sortOrder = sortOrder;
				this.workZonessOwner = workZonessOwner;
			}
		}
		
		[System.Diagnostics.DebuggerStepThroughAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
		[MessageContractAttribute(WrapperName="GetWorkSchedulesByEmployeeID", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
		public partial class GetWorkSchedulesByEmployeeIDRequest {
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
			public string employeeID;
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=1)]
			public int pageNumber;
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=2)]
			public int pageSize;
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=3)]
			public WorkScheduleSortedColumn sortedColumn;
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=4)]
			public SortOrder sortOrder;
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=5)]
			public WorkSchedulesOwner workSchedulesOwner;
			
			public GetWorkSchedulesByEmployeeIDRequest() {
			}
			
			public GetWorkSchedulesByEmployeeIDRequest(string employeeID, int pageNumber, int pageSize, WorkScheduleSortedColumn sortedColumn, SortOrder sortOrder, WorkSchedulesOwner workSchedulesOwner) {
				this.employeeID = employeeID;
				this.pageNumber = pageNumber;
				this.pageSize = pageSize;
				this.sortedColumn = sortedColumn;
				this.sortOrder = sortOrder;
				this.workSchedulesOwner = workSchedulesOwner;
			}
		}
		
		[System.Diagnostics.DebuggerStepThroughAttribute()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
		[MessageContractAttribute(WrapperName="GetWorkSchedulesByEmployeeIDResponse", WrapperNamespace="http://www.beltanosecurity.ru", IsWrapped=true)]
		public partial class GetWorkSchedulesByEmployeeIDResponse {
			
			[MessageBodyMemberAttribute(Namespace="http://www.beltanosecurity.ru", Order=0)]
			[System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
			public WorkSchedulesData GetWorkSchedulesByEmployeeIDResult;
			
			public GetWorkSchedulesByEmployeeIDResponse() {
			}
			
			public GetWorkSchedulesByEmployeeIDResponse(WorkSchedulesData GetWorkSchedulesByEmployeeIDResult) {
				this.GetWorkSchedulesByEmployeeIDResult = GetWorkSchedulesByEmployeeIDResult;
			}
		}
	}
