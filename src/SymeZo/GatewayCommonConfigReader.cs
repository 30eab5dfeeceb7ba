/*
 * Supplies the common config from the gateway server builder, or null when no builder is
 * available; ConfigExists only tests that result. The two change events exist for the interface
 * and are never raised here.
 */
using System;
using Gardalor.Config;
using Gardalor;

namespace SymeZo
{
    class GatewayCommonConfigReader : IService, ICommonConfigReader
    {
#pragma warning disable 0067

        public event Action ConfigOnServerChangedCritical;

        public event Action ConfigOnServerChanged;

#pragma warning restore 0067

        public bool ConfigExists
        {
            get { return GetCommonConfig() != null; }
        }

        /// <summary>
        /// Queries the builder on every call, and nothing is cached.
        /// </summary>
        public CommonConfig GetCommonConfig()
        {
            GatewayServerBuilder gatewayServerBuilder;
            if (!GatewayServerBuilder.TryGatewayServerBuilder(out gatewayServerBuilder))
                return null;
            return gatewayServerBuilder.Config;
        }
    }
}
