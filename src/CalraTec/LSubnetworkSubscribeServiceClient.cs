namespace CalraTec {
    using System;
    
    /// <summary>
    /// Класс для подписки на события подсети прав доступа интеллектуального здания
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class LSubnetworkSubscribeServiceClient : System.ServiceModel.ClientBase<CalraTec.ILSubnetworkSubscribeService>, CalraTec.ILSubnetworkSubscribeService {
        
        public LSubnetworkSubscribeServiceClient() {
        }
        
        public LSubnetworkSubscribeServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public LSubnetworkSubscribeServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public LSubnetworkSubscribeServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public LSubnetworkSubscribeServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// Сигнал об изменении состояния подсети
        /// </summary>
        public void ProcessSubnetworkStateChanged(System.Guid subnetworkId) {
            base.Channel.ProcessSubnetworkStateChanged(subnetworkId);
        }
        
        /// <summary>
        /// Сигнал об изменении состояния подсети
        /// </summary>
        public System.Threading.Tasks.Task ProcessSubnetworkStateChangedAsync(System.Guid subnetworkId) {
            return base.Channel.ProcessSubnetworkStateChangedAsync(subnetworkId);
        }
    }
}
