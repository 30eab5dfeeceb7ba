// The interface the built storage services take (AccessValidator, ServerConfigService, PluginConfigService); the
// left-out MappingMonitorPushingRsp.cs's IMonitoringInfoPusher repeats IMonitoringInfoPusher.cs.
using Gardalor;
using Gardalor.ConfigProviding;

internal interface IConfigService : IService
{
   ISingleServerConfigReader SingleServerConfigReader { get; }

   /// <summary>
   /// Takes the file storage and time sync scheduler to use when handling a configuration update.
   /// </summary>
   void HandleConfigUpdate(IConfigFileStorage configFileStorage, TimeSyncScheduler timeSyncScheduler);
}
