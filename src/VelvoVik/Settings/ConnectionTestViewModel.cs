/*
 * Lets a user check the entered connection settings against a REST token endpoint and a SignalR
 * live-event endpoint. The command runs RunConnectionTests, which reads a settings object from the
 * nested settings view model, runs the REST test to completion and then the SignalR test, and
 * stores both statuses. Each test turns any exception into a ConnectionTestStatus value instead of
 * throwing. Results leave through the bound status properties, IsConnectionStatusesSame,
 * TokenRetrieved when a token is fetched, and ConnectionTestCompleted, which carries true only
 * when both tests succeed.
 */
using System;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Windows.Input;
using Macroscop;
using MUtils;
using Gardalor.GUI;
using GUISDK;
using GUISDK.Helpers;
using VelvoVik.Settings.ViewModel;

namespace VelvoVik.Settings;

internal class ConnectionTestViewModel : BaseViewModel
{
    public ConnectionTestViewModel(ZallerenGeneralSettings d)
    {
        _connectionSettingsVm = new ConnectionSettingsViewModel(d);
        // The command calls an async void handler, so nothing awaits it; IsCheckingConnection is
        // the only sign that a test is still running.
        _testConnectionCommand = new RelayCommand(RunConnectionTests);
    }

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly System.Windows.Input.ICommand _testConnectionCommand;

    public ICommand TestConnectionCommand => _testConnectionCommand;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly ConnectionSettingsViewModel _connectionSettingsVm;
    
    public ConnectionSettingsViewModel ConnectionSettingsVm => _connectionSettingsVm;

    /// <summary>
    /// Raised only by the REST test, once a token holder has been fetched; a failed fetch does not
    /// raise it.
    /// </summary>
    public event Action<TokenHolder> TokenRetrieved;
    
    public event Action<bool> ConnectionTestCompleted;
    public bool IsCheckingConnection
    {
        get => NotifyPropertyGet(() => IsCheckingConnection);
        private set => NotifyPropertySet(() => IsCheckingConnection, value);
    }
    
    public GeneralSettings.ConnectionTestStatus SignalRConnectionTestStatus
    {
        get => NotifyPropertyGet(() => SignalRConnectionTestStatus);
        // Both status setters also notify IsConnectionStatusesSame, because that computed property
        // has no setter of its own to raise the change.
        private set { NotifyPropertySet(() => SignalRConnectionTestStatus, value); OnPropertyChanged(nameof(IsConnectionStatusesSame)); }
    }
    
    public GeneralSettings.ConnectionTestStatus RestConnectionTestStatus
    {
        get => NotifyPropertyGet(() => RestConnectionTestStatus);
        private set { NotifyPropertySet(() => RestConnectionTestStatus, value); OnPropertyChanged(nameof(IsConnectionStatusesSame)); }
    }
    
    /// <summary>
    /// For example, Unauthorized for both gives true, while TestSuccessful for REST and
    /// NetworkError for SignalR gives false.
    /// </summary>
    public bool IsConnectionStatusesSame => RestConnectionTestStatus == SignalRConnectionTestStatus;

    public ZallerenGeneralSettings GetGeneralSettings()
    {
        var d = ConnectionSettingsVm.GetSettings();
        return d;
    }
    
    protected virtual void OnTokenRetrieved(TokenHolder d)
    {
        TokenRetrieved?.Invoke(d);
    }

    /// <summary>
    /// Because the handler is async void, an exception here would not reach the command, so it is
    /// logged instead. The finally block clears the busy flag on every path. Statuses are set only
    /// if both awaits return.
    /// </summary>
    private async void RunConnectionTests(object d)
    {
        try
        {
            IsCheckingConnection = true;
            var x = GetGeneralSettings();
            // Both tests use the same settings snapshot. SignalR starts only after the REST result
            // is known.
            var y = await TestRestConnectionAsync(x);
            var w = await TestSignalRConnectionAsync(x);
            SetConnectionTestResults(w, y);
            x = null;
        }
        catch (Exception e)
        {
            PluginEntry.Log.LogInfoException(e, $"Error while running connection tests");
        }
        finally
        {
            IsCheckingConnection = false;
        }
    }
    
