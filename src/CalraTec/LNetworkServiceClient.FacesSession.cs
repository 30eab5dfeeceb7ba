namespace CalraTec {
    /// <summary>
    /// Класс для взаимодействия с сервером подсистемы СКД
    /// </summary>
    public partial class LNetworkServiceClient : System.ServiceModel.ClientBase<ILNetworkService>, ILNetworkService {
        
        /// <summary>
        /// Получает информацию о сотрудниках с заполненными данными
        /// </summary>
        public EmployeesInfoData2 GetAcsEmployees(int pageNumber, int pageSize, EmployeeSortedColumn sortedColumn, SortOrder sortOrder, bool isShowRemoved, string[] securityGroupIds, bool isCountingEmployeesEveryTime, string filter) {
            GetAcsEmployeesRequest inValue = new GetAcsEmployeesRequest();
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            inValue.isShowRemoved = isShowRemoved;
            inValue.securityGroupIds = securityGroupIds;
            inValue.isCountingEmployeesEveryTime = isCountingEmployeesEveryTime;
            inValue.filter = filter;
            return ((ILNetworkService)(this)).GetAcsEmployees(inValue).GetAcsEmployeesResult;
        }

        /// <summary>
        /// Получает информацию о сотрудниках с заполненными данными
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAcsEmployeesResponse> ILNetworkService.GetAcsEmployeesAsync(GetAcsEmployeesRequest request) {
            return System.Threading.Tasks.Task.Run(() => base.Channel.GetAcsEmployees(request)); // Mono's WCF runs a Task operation as a synchronous one returning a Task
        }
        
        /// <summary>
        /// Получает информацию о сотрудниках с заполненными данными
        /// </summary>
        public System.Threading.Tasks.Task<GetAcsEmployeesResponse> GetAcsEmployeesAsync(int pageNumber, int pageSize, EmployeeSortedColumn sortedColumn, SortOrder sortOrder, bool isShowRemoved, string[] securityGroupIds, bool isCountingEmployeesEveryTime, string filter) {
            GetAcsEmployeesRequest inValue = new GetAcsEmployeesRequest();
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            inValue.isShowRemoved = isShowRemoved;
            inValue.securityGroupIds = securityGroupIds;
            inValue.isCountingEmployeesEveryTime = isCountingEmployeesEveryTime;
            inValue.filter = filter;
            return ((ILNetworkService)(this)).GetAcsEmployeesAsync(inValue);
        }
        
        /// <summary>
        /// Возвращает данные о лице сотрудника по Id лица
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        GetEmployeeFaceByIdResponse ILNetworkService.GetEmployeeFaceById(GetEmployeeFaceByIdRequest request) {
            return base.Channel.GetEmployeeFaceById(request);
        }
        
        /// <summary>
        /// Возвращает данные о лице сотрудника по Id лица
        /// </summary>
        public AcsEmployeeFaceVectorFull GetEmployeeFaceById(string faceId) {
            GetEmployeeFaceByIdRequest inValue = new GetEmployeeFaceByIdRequest();
            inValue.faceId = faceId;
            return ((ILNetworkService)(this)).GetEmployeeFaceById(inValue).GetEmployeeFaceByIdResult;
        }
        
        /// <summary>
        /// Возвращает данные о лице сотрудника по Id лица
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetEmployeeFaceByIdResponse> ILNetworkService.GetEmployeeFaceByIdAsync(GetEmployeeFaceByIdRequest request) {
            return base.Channel.GetEmployeeFaceByIdAsync(request);
        }
        
        /// <summary>
        /// Возвращает данные о лице сотрудника по Id лица
        /// </summary>
        public System.Threading.Tasks.Task<GetEmployeeFaceByIdResponse> GetEmployeeFaceByIdAsync(string faceId) {
            GetEmployeeFaceByIdRequest inValue = new GetEmployeeFaceByIdRequest();
            inValue.faceId = faceId;
            return ((ILNetworkService)(this)).GetEmployeeFaceByIdAsync(inValue);
        }
        
        /// <summary>
        /// Возвращает массив данных о лицах сотрудника
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        GetEmployeeFacesResponse ILNetworkService.GetEmployeeFaces(GetEmployeeFacesRequest request) {
            return base.Channel.GetEmployeeFaces(request);
        }
        
        /// <summary>
        /// Возвращает массив данных о лицах сотрудника
        /// </summary>
        public AcsEmployeeFaceVector[] GetEmployeeFaces(string employeeId) {
            GetEmployeeFacesRequest inValue = new GetEmployeeFacesRequest();
            inValue.employeeId = employeeId;
            return ((ILNetworkService)(this)).GetEmployeeFaces(inValue).GetEmployeeFacesResult;
        }
        
        /// <summary>
        /// Возвращает массив данных о лицах сотрудника
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetEmployeeFacesResponse> ILNetworkService.GetEmployeeFacesAsync(GetEmployeeFacesRequest request) {
            return base.Channel.GetEmployeeFacesAsync(request);
        }
        
        /// <summary>
        /// Возвращает массив данных о лицах сотрудника
        /// </summary>
        public System.Threading.Tasks.Task<GetEmployeeFacesResponse> GetEmployeeFacesAsync(string employeeId) {
            GetEmployeeFacesRequest inValue = new GetEmployeeFacesRequest();
            inValue.employeeId = employeeId;
            return ((ILNetworkService)(this)).GetEmployeeFacesAsync(inValue);
        }
        
        /// <summary>
        /// Возвращает массив данных о лицах сотрудника, включая уволенных.
        /// Если в качестве параметра указан сотрудник который был удалён, но не уволен, вернет его данные
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        GetEmployeeFacesIncludeRemovedEmployeesResponse ILNetworkService.GetEmployeeFacesIncludeRemovedEmployees(GetEmployeeFacesIncludeRemovedEmployeesRequest request) {
            return base.Channel.GetEmployeeFacesIncludeRemovedEmployees(request);
        }
        
        /// <summary>
        /// Возвращает массив данных о лицах сотрудника, включая уволенных.
        /// Если в качестве параметра указан сотрудник который был удалён, но не уволен, вернет его данные
        /// </summary>
        public AcsEmployeeFaceVector[] GetEmployeeFacesIncludeRemovedEmployees(string employeeId, bool includeRemovedEmployees) {
            GetEmployeeFacesIncludeRemovedEmployeesRequest inValue = new GetEmployeeFacesIncludeRemovedEmployeesRequest();
            inValue.employeeId = employeeId;
            inValue.includeRemovedEmployees = includeRemovedEmployees;
            return ((ILNetworkService)(this)).GetEmployeeFacesIncludeRemovedEmployees(inValue).GetEmployeeFacesIncludeRemovedEmployeesResult;
        }
        
        /// <summary>
        /// Возвращает массив данных о лицах сотрудника, включая уволенных.
        /// Если в качестве параметра указан сотрудник который был удалён, но не уволен, вернет его данные
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetEmployeeFacesIncludeRemovedEmployeesResponse> ILNetworkService.GetEmployeeFacesIncludeRemovedEmployeesAsync(GetEmployeeFacesIncludeRemovedEmployeesRequest request) {
            return base.Channel.GetEmployeeFacesIncludeRemovedEmployeesAsync(request);
        }
        
        /// <summary>
        /// Возвращает массив данных о лицах сотрудника, включая уволенных.
        /// Если в качестве параметра указан сотрудник который был удалён, но не уволен, вернет его данные
        /// </summary>
        public System.Threading.Tasks.Task<GetEmployeeFacesIncludeRemovedEmployeesResponse> GetEmployeeFacesIncludeRemovedEmployeesAsync(string employeeId, bool includeRemovedEmployees) {
            GetEmployeeFacesIncludeRemovedEmployeesRequest inValue = new GetEmployeeFacesIncludeRemovedEmployeesRequest();
            inValue.employeeId = employeeId;
            inValue.includeRemovedEmployees = includeRemovedEmployees;
            return ((ILNetworkService)(this)).GetEmployeeFacesIncludeRemovedEmployeesAsync(inValue);
        }
        
        /// <summary>
        /// Возвращает массив данных о лицах сотрудника
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        GetEmployeeFacesFullResponse ILNetworkService.GetEmployeeFacesFull(GetEmployeeFacesFullRequest request) {
            return base.Channel.GetEmployeeFacesFull(request);
        }
        
        /// <summary>
        /// Возвращает массив данных о лицах сотрудника
        /// </summary>
        public AcsEmployeeFaceVectorFull[] GetEmployeeFacesFull(string employeeId) {
            GetEmployeeFacesFullRequest inValue = new GetEmployeeFacesFullRequest();
            inValue.employeeId = employeeId;
            return ((ILNetworkService)(this)).GetEmployeeFacesFull(inValue).GetEmployeeFacesFullResult;
        }
        
        /// <summary>
        /// Возвращает массив данных о лицах сотрудника
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetEmployeeFacesFullResponse> ILNetworkService.GetEmployeeFacesFullAsync(GetEmployeeFacesFullRequest request) {
            return base.Channel.GetEmployeeFacesFullAsync(request);
        }
        
        /// <summary>
        /// Возвращает массив данных о лицах сотрудника
        /// </summary>
        public System.Threading.Tasks.Task<GetEmployeeFacesFullResponse> GetEmployeeFacesFullAsync(string employeeId) {
            GetEmployeeFacesFullRequest inValue = new GetEmployeeFacesFullRequest();
            inValue.employeeId = employeeId;
            return ((ILNetworkService)(this)).GetEmployeeFacesFullAsync(inValue);
        }
        
        /// <summary>
        /// Возвращает массив данных о сотуднике
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        GetAcsEmployeesByGroupsResponse ILNetworkService.GetAcsEmployeesByGroups(GetAcsEmployeesByGroupsRequest request) {
            return base.Channel.GetAcsEmployeesByGroups(request);
        }
        
        /// <summary>
        /// Возвращает массив данных о сотуднике
        /// </summary>
        public AcsEmployeeSlim[] GetAcsEmployeesByGroups(string[] groupIds, bool isShowRemoved) {
            GetAcsEmployeesByGroupsRequest inValue = new GetAcsEmployeesByGroupsRequest();
            inValue.groupIds = groupIds;
            inValue.isShowRemoved = isShowRemoved;
            return ((ILNetworkService)(this)).GetAcsEmployeesByGroups(inValue).GetAcsEmployeesByGroupsResult;
        }
        
        /// <summary>
        /// Возвращает массив данных о сотуднике
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetAcsEmployeesByGroupsResponse> ILNetworkService.GetAcsEmployeesByGroupsAsync(GetAcsEmployeesByGroupsRequest request) {
            return base.Channel.GetAcsEmployeesByGroupsAsync(request);
        }
        
        /// <summary>
        /// Возвращает массив данных о сотуднике
        /// </summary>
        public System.Threading.Tasks.Task<GetAcsEmployeesByGroupsResponse> GetAcsEmployeesByGroupsAsync(string[] groupIds, bool isShowRemoved) {
            GetAcsEmployeesByGroupsRequest inValue = new GetAcsEmployeesByGroupsRequest();
            inValue.groupIds = groupIds;
            inValue.isShowRemoved = isShowRemoved;
            return ((ILNetworkService)(this)).GetAcsEmployeesByGroupsAsync(inValue);
        }
        
        /// <summary>
        /// Получает информацию о сотрудниках с заполненными данными
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        GetListAcsEmployeesByGroupResponse ILNetworkService.GetListAcsEmployeesByGroup(GetListAcsEmployeesByGroupRequest request) {
            return base.Channel.GetListAcsEmployeesByGroup(request);
        }
        
        /// <summary>
        /// Получает информацию о сотрудниках с заполненными данными
        /// </summary>
        public EmployeesInfoData GetListAcsEmployeesByGroup(string[] groupIds, int pageNumber, int pageSize, EmployeeSortedColumn sortedColumn, SortOrder sortOrder, bool isCountingEmployeesEveryTime, string foundEmployeeId, bool isShowRemoved) {
            GetListAcsEmployeesByGroupRequest inValue = new GetListAcsEmployeesByGroupRequest();
            inValue.groupIds = groupIds;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            inValue.isCountingEmployeesEveryTime = isCountingEmployeesEveryTime;
            inValue.foundEmployeeId = foundEmployeeId;
            inValue.isShowRemoved = isShowRemoved;
            return ((ILNetworkService)(this)).GetListAcsEmployeesByGroup(inValue).GetListAcsEmployeesByGroupResult;
        }
        
        /// <summary>
        /// Получает информацию о сотрудниках с заполненными данными
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetListAcsEmployeesByGroupResponse> ILNetworkService.GetListAcsEmployeesByGroupAsync(GetListAcsEmployeesByGroupRequest request) {
            return base.Channel.GetListAcsEmployeesByGroupAsync(request);
        }
        
        /// <summary>
        /// Получает информацию о сотрудниках с заполненными данными
        /// </summary>
        public System.Threading.Tasks.Task<GetListAcsEmployeesByGroupResponse> GetListAcsEmployeesByGroupAsync(string[] groupIds, int pageNumber, int pageSize, EmployeeSortedColumn sortedColumn, SortOrder sortOrder, bool isCountingEmployeesEveryTime, string foundEmployeeId, bool isShowRemoved) {
            GetListAcsEmployeesByGroupRequest inValue = new GetListAcsEmployeesByGroupRequest();
            inValue.groupIds = groupIds;
            inValue.pageNumber = pageNumber;
            inValue.pageSize = pageSize;
            inValue.sortedColumn = sortedColumn;
            inValue.sortOrder = sortOrder;
            inValue.isCountingEmployeesEveryTime = isCountingEmployeesEveryTime;
            inValue.foundEmployeeId = foundEmployeeId;
            inValue.isShowRemoved = isShowRemoved;
            return ((ILNetworkService)(this)).GetListAcsEmployeesByGroupAsync(inValue);
        }
        
        /// <summary>
        /// Подключение для сессии с прикладным приложением
        /// </summary>
        public string Connect() {
            return base.Channel.Connect();
        }
        
        /// <summary>
        /// Подключение для сессии с прикладным приложением
        /// </summary>
        public System.Threading.Tasks.Task<string> ConnectAsync() {
            return System.Threading.Tasks.Task.Run(() => base.Channel.Connect()); // Mono's WCF runs a Task operation as a synchronous one returning a Task
        }
        
        /// <summary>
        /// Отключение прикладного приложения
        /// </summary>
        public void Disconnect(string connectionId) {
            base.Channel.Disconnect(connectionId);
        }
        
        /// <summary>
        /// Отключение прикладного приложения
        /// </summary>
        public System.Threading.Tasks.Task DisconnectAsync(string connectionId) {
            return base.Channel.DisconnectAsync(connectionId);
        }
        
        /// <summary>
        /// Получает уведомления
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        GetNotificationResponse ILNetworkService.GetNotification(GetNotificationRequest request) {
            return base.Channel.GetNotification(request);
        }
        
        /// <summary>
        /// Получает уведомления
        /// </summary>
        public NotificationInfo GetNotification(string connectionId) {
            GetNotificationRequest inValue = new GetNotificationRequest();
            inValue.connectionId = connectionId;
            return ((ILNetworkService)(this)).GetNotification(inValue).GetNotificationResult;
        }
        
        /// <summary>
        /// Получает уведомления
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetNotificationResponse> ILNetworkService.GetNotificationAsync(GetNotificationRequest request) {
            return base.Channel.GetNotificationAsync(request);
        }
        
        /// <summary>
        /// Получает уведомления
        /// </summary>
        public System.Threading.Tasks.Task<GetNotificationResponse> GetNotificationAsync(string connectionId) {
            GetNotificationRequest inValue = new GetNotificationRequest();
            inValue.connectionId = connectionId;
            return ((ILNetworkService)(this)).GetNotificationAsync(inValue);
        }
        
        /// <summary>
        /// Запуск операции
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        ProcessResponse ILNetworkService.Process(ProcessRequest request) {
            return base.Channel.Process(request);
        }
        
        /// <summary>
        /// Запуск операции
        /// </summary>
        public void Process(Operation operation, string connectionId) {
            ProcessRequest inValue = new ProcessRequest();
            inValue.operation = operation;
            inValue.connectionId = connectionId;
            ((ILNetworkService)(this)).Process(inValue);
        }
        
        /// <summary>
        /// Запуск операции
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ProcessResponse> ILNetworkService.ProcessAsync(ProcessRequest request) {
            return base.Channel.ProcessAsync(request);
        }
        
        /// <summary>
        /// Запуск операции
        /// </summary>
        public System.Threading.Tasks.Task<ProcessResponse> ProcessAsync(Operation operation, string connectionId) {
            ProcessRequest inValue = new ProcessRequest();
            inValue.operation = operation;
            inValue.connectionId = connectionId;
            return ((ILNetworkService)(this)).ProcessAsync(inValue);
        }

        /// <summary>
        /// Проверить существует ли сессия
        /// </summary>
        public bool IsSessionExists(string guid) {
            return base.Channel.IsSessionExists(guid);
        }

        /// <summary>
        /// Проверить существует ли сессия
        /// </summary>
        public System.Threading.Tasks.Task<bool> IsSessionExistsAsync(string guid) {
            return base.Channel.IsSessionExistsAsync(guid);
        }
    }
}
