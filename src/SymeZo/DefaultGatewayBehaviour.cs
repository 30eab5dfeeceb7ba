/*
 * Gateway behaviour class that extends GatewayBehaviourBase and also implements IService.
 */
using Gardalor;
using Gardalor.Config;

namespace SymeZo
{
    internal class DefaultGatewayBehaviour: GatewayBehaviourBase, IService
    {
        public void FillChhanelsArchiveHistory(CommonConfig config)
        {
        }
    }
}
