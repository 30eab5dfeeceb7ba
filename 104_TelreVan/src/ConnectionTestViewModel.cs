/*
 * Tests a connection with the settings being edited in a nested settings view model. It runs a
 * SignalR hub connection test and a REST request for logical devices in parallel, and publishes
 * the outcome as two status properties and a completion event. A successful REST call also hands
 * the received devices to LogicalDevicesReceived. Any property change on the settings view model
 * flags the running test as cancelled, so its results are dropped, and resets both statuses to
 * NotTested. The constructor starts a test right away unless the settings are default.
 */
using GUISDK.Controls;
using GUISDK.Helpers;
using GeneralSettings = TelreVan.Settings.GeneralSettings;
using TelreVan.ProWatchDataObjects;
using TelreVan.Settings;
using MacroscopSDK;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Http;
using Newtonsoft.Json.Linq;
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

class ProWatchConnectionTestViewModel : BaseViewModel, IDisposable
{
    /// <summary>
    /// Holds the source of the most recent run. The settings change handler cancels it, and each
    /// run keeps its own local reference, so a newer run replacing the field does not affect an
    /// older run's check.
    /// </summary>
    private CancellationTokenSource _taskCancellationTokenSource = null;
    private ICommand _testConnectionCommand;
    private ProWatchGeneralSettingsViewModel _connectionSettingsVm;
    public ICommand TestConnectionCommand => _testConnectionCommand;
    public ProWatchGeneralSettingsViewModel ConnectionSettingsVm => _connectionSettingsVm;

    public bool IsCheckingConnection
    {
        get { return NotifyPropertyGet(() => IsCheckingConnection); }
        private set { NotifyPropertySet(() => IsCheckingConnection, value); }
    }

    public GeneralSettings.ConnectionTestStatus SignalRConnectionTestStatus
    {
        get { return NotifyPropertyGet(() => SignalRConnectionTestStatus); }
        private set
        {
            NotifyPropertySet(() => SignalRConnectionTestStatus, value);
            // IsConnectionStatusesSame is derived from both statuses, so each status setter also
            // raises its change notification.
            OnPropertyChanged(nameof(IsConnectionStatusesSame));
        }
    }

    public GeneralSettings.ConnectionTestStatus RestConnectionTestStatus
    {
        get { return NotifyPropertyGet(() => RestConnectionTestStatus); }
        private set
        {
            NotifyPropertySet(() => RestConnectionTestStatus, value);
            OnPropertyChanged(nameof(IsConnectionStatusesSame));
        }
    }

    /// <summary>
    /// True, for example, after a reset, when both statuses are NotTested.
    /// </summary>
    public bool IsConnectionStatusesSame => RestConnectionTestStatus == SignalRConnectionTestStatus;

    public event Action<PwLogDev[]> LogicalDevicesReceived;
    public event Action<bool> ConnectionTestCompleted;


    public ProWatchConnectionTestViewModel(ProWatchGeneralSettings s)
    {
        _connectionSettingsVm = new ProWatchGeneralSettingsViewModel(s);
        _connectionSettingsVm.PropertyChanged += ConnectionSettingsVmOnPropertyChanged;

        _testConnectionCommand = new RelayCommand(TestConnection);

        if (!s.IsDefault())
            TestConnection();
    }

    public void Dispose()
    {
        _connectionSettingsVm.PropertyChanged -= ConnectionSettingsVmOnPropertyChanged;
        ConnectionSettingsVm.Dispose();
    }

    public ProWatchGeneralSettings GetSettings() => ConnectionSettingsVm.BuildSettings();

    private void ConnectionSettingsVmOnPropertyChanged(object s, PropertyChangedEventArgs t)
    {
        // Setting the flag makes the in-flight run discard its results after WhenAll.
        // SetTestResults below then raises ConnectionTestCompleted with false.
        _taskCancellationTokenSource?.Cancel();
        IsCheckingConnection = false;
        SetTestResults(GeneralSettings.ConnectionTestStatus.NotTested, GeneralSettings.ConnectionTestStatus.NotTested);
    }

    private void SetTestResults(GeneralSettings.ConnectionTestStatus signalR, GeneralSettings.ConnectionTestStatus rest)
    {
        SignalRConnectionTestStatus = signalR;
        RestConnectionTestStatus = rest;
        // The overall result is true only when both statuses are TestSuccessful. For example,
        // SignalR TestSuccessful with REST WrongPassword gives false.
        var connectionTestOk = SignalRConnectionTestStatus == GeneralSettings.ConnectionTestStatus.TestSuccessful
                               && RestConnectionTestStatus == GeneralSettings.ConnectionTestStatus.TestSuccessful;
        ConnectionTestCompleted?.Invoke(connectionTestOk);
    }

