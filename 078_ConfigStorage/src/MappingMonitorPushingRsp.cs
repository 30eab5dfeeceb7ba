/*
 * Contract for asynchronously pushing a config's monitoring info. The bool reports success.
 */
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;

internal interface IMonitoringInfoPusher
{
   Task<bool> TryPushMonitoringInfoAsync(CommonConfig commonConfig);
}
