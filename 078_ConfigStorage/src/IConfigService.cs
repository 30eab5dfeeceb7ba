using Gardalor;
using Gardalor.ConfigProviding;

/// <summary>
/// The single-server side of the configuration (this server's own stored configuration). The same interface stands
/// in MappingMonitorPushingRsp.cs, which stays out of the build because its IMonitoringInfoPusher repeats
/// IMonitoringInfoPusher.cs.
/// </summary>
internal interface IConfigService : IService
{
   ISingleServerConfigReader SingleServerConfigReader { get; }

   /// <summary>
   /// Takes the file storage and time sync scheduler to use when handling a configuration update.
   /// </summary>
   void HandleConfigUpdate(IConfigFileStorage configFileStorage, TimeSyncScheduler timeSyncScheduler);
}
