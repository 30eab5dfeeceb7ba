namespace CalraTec {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class OperatorContractClient : System.ServiceModel.ClientBase<CalraTec.IOperatorContract>, CalraTec.IOperatorContract {
        
        public OperatorContractClient() {
        }
        
        public OperatorContractClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public OperatorContractClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public OperatorContractClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public OperatorContractClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public BeltaNo.Models.DepartmentTreeModel[] GetDepartmentTree(System.Nullable<System.Guid> departmentId, bool isChild) {
            return base.Channel.GetDepartmentTree(departmentId, isChild);
        }
        
        public System.Threading.Tasks.Task<BeltaNo.Models.DepartmentTreeModel[]> GetDepartmentTreeAsync(System.Nullable<System.Guid> departmentId, bool isChild) {
            return base.Channel.GetDepartmentTreeAsync(departmentId, isChild);
        }
        
        public BeltaNo.Models.DataForPeriodModel[] GetDataForPeriodByDepartments(string login, System.Guid[] departmentsIds, System.DateTime startedOn, System.DateTime endedOn, System.Nullable<RusGuard.Models.ViolationType> type) {
            return base.Channel.GetDataForPeriodByDepartments(login, departmentsIds, startedOn, endedOn, type);
        }
        
        public System.Threading.Tasks.Task<BeltaNo.Models.DataForPeriodModel[]> GetDataForPeriodByDepartmentsAsync(string login, System.Guid[] departmentsIds, System.DateTime startedOn, System.DateTime endedOn, System.Nullable<RusGuard.Models.ViolationType> type) {
            return base.Channel.GetDataForPeriodByDepartmentsAsync(login, departmentsIds, startedOn, endedOn, type);
        }
        
        public BeltaNo.Models.DataForPeriodModel[] GetDataForPeriodByDepartmentsDetail(string login, System.Guid departmentId, System.DateTime startedOn, System.DateTime endedOn) {
            return base.Channel.GetDataForPeriodByDepartmentsDetail(login, departmentId, startedOn, endedOn);
        }
        
        public System.Threading.Tasks.Task<BeltaNo.Models.DataForPeriodModel[]> GetDataForPeriodByDepartmentsDetailAsync(string login, System.Guid departmentId, System.DateTime startedOn, System.DateTime endedOn) {
            return base.Channel.GetDataForPeriodByDepartmentsDetailAsync(login, departmentId, startedOn, endedOn);
        }
        
        public BeltaNo.Models.DataOnPresenceInWorkplace[] GetIsPresentInWorkplace(System.Guid[] departmentsIds, System.DateTime startedOn) {
            return base.Channel.GetIsPresentInWorkplace(departmentsIds, startedOn);
        }
        
        public System.Threading.Tasks.Task<BeltaNo.Models.DataOnPresenceInWorkplace[]> GetIsPresentInWorkplaceAsync(System.Guid[] departmentsIds, System.DateTime startedOn) {
            return base.Channel.GetIsPresentInWorkplaceAsync(departmentsIds, startedOn);
        }
        
        public BeltaNo.Models.Absent[] GetAbscenceInWorkplace(System.Guid departmentId, System.DateTime startedOn) {
            return base.Channel.GetAbscenceInWorkplace(departmentId, startedOn);
        }
        
        public System.Threading.Tasks.Task<BeltaNo.Models.Absent[]> GetAbscenceInWorkplaceAsync(System.Guid departmentId, System.DateTime startedOn) {
            return base.Channel.GetAbscenceInWorkplaceAsync(departmentId, startedOn);
        }
        
        public BeltaNo.Models.DataForViolator[] GetDataForGraph(System.Guid departmentId, System.DateTime startedOn, System.DateTime endedOn, System.Nullable<RusGuard.Models.ViolationType> type) {
            return base.Channel.GetDataForGraph(departmentId, startedOn, endedOn, type);
        }
        
        public System.Threading.Tasks.Task<BeltaNo.Models.DataForViolator[]> GetDataForGraphAsync(System.Guid departmentId, System.DateTime startedOn, System.DateTime endedOn, System.Nullable<RusGuard.Models.ViolationType> type) {
            return base.Channel.GetDataForGraphAsync(departmentId, startedOn, endedOn, type);
        }
        
        public BeltaNo.Models.DataForViolator[] GetProblemDates(System.Guid[] departmentsIds, System.DateTime startedOn, System.DateTime endedOn) {
            return base.Channel.GetProblemDates(departmentsIds, startedOn, endedOn);
        }
        
        public System.Threading.Tasks.Task<BeltaNo.Models.DataForViolator[]> GetProblemDatesAsync(System.Guid[] departmentsIds, System.DateTime startedOn, System.DateTime endedOn) {
            return base.Channel.GetProblemDatesAsync(departmentsIds, startedOn, endedOn);
        }
        
        public double GetSystematicViolation(System.Guid userId) {
            return base.Channel.GetSystematicViolation(userId);
        }
        
        public System.Threading.Tasks.Task<double> GetSystematicViolationAsync(System.Guid userId) {
            return base.Channel.GetSystematicViolationAsync(userId);
        }
        
        public double GetSystematicViolationByLogin(string login) {
            return base.Channel.GetSystematicViolationByLogin(login);
        }
        
        public System.Threading.Tasks.Task<double> GetSystematicViolationByLoginAsync(string login) {
            return base.Channel.GetSystematicViolationByLoginAsync(login);
        }
        
        public int SaveSystematicViolation(System.Guid userId, double percentValue) {
            return base.Channel.SaveSystematicViolation(userId, percentValue);
        }
        
        public System.Threading.Tasks.Task<int> SaveSystematicViolationAsync(System.Guid userId, double percentValue) {
            return base.Channel.SaveSystematicViolationAsync(userId, percentValue);
        }
        
        public int SaveSystematicViolationByLogin(string login, double percentValue) {
            return base.Channel.SaveSystematicViolationByLogin(login, percentValue);
        }
        
        public System.Threading.Tasks.Task<int> SaveSystematicViolationByLoginAsync(string login, double percentValue) {
            return base.Channel.SaveSystematicViolationByLoginAsync(login, percentValue);
        }
        
        public BeltaNo.Models.Violator[] GetListOfViolations(System.Guid userId, System.Guid[] departmentsIds, System.DateTime startedOn, System.DateTime endedOn, System.Nullable<RusGuard.Models.ViolationType> type) {
            return base.Channel.GetListOfViolations(userId, departmentsIds, startedOn, endedOn, type);
        }
        
        public System.Threading.Tasks.Task<BeltaNo.Models.Violator[]> GetListOfViolationsAsync(System.Guid userId, System.Guid[] departmentsIds, System.DateTime startedOn, System.DateTime endedOn, System.Nullable<RusGuard.Models.ViolationType> type) {
            return base.Channel.GetListOfViolationsAsync(userId, departmentsIds, startedOn, endedOn, type);
        }
        
        public BeltaNo.Models.Violator[] GetListOfViolationsByLogin(string login, System.Guid[] departmentsIds, System.DateTime startedOn, System.DateTime endedOn, System.Nullable<RusGuard.Models.ViolationType> type) {
            return base.Channel.GetListOfViolationsByLogin(login, departmentsIds, startedOn, endedOn, type);
        }
        
        public System.Threading.Tasks.Task<BeltaNo.Models.Violator[]> GetListOfViolationsByLoginAsync(string login, System.Guid[] departmentsIds, System.DateTime startedOn, System.DateTime endedOn, System.Nullable<RusGuard.Models.ViolationType> type) {
            return base.Channel.GetListOfViolationsByLoginAsync(login, departmentsIds, startedOn, endedOn, type);
        }
        
        public byte[] GetPhoto(System.Guid UserId) {
            return base.Channel.GetPhoto(UserId);
        }
        
        public System.Threading.Tasks.Task<byte[]> GetPhotoAsync(System.Guid UserId) {
            return base.Channel.GetPhotoAsync(UserId);
        }
    }
}