    /// <summary>
    /// This is the command handler. The parameter is unused, and any exception is logged rather
    /// than escaping this async void method.
    /// </summary>
    private async void TestConnection(object s = null)
    {
        IsCheckingConnection = true;

        try
        {
            var cancellationTokenSource = _taskCancellationTokenSource = new CancellationTokenSource();
            var s1 = ConnectionSettingsVm.BuildSettings();

            // The token only affects scheduling. The test methods take no token, so cancellation
            // is detected by the check after WhenAll.
            var task1 = Task.Run(() => TestConnection(s1), cancellationTokenSource.Token);
            var task2 = Task.Run(() => RestCheckConnection(s1), cancellationTokenSource.Token);

            // Results come back in task order, so index 0 is the SignalR status and index 1 is the
            // REST status.
            var results = await Task.WhenAll(task1, task2);

            // A cancelled run returns before this method clears IsCheckingConnection. The settings
            // change handler has already set it to false.
            if (cancellationTokenSource.IsCancellationRequested)
            {
                cancellationTokenSource.Dispose();
                return;
            }

            SetTestResults(results[0], results[1]);
        }
        catch (Exception ex)
        {
            ProWatchLog.LogException(ex, "Error while running connection tests");
        }

        IsCheckingConnection = false;
    }

    /// <summary>
    /// Both the success path and the failure path map the SignalR outcome to a status, and a
    /// five-second delay acts as the timeout.
    /// </summary>
    private async Task<GeneralSettings.ConnectionTestStatus> TestConnection(ProWatchGeneralSettings s)
    {
        try
        {
            var signalRClient = new HubEventClient(s);
            try
            {
                var task = signalRClient.InitiateNewConection();
                var wait = Task.Delay(5000);

                //If Task.Delay finishes first then it is a timeout error. Unless an exception is thrown first
                if (await Task.WhenAny(task, wait) == wait)
                {
                    // After a timeout, the connection attempt keeps running. This continuation
                    // logs its exception if it faults later.
                    task.ContinueWith(previousTask => ProWatchLog.LogException(previousTask.Exception, "SignalR connection failed"),
                        TaskContinuationOptions.OnlyOnFaulted);
                    return GeneralSettings.ConnectionTestStatus.Timeout;
                }

                var result = await task;

                if (result.TransStatus == PwTransStatus.Success)
                    return GeneralSettings.ConnectionTestStatus.TestSuccessful;

                var statusText = result.TransStatusText;

                // Status text containing both "user" and "workstation" is reported as a wrong user
                // name. Any other failure text becomes UnknownError.
                if (statusText.ContainsInvariantIgnoreCase("user") && statusText.ContainsInvariantIgnoreCase("workstation"))
                    return GeneralSettings.ConnectionTestStatus.WrongUserName;

                return GeneralSettings.ConnectionTestStatus.UnknownError;
            }
            finally
            {
                // Disposal runs on a separate long-running task, so the status returns without
                // waiting for the client to shut down. This applies to every outcome inside the
                // try.
                new Task(signalRClient.Dispose, TaskCreationOptions.LongRunning).Start();
            }
        }
        catch (HttpRequestException ex)
        {
            ProWatchLog.LogException(ex, "SignalR - Http error while testing connection");
            return GeneralSettings.ConnectionTestStatus.NetworkError;
        }
        catch (Exception ex)
        {
            ProWatchLog.LogException(ex, "SignalR - Unknown error while testing connection");
            return GeneralSettings.ConnectionTestStatus.UnknownError;
        }
    }


    private async Task<GeneralSettings.ConnectionTestStatus> RestCheckConnection(ProWatchGeneralSettings s)
    {
        try
        {
            var devices = await ProWatchApiClient.GetLogicalDevicesAsync(s);
            // The event is raised from the background task started by Task.Run, before the status
            // is returned.
            LogicalDevicesReceived?.Invoke(devices);
            return GeneralSettings.ConnectionTestStatus.TestSuccessful;
        }
        catch (TaskCanceledException)
        {
            // A request that ends in cancellation, such as a client timeout, is reported as
            // Timeout.
            return GeneralSettings.ConnectionTestStatus.Timeout;
        }
        catch (HttpRequestException ex)
        {
            // Credential errors are recognised by their message text and returned without logging.
            // Only other HTTP errors are logged as NetworkError.
            if (ex.Message.ContainsInvariantIgnoreCase("Not a valid Pro-Watch user"))
                return GeneralSettings.ConnectionTestStatus.WrongUserName;

            if (ex.Message.ContainsInvariantIgnoreCase("Invalid Pro-Watch password"))
                return GeneralSettings.ConnectionTestStatus.WrongPassword;

            ProWatchLog.LogException(ex, "REST - http error while testing connection");
            return GeneralSettings.ConnectionTestStatus.NetworkError;
        }
        catch (Exception ex)
        {
            ProWatchLog.LogException(ex, "REST - Unknown error while testing connection");
            return GeneralSettings.ConnectionTestStatus.UnknownError;
        }
    }
}
