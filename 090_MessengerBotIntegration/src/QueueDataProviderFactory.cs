/*
 * Supplies a cached IQueueClient aimed at a server that hosts enabled queue-analyst channels.
 * GetQueueClient builds the QueueDataProvider lazily on first use, and the constructor subscribes
 * OnConfigChanged so every config change rebuilds it from a freshly resolved URL.
 * GetQueueServerUrl prefers the local server when it has a matching channel. Otherwise it uses the
 * server of the first matching channel anywhere in the config, and it throws when there is none.
 */
using System;
using System.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Util;
using MessengerBotIntegration.Exceptions;

internal class QueueDataProviderFactory : IService, IQueueClientProvider {
    private readonly IMultiServerConfigProvider _configProvider;
    private readonly ISingleServerConfigReader _singleServerConfigReader;
    /// <summary>
    /// Null until the first successful GetQueueClient or config change; later replaced, never
    /// cleared.
    /// </summary>
    private IQueueClient _queueClient;
    public QueueDataProviderFactory(
        IMultiServerConfigProvider multiServerConfigProvider,
        ISingleServerConfigReader singleServerConfigReader
    ) {
        _configProvider = multiServerConfigProvider;
        _singleServerConfigReader = singleServerConfigReader;
        _configProvider.ConfigChanged += OnConfigChanged;
    }
    /// <exception cref="MessengerBotIntegration.Exceptions.QueueChannelsNotFoundException" />
    public IQueueClient GetQueueClient() {
        if (_queueClient != null) {
			return _queueClient;
        }
		// If resolution throws, the field stays null and the next call retries the lookup.
		var url = GetQueueServerUrl();
        _queueClient = new QueueDataProvider(url);
        return _queueClient;
    }
    private void OnConfigChanged() {
        try {
            var url = GetQueueServerUrl();
            _queueClient = new QueueDataProvider(url);
        } catch (Exception e) {
            LoggerFactory.LogError(e, "Ошибка при обновлении queueDataProvider");
        }
    }

    /// <exception cref="MessengerBotIntegration.Exceptions.QueueChannelsNotFoundException" />
	private string GetQueueServerUrl() {
		var serverId = _singleServerConfigReader.TryGetServerId();
		var config = _configProvider.GetFullConfig();
		if (IsServerContainsQueueChannels(config, serverId)) {
			return $"{config.GetServer(serverId).GetServerUrl()}/";
		} else {
			var channel = config
				.ChannelsConfig
				.SecChannels
				.FirstOrDefault(IsQueuesAnalystAttached);
			// Reached when no enabled channel with the queue analyst exists in the whole config.
			if (channel == null) {
				var msg = "В текущей конфигурации нет камер с включённым контроля длины очереди (F3393374-FF80-4B2A-82A6-B4C70D68FF8E)";
				throw new QueueChannelsNotFoundException(msg);
			}
			return $"{config.GetServerByChannel(channel.Id).GetServerUrl()}/";
		}
	}
    private bool IsServerContainsQueueChannels(CommonConfig commonConfig, Guid serverId) {
        return commonConfig
            .GetServerChannels(serverId)
            .Any(IsQueuesAnalystAttached);
    }

    /// <summary>
    /// A channel matches only when the analyst is attached and the channel is not disabled.
    /// </summary>
    private bool IsQueuesAnalystAttached(SecChannel secChannel) {
        return secChannel.IsAttachedAnalyst("35FC4843-AE5F-4954-8C38-B899224ED576") &&
               !secChannel.IsDisabled;
    }
}
