/*
 * Handles the gateway's apply-common-config request by passing it to the running
 * GatewayServerBuilder, which reloads the backup config. It needs no authentication, config,
 * licence or matching version. It throws if the builder has not been constructed yet.
 */
using Gardalor;
using Gardalor.ClientServer;

namespace SymeZo
{
    [RequestProcessorRegInfo(NeedAuth = false, NeedConfig = false, NeedLicense = false, NeedSameVersion = false)]
    internal class SetNewConfigRequestProcessor : RequestProcessor<GatewayApplyCommonConfigRequest>
    {
        public override string ToString()
        {
            return nameof(SetNewConfigRequestProcessor);
        }

        protected override void ProcessRequestInternal(GatewayApplyCommonConfigRequest request)
        {
            GatewayServerBuilder builder;
            if (!GatewayServerBuilder.TryGatewayServerBuilder(out builder))
            {
                throw new GardalorException("null reference gateway server builder, new config request");
            }

            builder.SetNewCommonConfig();
        }
    }
}
