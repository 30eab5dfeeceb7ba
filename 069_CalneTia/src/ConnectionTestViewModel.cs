/*
 * Runs a connection test using the settings currently held by the nested connection settings view
 * model, and exposes the outcome for binding. The test command first sets a busy flag and the
 * in-progress status. It then opens a session through the connector, builds a REST client from the
 * settings' base URL and the session's host, and requests access data. On success it raises
 * TestResultReceived with that data. Success and each caught exception type are then mapped to a
 * status that replaces in-progress.
 */
using Gardalor.GUI;
using GUISDK.Controls;
using GUISDK.Helpers;
using CalneTia.Settings;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using EventCollections = CalneTia.Common.EventCollections;
using GeneralSettings = CalneTia.Settings.GeneralSettings;

internal class ConnectionTestViewModel : BaseViewModel
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ICommand _testConnectionCommand;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ConnectionSettingsViewModel _connectionSettingsVm;

    /// <summary>
    /// This limit covers only the ConnectAsync call, since its token is passed nowhere else.
    /// </summary>
    private static readonly TimeSpan ConnectionTestTimeout = TimeSpan.FromSeconds(60);

    public ConnectionTestViewModel(BiostarGeneralSettings settings)
    {
        _connectionSettingsVm = new ConnectionSettingsViewModel(settings);
        // The flags are set before the settings are read, so the UI shows progress at once.
        // TestConnectionAsync turns any failure inside the test into a status, so the busy flag is
        // reset once it returns.
        _testConnectionCommand = new RelayCommand(async (parameter) =>
        {
            IsCheckingConnection = true;
            ConnectionTestStatus = GeneralSettings.ConnectionTestStatus.InProgress;
            var currentSettings = GetCurrentSettings();
            ConnectionTestStatus = await TestConnectionAsync(currentSettings);
            IsCheckingConnection = false;
        });
    }

    public event Action<EventCollections> TestResultReceived;

    public ICommand TestConnectionCommand => _testConnectionCommand;
    public ConnectionSettingsViewModel ConnectionSettingsVm => _connectionSettingsVm;

    public bool IsCheckingConnection { get => NotifyPropertyGet(() => IsCheckingConnection); private set => NotifyPropertySet(() => IsCheckingConnection, value); }
    public GeneralSettings.ConnectionTestStatus ConnectionTestStatus { get => NotifyPropertyGet(() => ConnectionTestStatus); private set => NotifyPropertySet(() => ConnectionTestStatus, value); }

    /// <summary>
    /// Read anew from the nested settings view model on every test run, not cached.
    /// </summary>
    public BiostarGeneralSettings GetCurrentSettings()
    {
        var settings = ConnectionSettingsVm.GetGeneralSettings();
        return settings;
    }

    private async Task<GeneralSettings.ConnectionTestStatus> TestConnectionAsync(BiostarGeneralSettings settings)
    {
        try
        {
            var sessionManager = new WebSocketConnector(settings);
            using var tokenSource = new CancellationTokenSource(ConnectionTestTimeout);
            // The session scope and the token source are disposed when the method exits, whether
            // it succeeds or throws.
            using var tempScope = await sessionManager.ConnectAsync(tokenSource.Token);
            var httpClient = new RestClient(settings.BaseHttpUrl, tempScope.Host);
            var deviceService = new AccessControlDataClient(httpClient);
            var info = await deviceService.GetAccessDataAsync();

            // Raised before returning, so subscribers receive the data while ConnectionTestStatus
            // still reads InProgress.
            OnTestResultReceived(info);

            return GeneralSettings.ConnectionTestStatus.TestSuccessful;
        }
        catch (LoginSessionException ex)
        {
             AppLogger.Logger.LogInfoException(ex, $"CalneTia. Unauthorized error while testing connection");
            return GeneralSettings.ConnectionTestStatus.HttpUnauthorized;
        }
        catch (HttpRequestException ex)
        {
             AppLogger.Logger.LogInfoException(ex, $"CalneTia. Http error while testing connection");
            // Only a SocketException two levels down maps to NoConnection. Every other HTTP
            // failure, a WebException included, maps to UnknownError.
            return ex.InnerException?.InnerException is SocketException 
                ? GeneralSettings.ConnectionTestStatus.NoConnection
                : ex.InnerException is WebException 
                    ? GeneralSettings.ConnectionTestStatus.UnknownError
                    : GeneralSettings.ConnectionTestStatus.UnknownError;
        }
        catch (WebSocketFailure ex)
        {
             AppLogger.Logger.LogInfoException(ex, $"CalneTia. Internal Biostar error while testing connection");
            return GeneralSettings.ConnectionTestStatus.UnknownError;
        }
        catch (TaskCanceledException ex)
        {
             // A cancellation from the 60-second token, or any other task cancellation, is
             // reported as Timeout.
             AppLogger.Logger.LogInfoException(ex, $"CalneTia. Timeout exceeded while testing connection");
            return GeneralSettings.ConnectionTestStatus.Timeout;
        }
        catch (ResponseParseException ex)
        {
             AppLogger.Logger.LogInfoException(ex, $"CalneTia. Response format error. Wrong application port or HTTPS protocol.");
            return GeneralSettings.ConnectionTestStatus.UnknownError;
        }
        catch (Exception ex)
        {
             // This catch-all means an unlisted exception becomes UnknownError instead of escaping
             // the command.
             AppLogger.Logger.LogInfoException(ex, $"CalneTia. Unknown error while testing connection");
            return GeneralSettings.ConnectionTestStatus.UnknownError;
        }
    }

    protected virtual void OnTestResultReceived(EventCollections info)
    {
        // With no subscribers, the received data is discarded.
        TestResultReceived?.Invoke(info);
    }
}
