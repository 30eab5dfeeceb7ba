/*
 * Keeps a messenger bot connection in step with server configuration. A config-change notification
 * decides whether to drop the old system-token channel, reconnect or disconnect, then stores the
 * new settings as the baseline for the next comparison. Connect and disconnect share a started
 * flag and attach or detach a connection-state handler. Each raise of that handler, and each
 * enabled config update, pushes the local user config to the bot service, but only when this
 * server's id matches the storage id reported by the local config provider.
 */
using System;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.ConfigProviding.Requests;
using Gardalor.MessengerBotIntegration.DataTransferObject;
using Gardalor.MessengerBotIntegrationDTO;
using Gardalor.Network;
using Gardalor.Util.TaskUtility;
using ConfigProviderRequestSender = Gardalor.ConfigProviding.ConfigProvider;

internal class MessengerBotService : IService, IMessengerConfigChangeListener
{
    private static readonly IMcLogger Logger = LoggerFactory.GetLogger("MessengerBotService");
    private readonly ISessionControl _messengerBotChannelsMonitoring;
    private readonly IMessengerBotConnector _messengerBotConnection;
    private readonly ISingleServerConfigReader _singleServerConfigReader;
    /// <summary>
    /// Set only after both the connection and channel monitoring have opened, and cleared only
    /// after both have closed, so a failed step leaves it unchanged and a later call tries again.
    /// </summary>
    private volatile Boolean _isStarted;
    /// <summary>
    /// Previous settings that NotifyConfigChangedAsync compares incoming settings against, then
    /// replaces at its end.
    /// </summary>
    private BotServiceSettings _settings = new BotServiceSettings();

    /// <param name="channelsMonitoring">мониторинг изменения каналов.</param>
    /// <param name="botServiceConnection">Соединение с бот-сервисом .</param>
    /// <param name="singleServerConfigReader">Фасад доступа к конфигурации на локальном сервере.</param>
    /// <exception cref="ArgumentNullException"><paramref name="channelsMonitoring"/>Отсутствует значение.</exception>
    public MessengerBotService(ISessionControl channelsMonitoring,
        IMessengerBotConnector botServiceConnection,
        ISingleServerConfigReader singleServerConfigReader)
    {
        if (channelsMonitoring == null) throw new ArgumentNullException("channelsMonitoring");
        if (botServiceConnection == null) throw new ArgumentNullException("botServiceConnection");
        if (singleServerConfigReader == null) throw new ArgumentNullException("singleServerConfigReader");
        _messengerBotChannelsMonitoring = channelsMonitoring;
        _messengerBotConnection = botServiceConnection;
        _singleServerConfigReader = singleServerConfigReader;
    }

    public Boolean IsBotServiceConnected
    {
        get { return _messengerBotConnection.IsConnected; }
    }

    public async Task ConnectAsync()
    {
        try
        {
            if (_isStarted) return;
            // Detaching first keeps the handler attached once, even when an earlier attempt
            // subscribed and then failed before setting the started flag.
            _messengerBotConnection.IsConnectedChanged -= OnIsConnectedChanged;
            _messengerBotConnection.IsConnectedChanged += OnIsConnectedChanged;
            await _messengerBotConnection.ConnectAsync();
            _messengerBotChannelsMonitoring.Open();
            _isStarted = true;
        }
        catch (Exception e)
        {
            Logger.LogException(e, "Error occured while connecting to bot service");
        }
    }

    public async Task DisconnectAsync()
    {
        try
        {
            if (!_isStarted) return;
            // Detached before disconnecting, so the handler is not invoked for this disconnect.
            _messengerBotConnection.IsConnectedChanged -= OnIsConnectedChanged;
            await _messengerBotConnection.DisconnectAsync();
            _messengerBotChannelsMonitoring.Close();
            _isStarted = false;
        }
        catch (Exception e)
        {
            Logger.LogException(e, "Error occured while disconnecting from bot service");
        }
    }

    public async Task HandleNotificationAsync(Notification notification)
    {
        await _messengerBotConnection.SendNotificationAsync(notification);
    }

