/*
 * Saves a configuration sent by a client and records the change as events. The configure right and
 * the blocked-user check come first. An admin's configuration is then saved as sent, while any
 * other user's changes are merged into a copy of the stored configuration and the merged result is
 * saved. In both paths the event writing starts before the save, and the events themselves are
 * distributed on a background task.
 */
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Threading.Tasks;

namespace ConfigStorage.RequestProcessors.Writer
{
    [RequestProcessorRegInfo(NeedSameVersion = true, NeedAuth = false, NeedLicense = true, NeedConfig = false, CanExecuteWhenIncorrectState = false)]
    class SaveConfigRequestProcessor : RedirectCommandRequestProcessor<SaveConfigRequest>
    {
        private readonly AuthorizationService _authInfoChecker;
        private readonly IServerConfigProvider _configStorageReader;

        private const string ServerConfigurationLogName = "ServerConfiguration";

        private const string ErrorString = "Во время применения конфигурации произошла ошибка при записывании событий в журнал";

        public SaveConfigRequestProcessor(IStorageService serverProvidingService, IConfigSynchronizer configStorageService)
            : base(serverProvidingService, configStorageService.ConfigWriter)
        {
            _authInfoChecker = configStorageService.AuthInfoChecker;
            _configStorageReader = configStorageService.ConfigStorageReader;
        }

        protected override void ExecuteCommand(SaveConfigRequest request)
        {
            // A null configuration ends the command silently, before any rights check.
            if (request.CommonConfig == null)
                return;

            if (!_authInfoChecker.CanConfigure(request.AuthInfo, $"{ToString()}  {request.ServerUrl}"))
            {
                CheckAntiFloodWhenIncorrectLoginOrPassword();

                throw new ConfigStorageAuthException($"{this}: Неправильная авторизация на хранилище.");
            }

            var modifiedConfig = request.CommonConfig;

            if (_authInfoChecker.IsUserBlocked2(request.AuthInfo))
                throw new ServerUserBlockedException($"{this}: Пользователь заблокирован.");

            // An admin's configuration replaces the stored one as sent, with no merge.
            if (_authInfoChecker.IsAdmin(request.AuthInfo))
            {
                TryWriteEventsToUnifiedLog(modifiedConfig);
                ConfigStorageWriter.SaveConfig(modifiedConfig);
                return;
            }

            // For non-admins the log is written once, after the merge, from the merged
            // configuration.
            // The stored configuration is deep-copied so the merge cannot alter the reader's
            // instance.
            var allConfig = _configStorageReader.GetConfig().GetDeepCopy();

            var authorizedUser = allConfig.GetAuthorizedUser(request.AuthInfo);

            var merger = new ConfigMerger(authorizedUser, allConfig, modifiedConfig);
            var mergedConfig = merger.Merge();

            TryWriteEventsToUnifiedLog(mergedConfig);
            ConfigStorageWriter.SaveConfig(mergedConfig);
        }

        private void TryWriteEventsToUnifiedLog(CommonConfig newConfig)
        {
			try
			{
				CommonConfig oldConfig;
				// The old configuration is read here on the calling thread, before SaveConfig
				// runs, so the comparison sees the configuration as it was before this save. The
				// returned flag is ignored, and a failed read leaves oldConfig null.
				TryGetOldCommonConfig(out oldConfig);

				// The task is not awaited, so the save goes on without waiting for the events, and
				// failures inside the task are only logged.
				Task.Run(() =>
				{
					try
					{
						WriteEventsToUnifiedLog(oldConfig, newConfig);
					}
					catch (Exception ex)
					{
						ErrorReporter.GetLogger(ServerConfigurationLogName).LogException(ex, ErrorString);
					}
				});
			}
			catch (Exception ex)
			{
				ErrorReporter.GetLogger(ServerConfigurationLogName).LogException(ex, ErrorString);
			}
		}

        /// <summary>
        /// Any exception from the reader is swallowed and reported as false, with oldConfig left
        /// null.
        /// </summary>
        private bool TryGetOldCommonConfig(out CommonConfig oldConfig)
        {
            oldConfig = null;

		    try
		    {
			    oldConfig = _configStorageReader.GetConfig();
		    }
		    catch (Exception)
		    {
			    return false;
		    }

		    return true;
        }

        private void WriteEventsToUnifiedLog(CommonConfig oldConfig, CommonConfig newConfig)
        {
            var commonConfigEvent = new CommonConfigApplyEvent(ClientData.UserData);

            var initiator = EventInitiatorFactory.GetInitiator(SystemInitiatorTypes.ConfigurationManager);

            DistributeEvent(commonConfigEvent, initiator);

            // Without an old configuration only the apply event is written. Otherwise one
            // rights-changed event follows for each group returned by GetGroupsWithChangedRights.
            if (oldConfig == null) return;

            foreach (var modifiedGroup in oldConfig.GetGroupsWithChangedRights(newConfig))
            {
                var groupRightsEvent = new UserGroupChangedRightsEvent(ClientData.UserData, modifiedGroup.Name);

                DistributeEvent(groupRightsEvent, initiator);
            }
        }

        private void DistributeEvent(RawEvent coreEvent, EventInitiator initiator)
        {
            // Each event is wrapped as a system event with no categories.
            CameraStatisticsContextFactory.DistributeCoreEvent(CoreEvent.CreateSystemEvent(coreEvent, initiator, EventCategories.None));
        }
    }
}