    private async Task<GeneralSettings.ConnectionTestStatus> TestRestConnectionAsync(
        ZallerenGeneralSettings d)
    {
        var x = GeneralSettings.ConnectionTestStatus.UnknownError;
        var y = new TokenProvider(d);

        try
        {
            var z = await y.FetchTokenHolderAsync();
            OnTokenRetrieved(z);
            x = GeneralSettings.ConnectionTestStatus.TestSuccessful;
        }
        catch (System.Net.Http.HttpRequestException e)
        {
            // Unauthorized is recognised only from the message text, ignoring case. Any other
            // HttpRequestException counts as a network error.
            if (e.Message.ContainsInvariantIgnoreCase("unauthorized") ||
                e.Message.ContainsInvariantIgnoreCase("invalid_client"))
            {
                PluginEntry.Log.LogInfoException(e, $"REST - unauthorized error while testing connection");
                x = GeneralSettings.ConnectionTestStatus.Unauthorized;
            }
            else
            {
                PluginEntry.Log.LogInfoException(e, $"REST - http error while testing connection");
                x = GeneralSettings.ConnectionTestStatus.NetworkError;  
            }
        }
        catch (TaskCanceledException _)
        {
            // A cancelled request is reported as Timeout and is not logged.
            x = GeneralSettings.ConnectionTestStatus.Timeout;
        }
        catch (Exception e)
        {
            PluginEntry.Log.LogInfoException(e, $"REST - Unknown error while testing connection");
            x = GeneralSettings.ConnectionTestStatus.UnknownError;
        }

        return x;
    }
    
    private async Task<GeneralSettings.ConnectionTestStatus> TestSignalRConnectionAsync(
        ZallerenGeneralSettings d)
    {
        var x = GeneralSettings.ConnectionTestStatus.UnknownError;

        try
        {
            // The test passes as soon as one connection attempt completes without throwing.
            await LiveEventClient.ConnectOnceAsync(d);
            x = GeneralSettings.ConnectionTestStatus.TestSuccessful;
        }
        catch (System.Net.Http.HttpRequestException e)
        {
            if (e.Message.ContainsInvariantIgnoreCase("unauthorized") ||
                e.Message.ContainsInvariantIgnoreCase("invalid_client"))
            {
                PluginEntry.Log.LogInfoException(e, $"SignalR - unauthorized error while testing connection");
                x = GeneralSettings.ConnectionTestStatus.Unauthorized;
            }
            else
            {
                PluginEntry.Log.LogInfoException(e, $"SignalR - Http error while testing connection");
                x = GeneralSettings.ConnectionTestStatus.NetworkError;
            }
        }
        catch (Microsoft.AspNet.SignalR.Client.HttpClientException e)
        {
            // For this client exception only "unauthorized" is checked, so an "invalid_client"
            // message here becomes NetworkError. This method has no cancellation case, so a
            // cancelled attempt falls through to UnknownError.
            if (e.Message.ContainsInvariantIgnoreCase("unauthorized"))
            {
                PluginEntry.Log.LogInfoException(e, $"SignalR - unauthorized error while testing connection");
                x = GeneralSettings.ConnectionTestStatus.Unauthorized;
            }
            else
            {
                PluginEntry.Log.LogInfoException(e, $"SignalR - Http client error while testing connection");
                x = GeneralSettings.ConnectionTestStatus.NetworkError;
            }
        }
        catch (Exception e)
        {
            PluginEntry.Log.LogInfoException(e, $"SignalR - Unknown error while testing connection");
            x = GeneralSettings.ConnectionTestStatus.UnknownError;
        }

        return x;
    }
    
    private void SetConnectionTestResults(GeneralSettings.ConnectionTestStatus d,
        GeneralSettings.ConnectionTestStatus x)
    {
        // The first parameter is the SignalR result and the second is the REST result, which
        // matches the order the caller passes them in.
        SignalRConnectionTestStatus = d;
        RestConnectionTestStatus = x;
        // The value is true only when both statuses are TestSuccessful; any other combination
        // reports false to listeners.
        var y = SignalRConnectionTestStatus == GeneralSettings.ConnectionTestStatus.TestSuccessful &&
                RestConnectionTestStatus == GeneralSettings.ConnectionTestStatus.TestSuccessful;
        ConnectionTestCompleted?.Invoke(y);
    }
}
