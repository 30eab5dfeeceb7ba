/*
 * Declares an asynchronous attempt to push monitoring info for a config, reporting success as a
 * bool.
 */
using System.Threading.Tasks;
using Gardalor.Config;

internal interface IMonitoringInfoPusher
{
    Task<bool> TryPushMonitoringInfoAsync(CommonConfig commonConfig);
}
