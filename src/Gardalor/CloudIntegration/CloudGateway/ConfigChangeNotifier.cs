/*
 * Reports a cloud credentials change to the config controller as a critical config change.
 */
using Gardalor.CloudIntegration.CloudBroker;
using Gardalor.Config;

namespace Gardalor.CloudIntegration.CloudGateway
{
    public class ConfigChangeNotifier : IService, CloudCredentialsChangedProcessor
    {
        private readonly ICommonConfigController _configController;
        
        public ConfigChangeNotifier(ICommonConfigController configController)
        {
            _configController = configController;
        }
        
        private bool _isNotified;

        public void NotifyConfigChanged()
        {
            // _isNotified is never reset, so only the first call on an instance reaches
            // OnConfigChangedCritical, and later calls return at once.
            if (_isNotified)
                return;
            _isNotified = true;
            _configController.OnConfigChangedCritical();
        }
    }
}
