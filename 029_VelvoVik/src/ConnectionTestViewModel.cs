/*
 * Runs a two-part connection check using the general settings: first a REST session request, then
 * a single SignalR hub connection. The command reads the current settings from the wrapped
 * settings view model and sets IsCheckingConnection for the duration of the run. It then publishes
 * both results through bindable status properties. Each test turns its exceptions into a
 * ConnectionTestStatus instead of throwing. A successful REST response is forwarded through
 * RestResponseReceived, and ConnectionTestsCompleted reports whether both tests succeeded.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using GUISDK.Controls;
using GUISDK.Helpers;
using Microsoft.AspNet.SignalR.Client;
using VelvoVik.Settings.GeneralSettings;

class ZallerenConnectionTestViewModel : BaseViewModel
{
    private readonly ICommand testConnectionCommand;
    private readonly ZallerenGeneralSettingsViewModel connectionSettingsVm;

    public ZallerenConnectionTestViewModel(VelvoVik.Settings.ZallerenGeneralSettings settings)
    {
        connectionSettingsVm = new ZallerenGeneralSettingsViewModel(settings);
        testConnectionCommand = new RelayCommand(async _ =>
        {
            // Anything thrown before ApplyTestResults is only logged. In that case the previous
            // statuses stay in place and ConnectionTestsCompleted is not raised for that run.
            try
            {
                IsCheckingConnection = true;
                VelvoVik.Settings.ZallerenGeneralSettings generalSettings = GetGeneralSettings();
                var restStatus = await TestRestConnectionAsync(generalSettings);
                // The tests are awaited in sequence, so the SignalR attempt starts only after the
                // REST attempt has finished, and the total wait is the sum of both.
                var signalRStatus = await TestSignalRConnectionAsync(generalSettings);
                ApplyTestResults(signalRStatus, restStatus);
            }
            catch (Exception exception)
            {
                VelvoVik2.Logger.LogInfoException(exception, "Error while running connection tests");
            }
            finally
            {
                // Runs even after a logged failure, so the busy flag cannot stay stuck at true.
                IsCheckingConnection = false;
            }
        });
    }

    /// <summary>
    /// Raised only when the REST test succeeds, carrying the session result, and before the SignalR
    /// test begins.
    /// </summary>
    public event Action<TokenContainer> RestResponseReceived;

    /// <summary>
    /// The argument is true only when both the SignalR and REST statuses are TestSuccessful.
    /// </summary>
    public event Action<bool> ConnectionTestsCompleted;

    public ICommand TestConnectionCommand => testConnectionCommand;
    public ZallerenGeneralSettingsViewModel ConnectionSettingsVm => connectionSettingsVm;

    public bool IsCheckingConnection
    {
        get => NotifyPropertyGet(() => IsCheckingConnection);
        private set => NotifyPropertySet(() => IsCheckingConnection, value);
    }

    public ConnectionTestStatus SignalRConnectionTestStatus
    {
        get => NotifyPropertyGet(() => SignalRConnectionTestStatus);
        private set
        {
            NotifyPropertySet(() => SignalRConnectionTestStatus, value);
            // IsConnectionStatusesSame is computed rather than stored, so both status setters must
            // raise its change notification themselves.
            OnPropertyChanged(nameof(IsConnectionStatusesSame));
        }
    }

    public ConnectionTestStatus RestConnectionTestStatus
    {
        get => NotifyPropertyGet(() => RestConnectionTestStatus);
        private set
        {
            NotifyPropertySet(() => RestConnectionTestStatus, value);
            OnPropertyChanged(nameof(IsConnectionStatusesSame));
        }
    }

    /// <summary>
    /// For example, both statuses Timeout gives true, while TestSuccessful and NetworkError gives
    /// false.
    /// </summary>
    public bool IsConnectionStatusesSame => RestConnectionTestStatus == SignalRConnectionTestStatus;

    /// <summary>
    /// Settings are read again on every run instead of reusing the object passed to the
    /// constructor.
    /// </summary>
    public VelvoVik.Settings.ZallerenGeneralSettings GetGeneralSettings()
    {
        return ConnectionSettingsVm.GetUpdatedSettings();
    }

    protected virtual void OnRestResponseReceived(TokenContainer tokenContainer)
    {
        RestResponseReceived?.Invoke(tokenContainer);
    }

    private async Task<ConnectionTestStatus> TestRestConnectionAsync(VelvoVik.Settings.ZallerenGeneralSettings settings)
    {
        try
        {
            // A new retriever is built for each run, so changed settings take effect immediately.
            var retriever = new TokenRetriever(settings);

            var response = await retriever.GetSessionAsync();

            OnRestResponseReceived(response);

            return ConnectionTestStatus.TestSuccessful;
        }
        catch (HttpRequestException exception)
        {
            // An HTTP error is classed as Unauthorized when its message text mentions
            // "unauthorized" or "invalid_client"; any other HTTP error counts as NetworkError.
            if (exception.Message.ContainsInvariantIgnoreCase("unauthorized") || exception.Message.ContainsInvariantIgnoreCase("invalid_client"))
            {
                VelvoVik2.Logger.LogInfoException(exception, "REST - unauthorized error while testing connection");
                return ConnectionTestStatus.Unauthorized;
            }

            VelvoVik2.Logger.LogInfoException(exception, "REST - http error while testing connection");
            return ConnectionTestStatus.NetworkError;
        }
        catch (TaskCanceledException)
        {
            // Cancellation is reported as Timeout without being logged. This catch must come
            // before the general Exception catch.
            return ConnectionTestStatus.Timeout;
        }
        catch (Exception exception)
        {
            VelvoVik2.Logger.LogInfoException(exception, "REST - Unknown error while testing connection");
            return ConnectionTestStatus.UnknownError;
        }
    }

    private async Task<ConnectionTestStatus> TestSignalRConnectionAsync(VelvoVik.Settings.ZallerenGeneralSettings settings)
    {
        try
        {
            // There is no cancellation branch here, so a cancelled or timed-out connect falls
            // through to UnknownError.
            await LiveEventHubClient.ConnectOnceAsync(settings);
            return ConnectionTestStatus.TestSuccessful;
        }
        catch (HttpRequestException e)
        {
            if (e.Message.ContainsInvariantIgnoreCase("unauthorized") || e.Message.ContainsInvariantIgnoreCase("invalid_client"))
            {
                VelvoVik2.Logger.LogInfoException(e, "SignalR - unauthorized error while testing connection");
                return ConnectionTestStatus.Unauthorized;
            }

            VelvoVik2.Logger.LogInfoException(e, "SignalR - Http error while testing connection");
            return ConnectionTestStatus.NetworkError;
        }
        catch (HttpClientException exception)
        {
            // For the SignalR client's own exception, only "unauthorized" in the message is
            // checked, not "invalid_client".
            if (exception.Message.ContainsInvariantIgnoreCase("unauthorized"))
            {
                VelvoVik2.Logger.LogInfoException(exception, "SignalR - unauthorized error while testing connection");
                return ConnectionTestStatus.Unauthorized;
            }

            VelvoVik2.Logger.LogInfoException(exception, "SignalR - Http client error while testing connection");
            return ConnectionTestStatus.NetworkError;
        }
        catch (Exception exception)
        {
            VelvoVik2.Logger.LogInfoException(exception, "SignalR - Unknown error while testing connection");
            return ConnectionTestStatus.UnknownError;
        }
    }

    private void ApplyTestResults(ConnectionTestStatus signalRStatus, ConnectionTestStatus restStatus)
    {
        // The values are assigned through the setters so that the bound views and
        // IsConnectionStatusesSame get notified. The completion flag below then reads the values
        // back.
        SignalRConnectionTestStatus = signalRStatus;
        RestConnectionTestStatus = restStatus;

        var allSuccessful = SignalRConnectionTestStatus == ConnectionTestStatus.TestSuccessful
                && RestConnectionTestStatus == ConnectionTestStatus.TestSuccessful;

        ConnectionTestsCompleted?.Invoke(allSuccessful);
    }
}
