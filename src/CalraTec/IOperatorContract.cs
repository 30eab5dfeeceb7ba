namespace CalraTec
{
	using System.CodeDom.Compiler;
	using System.ServiceModel;
	using System.Threading.Tasks;
	using System;
	using System.Xml.Serialization;
	using BeltaNo.Models;
	using ViolationType = RusGuard.Models.ViolationType;
	using DepartmentTreeItem = BeltaNo.Models.DepartmentTreeModel;
	using DepartmentPeriodData = BeltaNo.Models.DataForPeriodModel;
	using PresenceInWorkplaceData = BeltaNo.Models.DataOnPresenceInWorkplace;
	using AbsenceInWorkplaceData = BeltaNo.Models.Absent;
	using GraphData = BeltaNo.Models.DataForViolator;
	using ViolationData = BeltaNo.Models.Violator;

	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[ServiceContract(ConfigurationName="IOperatorContract")]
	public interface IOperatorContract
	{
		[OperationContract(Action="http://tempuri.org/IOperatorContract/GetDepartmentTree", ReplyAction="http://tempuri.org/IOperatorContract/GetDepartmentTreeResponse")]
		DepartmentTreeItem[] GetDepartmentTree(System.Nullable<System.Guid> departmentId, bool isChild);
		
		[OperationContract(Action="http://tempuri.org/IOperatorContract/GetDepartmentTree", ReplyAction="http://tempuri.org/IOperatorContract/GetDepartmentTreeResponse")]
		Task<DepartmentTreeItem[]> GetDepartmentTreeAsync(System.Nullable<System.Guid> departmentId, bool isChild);
		
		[OperationContract(Action="http://tempuri.org/IOperatorContract/GetDataForPeriodByDepartments", ReplyAction="http://tempuri.org/IOperatorContract/GetDataForPeriodByDepartmentsResponse")]
		DepartmentPeriodData[] GetDataForPeriodByDepartments(string login, System.Guid[] departmentsIds, System.DateTime startedOn, System.DateTime endedOn, System.Nullable<ViolationType> type);
		
		[OperationContract(Action="http://tempuri.org/IOperatorContract/GetDataForPeriodByDepartments", ReplyAction="http://tempuri.org/IOperatorContract/GetDataForPeriodByDepartmentsResponse")]
		Task<DepartmentPeriodData[]> GetDataForPeriodByDepartmentsAsync(string login, System.Guid[] departmentsIds, System.DateTime startedOn, System.DateTime endedOn, System.Nullable<ViolationType> type);
		
		[OperationContract(Action="http://tempuri.org/IOperatorContract/GetDataForPeriodByDepartmentsDetail", ReplyAction="http://tempuri.org/IOperatorContract/GetDataForPeriodByDepartmentsDetailResponse")]
		DepartmentPeriodData[] GetDataForPeriodByDepartmentsDetail(string login, System.Guid departmentId, System.DateTime startedOn, System.DateTime endedOn);
		
		[OperationContract(Action="http://tempuri.org/IOperatorContract/GetDataForPeriodByDepartmentsDetail", ReplyAction="http://tempuri.org/IOperatorContract/GetDataForPeriodByDepartmentsDetailResponse")]
		Task<DepartmentPeriodData[]> GetDataForPeriodByDepartmentsDetailAsync(string login, System.Guid departmentId, System.DateTime startedOn, System.DateTime endedOn);
		
		[OperationContract(Action="http://tempuri.org/IOperatorContract/GetIsPresentInWorkplace", ReplyAction="http://tempuri.org/IOperatorContract/GetIsPresentInWorkplaceResponse")]
		PresenceInWorkplaceData[] GetIsPresentInWorkplace(System.Guid[] departmentsIds, System.DateTime startedOn);
		
		[OperationContract(Action="http://tempuri.org/IOperatorContract/GetIsPresentInWorkplace", ReplyAction="http://tempuri.org/IOperatorContract/GetIsPresentInWorkplaceResponse")]
		Task<PresenceInWorkplaceData[]> GetIsPresentInWorkplaceAsync(System.Guid[] departmentsIds, System.DateTime startedOn);

        [OperationContract(Action = "http://tempuri.org/IOperatorContract/GetAbscenceInWorkplace", ReplyAction = "http://tempuri.org/IOperatorContract/GetAbscenceInWorkplaceResponse")]
        AbsenceInWorkplaceData[] GetAbscenceInWorkplace(System.Guid departmentId, System.DateTime startedOn);

        [OperationContract(Action = "http://tempuri.org/IOperatorContract/GetAbscenceInWorkplace", ReplyAction = "http://tempuri.org/IOperatorContract/GetAbscenceInWorkplaceResponse")]
        Task<AbsenceInWorkplaceData[]> GetAbscenceInWorkplaceAsync(System.Guid departmentId, System.DateTime startedOn);

        [OperationContract(Action="http://tempuri.org/IOperatorContract/GetDataForGraph", ReplyAction="http://tempuri.org/IOperatorContract/GetDataForGraphResponse")]
		GraphData[] GetDataForGraph(System.Guid departmentId, System.DateTime startedOn, System.DateTime endedOn, System.Nullable<ViolationType> type);
		
		[OperationContract(Action="http://tempuri.org/IOperatorContract/GetDataForGraph", ReplyAction="http://tempuri.org/IOperatorContract/GetDataForGraphResponse")]
		Task<GraphData[]> GetDataForGraphAsync(System.Guid departmentId, System.DateTime startedOn, System.DateTime endedOn, System.Nullable<ViolationType> type);
		
		[OperationContract(Action="http://tempuri.org/IOperatorContract/GetProblemDates", ReplyAction="http://tempuri.org/IOperatorContract/GetProblemDatesResponse")]
		GraphData[] GetProblemDates(System.Guid[] departmentsIds, System.DateTime startedOn, System.DateTime endedOn);
		
		[OperationContract(Action="http://tempuri.org/IOperatorContract/GetProblemDates", ReplyAction="http://tempuri.org/IOperatorContract/GetProblemDatesResponse")]
		Task<GraphData[]> GetProblemDatesAsync(System.Guid[] departmentsIds, System.DateTime startedOn, System.DateTime endedOn);

		[OperationContract(Action="http://tempuri.org/IOperatorContract/GetSystematicViolation", ReplyAction="http://tempuri.org/IOperatorContract/GetSystematicViolationResponse")]
		double GetSystematicViolation(System.Guid userId);
		
		[OperationContract(Action="http://tempuri.org/IOperatorContract/GetSystematicViolation", ReplyAction="http://tempuri.org/IOperatorContract/GetSystematicViolationResponse")]
		Task<double> GetSystematicViolationAsync(System.Guid userId);
		
		[OperationContract(Action="http://tempuri.org/IOperatorContract/GetSystematicViolationByLogin", ReplyAction="http://tempuri.org/IOperatorContract/GetSystematicViolationByLoginResponse")]
		double GetSystematicViolationByLogin(string login);
		
		[OperationContract(Action="http://tempuri.org/IOperatorContract/GetSystematicViolationByLogin", ReplyAction="http://tempuri.org/IOperatorContract/GetSystematicViolationByLoginResponse")]
		Task<double> GetSystematicViolationByLoginAsync(string login);

        [OperationContract(Action = "http://tempuri.org/IOperatorContract/SaveSystematicViolation", ReplyAction = "http://tempuri.org/IOperatorContract/SaveSystematicViolationResponse")]
        int SaveSystematicViolation(System.Guid userId, double percentValue);

        [OperationContract(Action = "http://tempuri.org/IOperatorContract/SaveSystematicViolation", ReplyAction = "http://tempuri.org/IOperatorContract/SaveSystematicViolationResponse")]
        Task<int> SaveSystematicViolationAsync(System.Guid userId, double percentValue);

        [OperationContract(Action = "http://tempuri.org/IOperatorContract/SaveSystematicViolationByLogin", ReplyAction = "http://tempuri.org/IOperatorContract/SaveSystematicViolationByLoginResponse")]
        int SaveSystematicViolationByLogin(string login, double percentValue);

        [OperationContract(Action = "http://tempuri.org/IOperatorContract/SaveSystematicViolationByLogin", ReplyAction = "http://tempuri.org/IOperatorContract/SaveSystematicViolationByLoginResponse")]
        Task<int> SaveSystematicViolationByLoginAsync(string login, double percentValue);

        [OperationContract(Action="http://tempuri.org/IOperatorContract/GetListOfViolations", ReplyAction="http://tempuri.org/IOperatorContract/GetListOfViolationsResponse")]
		ViolationData[] GetListOfViolations(System.Guid userId, System.Guid[] departmentsIds, System.DateTime startedOn, System.DateTime endedOn, System.Nullable<ViolationType> type);
		
		[OperationContract(Action="http://tempuri.org/IOperatorContract/GetListOfViolations", ReplyAction="http://tempuri.org/IOperatorContract/GetListOfViolationsResponse")]
		Task<ViolationData[]> GetListOfViolationsAsync(System.Guid userId, System.Guid[] departmentsIds, System.DateTime startedOn, System.DateTime endedOn, System.Nullable<ViolationType> type);

		[OperationContract(Action="http://tempuri.org/IOperatorContract/GetListOfViolationsByLogin", ReplyAction="http://tempuri.org/IOperatorContract/GetListOfViolationsByLoginResponse")]
		ViolationData[] GetListOfViolationsByLogin(string login, System.Guid[] departmentsIds, System.DateTime startedOn, System.DateTime endedOn, System.Nullable<ViolationType> type);
		
		[OperationContract(Action="http://tempuri.org/IOperatorContract/GetListOfViolationsByLogin", ReplyAction="http://tempuri.org/IOperatorContract/GetListOfViolationsByLoginResponse")]
		Task<ViolationData[]> GetListOfViolationsByLoginAsync(string login, System.Guid[] departmentsIds, System.DateTime startedOn, System.DateTime endedOn, System.Nullable<ViolationType> type);
		
		[OperationContract(Action="http://tempuri.org/IOperatorContract/GetPhoto", ReplyAction="http://tempuri.org/IOperatorContract/GetPhotoResponse")]
		byte[] GetPhoto(System.Guid UserId);
		
		[OperationContract(Action="http://tempuri.org/IOperatorContract/GetPhoto", ReplyAction="http://tempuri.org/IOperatorContract/GetPhotoResponse")]
		Task<byte[]> GetPhotoAsync(System.Guid UserId);
	}
}
