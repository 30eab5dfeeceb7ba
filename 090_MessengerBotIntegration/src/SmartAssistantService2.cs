/*
 * Keeps a SignalR hub connection to the smart assistant service, receives its "ProcessRequest"
 * calls and passes each to a request handler, and sends responses, configuration and supported
 * commands back through the hub proxy. StartAsync and DisconnectAsync run one at a time behind a
 * one-slot semaphore. On reaching the Connected state, the connection event handlers push
 * configuration and capabilities, and the Closed handler restarts the connection after a random
 * delay. A one-shot timer is renewed on start and on each push; when it elapses it launches a
 * disconnect. A server config change reconnects, but only when a connection is currently up.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.MessengerBotIntegration.DataTransferObject;
using Gardalor.Util;
using Gardalor.Util.TaskUtility;

using MessengerBotIntegration.SmartAssistant;
using MessengerBotIntegration.SmartAssistant.Types;

using Microsoft.AspNet.SignalR.Client;

using Newtonsoft.Json;

using Timer = System.Timers.Timer;

/// <summary>
/// Acts as both a hosted service and the ISmartAssistantClient that request processors are given,
/// so processors can call back into the Send methods below.
/// </summary>
internal class SmartAssistantService2 : IService, ISmartAssistantClient
{
    /// <summary>
    /// Used here only to read the smart assistant URL, which is read again on each start and each
    /// restart after a close.
    /// </summary>
    private readonly MessengerBotIntegration.MessengerBotService2 _servicesUrlsHolder;

    private readonly ISingleServerConfigReader _singleServerConfigReader;

    private readonly ISmartAssistantRequestHandler _smartAssistantRequestProcessorProvider;

    private readonly IMultiServerConfigProvider _multiServerConfigProvider;

    /// <summary>
    /// 120 * 1000 ms gives two minutes, the countdown of the one-shot timer below.
    /// </summary>
    private const int _serviceHealthcheckTimerPeriod = 120 * 1000;

    /// <summary>
    /// Stays null until the first StartAsync, which replaces and disposes any earlier connection
    /// object.
    /// </summary>
    private HubConnection _connection;

    private IHubProxy _hubProxy;

    private Timer _smartAssistantServiceStatusTimer;

    private readonly IMcLogger _logger = SmartAssistantLoggers.ServiceLogger;

    private readonly IMcLogger _requestProcessingLogger = SmartAssistantLoggers.RequestProcessorLogger;

    /// <summary>
    /// One slot, so StartAsync and DisconnectAsync never run their bodies at the same time.
    /// </summary>
    private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);

    public SmartAssistantService2(
        MessengerBotIntegration.MessengerBotService2 servicesUrlsHolder,
        ISingleServerConfigReader singleServerConfigReader,
        ISmartAssistantRequestHandler smartAssistantRequestProcessorProvider,
        ICommonConfigController commonConfigController,
        IAppTerminator appTerminator,
        IMultiServerConfigProvider multiServerConfigProvider)
    {
        this._servicesUrlsHolder = servicesUrlsHolder;
        this._smartAssistantRequestProcessorProvider = smartAssistantRequestProcessorProvider;
        this._multiServerConfigProvider = multiServerConfigProvider;
        this._singleServerConfigReader = singleServerConfigReader;

        // Registers a disconnect on application termination; the exit code is not used.
        appTerminator.AddCleanupAction(this.ServiceShutdown);
        commonConfigController.ConfigOnServerChanged += this.CommonConfig_ConfigOnServerChanged;
    }

    [SuppressMessage("Design", "RCS1163:Unused parameter", Justification = "AppTerminator requires this parameter")]
    private async void ServiceShutdown(int exitCode)
    {
        await this.DisconnectAsync();
    }

    public async Task DisconnectAsync()
    {
        try
        {
            await this._semaphoreSlim.WaitAsync();

            // Only a connection that is up gets torn down; one in another state is left as it is
            // and the timer keeps running.
            if (this.IsConnected)
            {
                this.StopReconnectTimer();

                // The handlers are detached before Dispose, so Connection_Closed, which would
                // restart the connection, does not run for this deliberate close.
                this._connection.Closed -= this.Connection_Closed;
                this._connection.Reconnected -= this.Connection_Reconnected;
                this._connection.StateChanged -= this.Connection_StateChanged;

                this._connection.Dispose();
            }
        }
        catch (Exception exception)
        {
            this._logger.LogException(exception, "Ошибка при разрыве соединения с сервисом (7A0168BA-A5EF-4574-80A6-A2BC4EDBE78D)");
        }
        finally
        {
            this._semaphoreSlim.Release();
        }
    }

    public async Task StartAsync()
    {
        // The URL is read before the try block so the catch block can include it in the log.
        var messengerIgServiceUrl = this._servicesUrlsHolder.GetSmartAssistantUrl();

        try
        {
            await this._semaphoreSlim.WaitAsync();

            // If a connection is already up, the call only restarts the timer countdown and
            // returns without reconnecting.
            if (this.IsConnected)
            {
                this.ReNewServiceHealthcheckTimer();
                return;
            }

            var serverId = this._singleServerConfigReader.TryGetServerId();
            var systemToken = this._multiServerConfigProvider.GetDeviceId();

            // The server id and the device id are sent as connection headers under the names
            // ServerId and SystemToken.
            var headers = new Dictionary<string, string>
                          {
                              { "ServerId", serverId.ToString() },
                              { "SystemToken", systemToken.ToString() }
                          };
            // A previous connection that is not connected is detached and disposed first, so its
            // events cannot fire alongside the new one.
            if (this._connection != null)
            {
                this._connection.Closed -= this.Connection_Closed;
                this._connection.Reconnected -= this.Connection_Reconnected;
                this._connection.StateChanged -= this.Connection_StateChanged;
                this._connection.Dispose();
            }

            this._connection = new HubConnection(messengerIgServiceUrl, headers);

            this._hubProxy = this._connection.CreateHubProxy("SmartAssistantCommunicationHub");

            // The SignalR client needs hub proxies and their handlers set up before Start, so this
            // happens before the connection starts.
            this._hubProxy.On<SmartAssistantRequest>("ProcessRequest", this.ProcessRequestAsync);

            this._connection.Closed += this.Connection_Closed;
            this._connection.Reconnected += this.Connection_Reconnected;
            // The Connected transition raised by the Start below triggers the configuration and
            // capabilities push, so a first connect sends them too.
            this._connection.StateChanged += this.Connection_StateChanged;

            // If Start throws, the catch block only logs the error; the timer is not renewed and
            // the new connection keeps its handlers.
            await this._connection.Start();

            this.ReNewServiceHealthcheckTimer();

            var message = "%%% Smart assistant service integration running.";

            Console.WriteLine(message);
            LoggerFactory.GetIntegrationLogger().LogInfo(message);
        }
        catch (Exception exception)
        {
            // Errors are logged and not rethrown, so a caller's await completes whether or not the
            // connection came up.
            this._logger.LogException(exception, $"Ошибка при подключении к сервису, url: {messengerIgServiceUrl} " + "(C7D12E8C-E3A9-4599-BF04-1714E252251B)");
        }
        finally
        {
            this._semaphoreSlim.Release();
        }
    }

    public async Task SendServerResponseAsync(ServerResponse serverResponse)
    {
        // The hub method name comes from the text attribute on the enum value.
        var methodName = SmartAssistantMethodExtensions.GetTextAttribute(SmartAssistantMethod.PostServerResponse).Text;
        // The response is serialized to a JSON string first, so the hub receives a string
        // argument. SendCommandAsync instead passes the object for the hub client to serialize.
        var serverResponseString = JsonConvert.SerializeObject(serverResponse);
        await this._hubProxy.Invoke(methodName, serverResponseString);
    }

    public async Task SendCommandAsync<TResponse>(SmartAssistantMethod smartAssistantMethod, TResponse responseObject)
    {
        var methodName = SmartAssistantMethodExtensions.GetTextAttribute(smartAssistantMethod).Text;
        // Unlike SendServerResponseAsync, the object is passed as is and the hub client serializes
        // it.
        await this._hubProxy.Invoke(methodName, responseObject);
    }

    /// <summary>
    /// This is the async void hub callback, so every exception must be caught here; nothing
    /// upstream would observe it.
    /// </summary>
    private async void ProcessRequestAsync(SmartAssistantRequest smartAssistantRequest)
    {
        try
        {
            this._requestProcessingLogger.LogDebug($"SmartAssistantService, request {smartAssistantRequest.Type} received");

            // The handler picks a processor for the request and receives this service as the
            // client the processor uses.
            var requestProcessor =
                this._smartAssistantRequestProcessorProvider.HandleSmartAssistantRequest(
                    smartAssistantRequest,
                    this);

            // The processing runs on the thread pool, and the success line is logged only after it
            // completes.
            await Task.Run(() => requestProcessor.ProcessRequestAsync());

            this._requestProcessingLogger.LogDebug($"SmartAssistantService, request {smartAssistantRequest.Type}  processed successfully");
        }
        catch (Exception exception)
        {
            this._requestProcessingLogger.LogException(exception, $"Ошибка при обработке запроса {smartAssistantRequest.Type}. (DC677C9D-6AEE-4C54-812C-4596914C63DC)");
        }
    }

    /// <summary>
    /// Only the Connected state counts, so Connecting and Reconnecting read as not connected.
    /// </summary>
    private bool IsConnected => this._connection != null && this._connection.State == ConnectionState.Connected;

    private async void Connection_Closed()
    {
        var url = this._servicesUrlsHolder.GetSmartAssistantUrl();

        try
        {
            // A random wait between 5000 and 15000 ms before the restart spreads out reconnect
            // attempts. The restart reuses the same connection object and does not take the
            // semaphore.
            await Task.Delay(RandomHelper.GetRandomNumber(5000, 15000));

            await this._connection.Start();
        }
        catch (Exception exception)
        {
            // A failed restart is only logged; this handler does not retry.
            this._logger.LogException(exception, $"Ошибка при подключении к сервису, url: {url} " + "(C7D12E8C-E3A9-4599-BF04-1714E252251B)");
        }
    }

    [SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "No need to localize this")]
    private void Connection_StateChanged(StateChange stateChange)
    {
        // Other state changes are ignored; only arriving in Connected triggers the push.
        if (stateChange.NewState != ConnectionState.Connected)
        {
            return;
        }

        // Shares the push logic, so both a first connect and a reconnect send configuration and
        // capabilities.
        this.Connection_Reconnected();
    }

    private void Connection_Reconnected()
    {
        // Both pushes are launched without being awaited, so they run at the same time and fail
        // independently.
        TaskLauncher.LaunchTask(this.SendConfigurationToSmartAssistantServiceAsync, "Exception during task execution");
        TaskLauncher.LaunchTask(this.SendServerCapabilitiesToSmartAssistantServiceAsync, "Exception during task execution");
    }

    private void ReNewServiceHealthcheckTimer()
    {
        // The timer is created lazily with AutoReset off, so it fires once, two minutes after the
        // last renewal.
        if (this._smartAssistantServiceStatusTimer == null)
        {
            this._smartAssistantServiceStatusTimer = new Timer(_serviceHealthcheckTimerPeriod)
            {
                Enabled = false,
                AutoReset = false
            };

            this._smartAssistantServiceStatusTimer.Elapsed += this.CheckServiceConnection;
        }

        // Stop then Start restarts the full two-minute countdown from now.
        this._smartAssistantServiceStatusTimer.Stop();
        this._smartAssistantServiceStatusTimer.Start();
    }

    private void StopReconnectTimer()
    {
        if (this._smartAssistantServiceStatusTimer == null)
        {
            return;
        }

        // After the detach, disposal and null, the next renewal creates a fresh timer.
        this._smartAssistantServiceStatusTimer.Elapsed -= this.CheckServiceConnection;
        this._smartAssistantServiceStatusTimer.Stop();
        this._smartAssistantServiceStatusTimer.Dispose();
        this._smartAssistantServiceStatusTimer = null;
    }

    [SuppressMessage("Design", "RCS1163:Unused parameter", Justification = "this required for attached event handler")]
    private void CheckServiceConnection(object sender, ElapsedEventArgs args)
    {
        // The Elapsed event runs on a pool thread, so the disconnect is launched as a task rather
        // than awaited.
        TaskLauncher.LaunchTask(this.DisconnectAsync, "Exception during task execution");
    }

    private async void CommonConfig_ConfigOnServerChanged()
    {
        await this.ReconnectAsync();
    }

    private async Task ReconnectAsync()
    {
        try
        {
            // A config change while disconnected does nothing; the new settings take effect on the
            // next StartAsync.
            if (!this.IsConnected)
            {
                return;
            }

            // DisconnectAsync and StartAsync each take the semaphore separately, so another call
            // can run between them.
            await this.DisconnectAsync();
            await this.StartAsync();
        }
        catch (Exception exception)
        {
            this._logger.LogException(exception, "Ошибка при переподключении к сервису. (E2260F4A-976B-497A-862F-B50892BEF3D7)");
        }
    }

    private async Task SendConfigurationToSmartAssistantServiceAsync()
    {
        if (!this.IsConnected)
        {
            return;
        }

        try
        {
            // Each push restarts the timer countdown.
            this.ReNewServiceHealthcheckTimer();

            // Refresh runs before GetFullConfig so the latest configuration is sent.
            this._multiServerConfigProvider.Refresh();
            var commonConfig = this._multiServerConfigProvider.GetFullConfig();

            // With i running from 0 through 3, this makes up to four attempts with no delay
            // between them, stopping at the first true.
            for (var i = 0; i <= 3; i++)
            {
                var isSent = await this.TrySendConfigAsync(commonConfig);
                if (isSent)
                {
                    break;
                }
            }
        }
        catch (Exception exception)
        {
            this._logger.LogException(exception, "Не удалось обновить конфигурацию на сервисе (DD158FC0-CBEA-4E73-9230-F5460A0664DD)");
        }
    }

    private async Task SendServerCapabilitiesToSmartAssistantServiceAsync()
    {
        if (!this.IsConnected)
        {
            return;
        }

        try
        {
            this.ReNewServiceHealthcheckTimer();

            // With i below 3, this makes up to three attempts, stopping at the first true.
            for (var i = 0; i < 3; i++)
            {
                var isSent = await this.TrySendSupportedCommandsAsync();
                if (isSent)
                {
                    break;
                }
            }
        }
        catch (Exception exception)
        {
            this._logger.LogException(exception, "Не удалось обновить информацию о совместимости на сервисе (C6BF8CDB-A72E-4B35-ADC9-AF358B5BA06F)");
        }
    }

    /// <summary>
    /// Returns the hub's boolean answer. Any exception is logged and turns into false, which makes
    /// the caller's loop try again.
    /// </summary>
    private async Task<bool> TrySendConfigAsync(CommonConfig commonConfig)
    {
        try
        {
            var pluginsConfiguration = PluginsConfigurationFactory.Construct(commonConfig);
            var systemToken = this._multiServerConfigProvider.GetDeviceId();

            var configWithSystemToken = new ConfigWithSystemToken
                                        {
                                            SystemToken = systemToken,
                                            Config = MessengerConfigConverter.ConvertToMessengerConfig(commonConfig)
                                        };
            var methodName = SmartAssistantMethodExtensions.GetTextAttribute(SmartAssistantMethod.UpdateConfigs).Text;
            // The hub method receives two arguments: the converted config wrapped with the device
            // id, then the plugins configuration.
            var result = await this._hubProxy.Invoke<bool>(methodName, configWithSystemToken, pluginsConfiguration);
            return result;
        }
        catch (Exception exception)
        {
            this._logger.LogException(exception, "Ошибка при отправке конфигурации (95A4C447-6EA3-4DEE-9072-EA5D464E6B47)");
        }

        return false;
    }

    private async Task<bool> TrySendSupportedCommandsAsync()
    {
        try
        {
            var systemToken = this._multiServerConfigProvider.GetDeviceId();
            var commands = SupportedCommands.GetArchiveFragmentCommands();
            var methodName = SmartAssistantMethodExtensions.GetTextAttribute(SmartAssistantMethod.UpdateServerCapabilities).Text;

            // The device id goes first, then the archive fragment commands; the boolean answer
            // decides whether the caller retries.
            var result = await this._hubProxy.Invoke<bool>(methodName, systemToken, commands);

            return result;
        }
        catch (Exception exception)
        {
            this._logger.LogException(exception, "Ошибка при отправке поддерживаемых команд");
        }

        return false;
    }
}
