namespace CalraTec {
    /// <summary>
    /// Класс для взаимодействия с сервером подсистемы СКД
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class LMonitoringServiceClient : System.ServiceModel.ClientBase<global::IMonitoringService>, global::IMonitoringService {
        
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public LMonitoringServiceClient() {
        }
        
        /// <summary>
        /// Конструктор
        /// </summary>
        public LMonitoringServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        /// <summary>
        /// Конструктор
        /// </summary>
        public LMonitoringServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <summary>
        /// Конструктор
        /// </summary>
        public LMonitoringServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <summary>
        /// Конструктор
        /// </summary>
        public LMonitoringServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void Ping() {
            base.Channel.Ping();
        }
        
        public System.Threading.Tasks.Task PingAsync() {
            return base.Channel.PingAsync();
        }
        
    }
}