    public async Task NotifyConfigChangedAsync(CommonConfig config)
    {
        var botServiceSettings = config.BotServiceSettings;
        var isEnabled = !botServiceSettings.IsBotServiceIntegrationDisabled;
        var isCompanyAccountChanged = !Equals(_settings.CompanyAccount, botServiceSettings.CompanyAccount);
        var isTokenChanged = IsTokenChanged(botServiceSettings);
        // Example: enabled with the same token but a new company account reconnects, then pushes
        // config; enabled with a changed token removes the old token's channel first, then
        // reconnects; a disabled update removes the old channel if the token changed, then
        // disconnects.
        if (isEnabled)
        {
            if (isTokenChanged)
            {
                await ResetSystemTokenAsync(_settings.SystemToken);
                await ReconnectAsync();
            }
            else if (isCompanyAccountChanged || _settings.IsBotServiceIntegrationDisabled)
            {
                await ReconnectAsync();
            }

            await SendNotificationAsync();
        }
        else
        {
            if (isTokenChanged)
            {
                await ResetSystemTokenAsync(_settings.SystemToken);
            }

            await DisconnectAsync();
        }

        // Stored last because every check above compares against the previous settings, including
        // the old token passed to ResetSystemTokenAsync.
        _settings = botServiceSettings;
    }

    private Boolean IsTokenChanged(BotServiceSettings updateSettings)
    {
        // A change is reported only when the tokens differ and neither is Guid.Empty, so setting
        // or clearing a token removes no channel.
        return !Equals(_settings.SystemToken, updateSettings.SystemToken)
               && _settings.SystemToken != Guid.Empty
               && updateSettings.SystemToken != Guid.Empty;
    }

    private async Task ResetSystemTokenAsync(Guid systemToken)
    {
        await _messengerBotConnection.RemoveChannelAsync(systemToken);
    }

    private async Task ReconnectAsync()
    {
        try
        {
            // Both calls log their own exceptions instead of throwing; if the disconnect fails,
            // the started flag stays set and ConnectAsync returns at its guard.
            await DisconnectAsync();
            await ConnectAsync();
        }
        catch (Exception e)
        {
            LoggerFactory.LogException(e, "Error occured while reconnecting to bot service");
        }
    }

    private async Task SendNotificationAsync()
    {
        var commonConfig = _singleServerConfigReader.TryGetSingleServerConfig().Config;
        var serverId = _singleServerConfigReader.TryGetServerId();
        var commonConfigServer = commonConfig.GetServer(serverId);
        var serverUrls = commonConfigServer.GetServerUrls(default(NetworkProtocol));
        var superUser = commonConfig.SuperUser;
        var superPass = commonConfig.SuperPass;
        var authInfo = AuthInfo.CreateFromStrings(superUser, superPass);
        // Requests go to this server's local URL using the superuser credentials from the shared
        // config.
        var configProviderRequestSender = new ConfigProviderRequestSender(serverUrls.LocalUrl, authInfo, 15000);
        var storageId =
            await
                TaskLauncher.RunLongRunningTaskAsync(
                    () => configProviderRequestSender.GetStorageId());
        var isCompleted = false;
        // Only a server whose id equals the provider's storage id sends the config; any other
        // returns here without contacting the bot service.
        if (!serverId.Equals(storageId)) return;
        var config =
                await
                    TaskLauncher.RunLongRunningTaskAsync(
                        () => configProviderRequestSender.GetSingleUserConfig());
        var failCounter = 0;
        // Trace: repeated failures take failCounter to 1, 2, 3, 4; the condition fails at 4, so at
        // most four send attempts are made.
        do
        {
            isCompleted = await _messengerBotConnection.TrySendConfigAsync(config);
            failCounter++;
        } while (!isCompleted && failCounter <= 3);
    }

    private void OnIsConnectedChanged()
    {
        // Started without awaiting, so the event raiser is not blocked, whatever the new
        // connection state is.
        TaskLauncher.LaunchTask(SendNotificationAsync, "Exception during task execution");
    }
}
