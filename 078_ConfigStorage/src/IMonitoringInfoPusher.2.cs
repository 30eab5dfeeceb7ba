/*
 * Declares one asynchronous attempt to push a config, returning whether it succeeded.
 */
using System.Threading.Tasks;
using Gardalor.Config;

internal interface IMonitoringInfoPusher
{
    Task<bool> TryPushMonitoringInfoAsync(CommonConfig commonConfig);
}
