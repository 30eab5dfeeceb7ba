using System.Threading.Tasks;
using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;

internal interface IConfigService : IService
{
   ISingleServerConfigReader SingleServerConfigReader { get; }

   /// <summary>
   /// Takes the file storage and time sync scheduler to use when handling a configuration update.
   /// </summary>
   void HandleConfigUpdate(IConfigFileStorage configFileStorage, TimeSyncScheduler timeSyncScheduler);
}

internal interface IMonitoringInfoPusher
{
   /// <summary>
   /// Returns whether the push succeeded instead of throwing.
   /// </summary>
   Task<bool> TryPushMonitoringInfoAsync(CommonConfig commonConfig);
}
