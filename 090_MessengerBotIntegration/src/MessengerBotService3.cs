/*
 * Keeps a SignalR hub connection to the bot service and uses it in two directions: outgoing
 * notifications, frames, server info, config and monitoring events are hub invocations, and
 * incoming "ProcessRequest" messages are handed to a connection obtained from
 * IBotConnectionFactory. ConnectAsync must run before any send or DisconnectAsync, because it
 * creates the connection and hub proxy they use. When the connection closes, it is restarted after
 * a random pause. Entering or leaving Connected raises IsConnectedChanged, and reaching Connected
 * or a SignalR reconnect raises Recovered.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ConfigProviding;
using Gardalor.Diagnostics;
using Gardalor.MessengerBotIntegration.DataTransferObject;
using Microsoft.AspNet.SignalR.Client;
using Gardalor.Util;
using Gardalor.Util.Functions;
using Gardalor.MessengerBotIntegrationDTO;
using Gardalor.Client;

class MessengerBotService3 : IService, IMessengerBotConnector
{
    private readonly ISingleServerConfigReader _singleServerConfigReader;
    private readonly IMcLogger _logger = LoggerFactory.GetLogger("MessengerBotService");
    private readonly IServicesUrlsHolder _servicesUrlsHolder;
    private readonly ProxyFactory _proxyFactory;
    private readonly IBotConnectionFactory _messengerRequestProcessorProvider;
    private HubConnection _connection;
    private IHubProxy _hubProxy;
    /// <summary>
    /// These are passed to Task.Delay, so they are milliseconds: the pause before a restart falls
    /// roughly between 5 and 15 seconds.
    /// </summary>
    private const int _minSecToReconnect = 5000;
    private const int _maxSecToReconnect = 15000;

    private readonly ConnectionErrorReporter _connectionStateManager;

    public event Action Recovered;

    public event Action IsConnectedChanged;

    public MessengerBotService3(
        ISingleServerConfigReader singleServerConfigReader,
        IServicesUrlsHolder servicesUrlsHolder,
        ProxyFactory proxyFactory, 
        IBotConnectionFactory messengerRequestProcessorProvider)
    {
        // Only the config reader is checked; the other dependencies are stored as given.
        if (singleServerConfigReader == null)
            throw new ArgumentNullException(nameof(singleServerConfigReader));

        _singleServerConfigReader = singleServerConfigReader;
        _servicesUrlsHolder = servicesUrlsHolder;
        _proxyFactory = proxyFactory;
        _messengerRequestProcessorProvider = messengerRequestProcessorProvider;
        int resetReconnectAttemptsInterval = 600000;
        _connectionStateManager = 
            new ConnectionErrorReporter(
                _logger.Name, 
                resetReconnectAttemptsInterval,
                includeStackTraceOnError:false);
    }

    public bool IsConnected
    {
        // Stays false until ConnectAsync has created a connection.
        get { return _connection != null && _connection.State == ConnectionState.Connected; }
    }

    public async Task ConnectAsync()
    {
        // An existing live connection is stopped first, and DisconnectAsync detaches its Closed
        // handler, so that stop does not trigger an automatic restart.
        if (IsConnected)
        {
            await DisconnectAsync();
        }

        Guid serverId = _singleServerConfigReader.TryGetServerId();
        var singleServerConfig = _singleServerConfigReader.TryGetSingleServerConfig().Config;
        var botServiceSettings = singleServerConfig.BotServiceSettings;

        // The server id and system token travel in the query string, while the account credentials
        // go in a Basic Authorization header.
        var queryString = new Dictionary<string, string>
                {
                    {"ServerId", serverId.ToString()},
                    {"SystemToken", botServiceSettings.SystemToken.ToString()}
                };
        _connection = new HubConnection(_servicesUrlsHolder.GetBotUrl(), queryString);
        var userName = botServiceSettings.CompanyAccount.UserName;
        var passwordHash = botServiceSettings.CompanyAccount.PasswordHash;
        var authHeaderValue = "Basic " + BasicAuthEncoder.EncodeBasic(userName, passwordHash);

        _connection.Headers.Add("Authorization", authHeaderValue);
        _connection.Proxy = _proxyFactory.CreateProxy(botServiceSettings.ProxySettings);
        _hubProxy = _connection.CreateHubProxy("VideoSurveillanceServerCommunicationHub");
        // Each hub "ProcessRequest" message is deserialized into a MessengerRequest and dispatched
        // to ProcessRequest.
        _hubProxy.On<MessengerRequest>("ProcessRequest", ProcessRequest);

        // Handlers are attached to each new connection object, so every ConnectAsync call wires a
        // fresh set.
        _connection.Closed += PerformReconnectAsync;
        _connection.Reconnected += OnRecovered;
        _connection.StateChanged += ConnectionOnStateChanged;

        // If Start fails, the exception reaches the caller and the success message below is not
        // written.
        await _connection.Start();
        
        var systemToken = botServiceSettings.SystemToken;
        
        var toPrint = "%%% Bot service integration running.";
        Console.WriteLine(toPrint);
        
        LoggerFactory.GetLogger().LogInfo($"{toPrint} System token {systemToken}");
    }

    public async Task DisconnectAsync()
    {
        // The Closed handler is removed before stopping so this deliberate close does not schedule
        // a reconnect.
        _connection.Closed -= PerformReconnectAsync;
        await Gardalor.Util.TaskUtility.TaskLauncher.RunLongRunningTaskAsync(
            () =>
            {
                // Stop is synchronous here, so it is run on a separate long-running task to avoid
                // blocking the awaiting caller.
                _connection.Stop();
            },
            "Exception during task execution");
    }

    public async Task RemoveChannelAsync(Guid systemId)
    {
        // This is the only send method that catches and logs failures; the others let exceptions
        // from Invoke reach their callers.
        try
        {
            await _hubProxy.Invoke("DeleteSystem", systemId);
        }
        catch (Exception e)
        {
            _logger.LogException(e, $"Error occured while deleting system {systemId} from bot service");
        }
    }

    public async Task SendNotificationAsync(Notification notification)
    {
        await _hubProxy.Invoke("SendMessage", notification);
    }

    public async Task SendFrameAsync(FrameWithSystemToken frame)                    
    {
        await _hubProxy.Invoke("PostFrame", frame);
    }

    public async Task SendServerInfoAsync(ServerInfoResponse serverInfo)
    {
        await _hubProxy.Invoke("PostServerInfo", serverInfo);
    }
    
    public async Task<bool> TrySendConfigAsync(Gardalor.Config.CommonConfig commonConfig)
    {
        var configWithToken 
            = new ConfigWithSystemToken
            {
                SystemToken = commonConfig.BotServiceSettings.SystemToken,
                Config = MessengerConfigConverter.ConvertToMessengerConfig(commonConfig)
            };
        // The result is the bool returned by the hub's UpdateConfig method.
        return await _hubProxy.Invoke<bool>("UpdateConfig", configWithToken);
    }

    public async Task SendMonitoringEventAsync(SystemMonitoringEvent systemEvent)
    {
        await _hubProxy.Invoke("PostSystemEvent", systemEvent);
    }
    
    /// <summary>
    /// Nothing awaits this async void handler, so every exception must be caught here.
    /// </summary>
    private async void ProcessRequest(MessengerRequest request)
    {
        try
        {
            string messengerRequestParametersStr = GetMessengerRequestParametersString(request.Parameters);
            _logger.LogInfo(
                $"MessengerBotService, request {request.Type} with parameters: {messengerRequestParametersStr} received");
            // The factory chooses a connection by request type and receives this instance as the
            // IMessengerBotConnector.
            await _messengerRequestProcessorProvider
                .OpenConnection(request.Type, this)
                .SendMessengerRequestAsync(request);

            _logger.LogInfo(
                $"MessengerBotService, request {request.Type} with parameters: {messengerRequestParametersStr} processed successfully");
        }
        catch (Exception procEx)
        {
            _logger.LogException(procEx, procEx.Message);
        }
    }

    /// <summary>
    /// Runs as the Closed handler: it pauses at random, then restarts the same connection. A failed
    /// restart goes to the error reporter, and this method does not loop.
    /// </summary>
    private async void PerformReconnectAsync()
    {
        try
        {
            //даем небольшую паузу перед переподключением
            await Task.Delay(RandomHelper.GetRandomNumber(_minSecToReconnect, _maxSecToReconnect));
            await _connection.Start();
        }
        catch (Exception e)
        {
            _connectionStateManager.ProcessError("Reconnection", e, "Error occured while trying to re-establish connection to bot service.", false);
        }
    }

    private void ConnectionOnStateChanged(StateChange c)
    {
        // For example, Connecting to Connected or Connected to Reconnecting raises
        // IsConnectedChanged, while Reconnecting to Disconnected does not.
        if (c.NewState == ConnectionState.Connected || c.OldState == ConnectionState.Connected)
            IsConnectedChanged?.Invoke();
        if (c.NewState != ConnectionState.Connected)
            return;
        // Every entry into Connected raises Recovered, including the first start. Since the
        // Reconnected event is also hooked, one SignalR reconnect can raise it twice.
        OnRecovered();
    }

    private void OnRecovered()
    {
        Recovered?.Invoke();
    }

    private string GetMessengerRequestParametersString(MessengerRequestParameters parameters)
    {
        StringBuilder builder = new StringBuilder();
        // Only ChannelId and FrameTime are logged, each on its own line.
        builder.AppendLine($"ChannelId {parameters.ChannelId}");
        builder.AppendLine($"FrameTime {parameters.FrameTime}");
        return builder.ToString();
    }
}
