/*
 * Holds the client's current common configuration and coordinates its replacement. SetCommonConfig
 * lets CommonConfigChanging subscribers cancel a change. Once a config already existed, it goes on
 * to OnConfigChanged, which fetches a fresh config from the listed servers, rebuilds its channel
 * section locally and compares its channels with the old ones. A channel mismatch raises
 * ConfigOnServerChangedCritical, and ConfigOnServerChanged fires after every successful fetch.
 * _configChangedFlag guards both paths, so a call made while a change is in progress returns at
 * once.
 */
namespace Gardalor.GardalorClient
{
	using System;
	using Gardalor.ClientServer;
	using Gardalor.Config;
	using Gardalor.ConfigProviding;

	class ClientConfigHolder : ICommonConfigController, ICommonConfigReader, IService
	{
		private CommonConfig _currentCommonConfig;
		/// <summary>
		/// Re-entry guard shared by OnConfigChanged and OnConfigChangedCritical;
		/// ResetChangedConfigState clears it from outside.
		/// </summary>
		private bool _configChangedFlag;

		#region API
		public event Action<CommonConfigChangingEventArgs> CommonConfigChanging;
		public event Action ConfigOnServerChangedCritical;
		public event Action ConfigOnServerChanged;

		public bool ConfigExists
		{
			get
			{
				return _currentCommonConfig != null;
			}
		}

		public CommonConfig GetCommonConfig()
		{
			if (_currentCommonConfig == null)
			{
				throw new CommonConfigNotFoundException();
			}

			return _currentCommonConfig;
		}

		public void SetCommonConfig(CommonConfig commonConfig)
		{
			// Captured before the assignment, so the first config ever set is stored without
			// triggering a server refresh.
			var NoConfigExists = (_currentCommonConfig == null);

			var ea = new CommonConfigChangingEventArgs(_currentCommonConfig, commonConfig);
			if (CommonConfigChanging != null)
			{
				CommonConfigChanging(ea);
			}

			// A subscriber that sets CancelChange leaves the current config untouched and skips
			// the refresh.
			if (ea.CancelChange)
			{
				return;
			}

			_currentCommonConfig = commonConfig;

			// On later sets, OnConfigChanged fetches from the servers and, if one answers,
			// replaces the config just assigned.
			if (!NoConfigExists)
			{
				OnConfigChanged();
			}
		}

		public void OnConfigChangedCritical()
		{
			// On this path the flag stays set until ResetChangedConfigState runs, so the restart
			// notice fires once.
			if (_configChangedFlag)
			{
				return;
			}

			_configChangedFlag = true;

			Log.Warning("Перезагружаем клиент, т.к. конфигурация изменилась!");

			if (ConfigOnServerChangedCritical != null)
			{
				ConfigOnServerChangedCritical();
			}
		}

		public void OnConfigChanged()
		{
			if (_configChangedFlag)
			{
				return;
			}

			_configChangedFlag = true;

			var oldCommonConfig = _currentCommonConfig;

			// Needs an existing config: RequestNewCommonConfig reads it through GetCommonConfig,
			// which throws when none is set.
			var newCommonConfig = RequestNewCommonConfig();

			if (newCommonConfig == null)
			{
				// No server answered, so the guard is cleared to let a later attempt run, and the
				// old config stays.
				_configChangedFlag = false;
				return;
			}

			Log.For("ChannelsDeletedOrAddedInConfig").LogInfo("Попытка обновить общую конфигурацию без перезагрузки.");

			var localConfig = new LocalConfig();

			localConfig.Initialize(newCommonConfig);

			newCommonConfig.SetChannelsConfig(localConfig.ConstructLocalChannelsConfig(newCommonConfig.ChannelsConfig, true));

			if (!DoChannelsMatchInConfigs(oldCommonConfig.ChannelsConfig, newCommonConfig.ChannelsConfig))
			{
				Log.For("ChannelsToServersBindingsChangedProcess").LogInfo("Не совпадают конфигурации каналов - нужна перезагрузка клиентов");

				// Cleared first, or OnConfigChangedCritical would see the flag set by this method
				// and return without notifying. The critical handler then sets it again, and the
				// assignment below clears it once more.
				_configChangedFlag = false;

				OnConfigChangedCritical();
			}

			// Reached on both outcomes: after a channel mismatch the new config is still stored
			// and ConfigOnServerChanged still fires.
			_currentCommonConfig = newCommonConfig;

			_configChangedFlag = false;

			if (ConfigOnServerChanged != null)
			{
				ConfigOnServerChanged();
			}
		}

		public void ResetChangedConfigState()
		{
			_configChangedFlag = false;
		}

		public void SynchronizedBlock(Action action)
		{
			// Runs the action directly on the calling thread; this method takes no lock itself.
			if (action == null)
			{
				throw new ArgumentNullException("action");
			}

			action.Invoke();
		}

		#endregion

		#region Implementation

		private CommonConfig RequestNewCommonConfig()
		{
			var oldCredentials = NetworkProtocolProvider.GetClientInitArgs();

			var oldCommonConfig = GetCommonConfig();

			CommonConfig newCommonConfig = null;

			// Tries the servers in list order with the old credentials, and the first that returns
			// a config wins. ConfigProviderException moves on to the next server, and other
			// exceptions propagate. Null comes back when the list is empty or every server fails.
			foreach (var server in oldCommonConfig.Servers)
			{
				var serverUrl = EndpointFormatter.CreateServerUri(server.Ip, server.Port);

				try
				{
					var configProvider = new ConfigProvider(serverUrl, oldCredentials.GetAuthInfo(), 30000);

					newCommonConfig = configProvider.GetSingleUserConfig();
					break;
				}
				catch (ConfigProviderException)
				{
				}
			}

			return newCommonConfig;
		}

		private bool DoChannelsMatchInConfigs(ChannelsConfig channelsConfigOld, ChannelsConfig channelsConfigNew)
		{
			// Equal counts, plus every id of each side found in the other, means both sides hold
			// the same id set. Example: old {A, B} and new {A, C} pass the count check (2 = 2) but
			// fail because B is missing from the new config.
			if (channelsConfigOld.SecChannelsCount != channelsConfigNew.SecChannelsCount)
			{
				Log.For("ChannelsToServersBindingsChangedProcess").LogInfo(string.Format("Не совпадают количества каналов в конфигурациях (старая: {0}, новая: {1}) - нужна перезагрузка клиентов", channelsConfigOld.SecChannelsCount, channelsConfigNew.SecChannelsCount));

				return false;
			}

			foreach (var ch in channelsConfigOld.SecChannels)
			{
				if (channelsConfigNew.GetChannel(ch.Id) == null)
				{
					Log.For("ChannelsToServersBindingsChangedProcess").LogInfo(string.Format("В новой конфигурации нет канала {0} из старой - нужна перезагрузка клиентов", ch.Id));

					return false;
				}
			}

			foreach (var ch in channelsConfigNew.SecChannels)
			{
				if (channelsConfigOld.GetChannel(ch.Id) == null)
				{
					Log.For("ChannelsToServersBindingsChangedProcess").LogInfo(string.Format("В старой конфигурации нет канала {0} из новой конфигурации - нужна перезагрузка клиентов", ch.Id));

					return false;
				}
			}

			return true;
		}

		#endregion
	}
}
