/*
 * Tests a connection to the RusGuard server with a private copy of the general settings.
 * TestConnectionCommand sets IsCheckingConnection, starts RusGuardClient.TestConnectionAsync, and
 * its continuation clears the flag and publishes the returned ConnectionStatus.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Gardalor;
using Gardalor.GUI;
using MiteNo;

internal class ConnectionTestViewModel : INotifyPropertyChanged
{
    private readonly RusGuardGeneralSettings _settings;
    private readonly IMcLogger _logger;
    private bool _isCheckingConnection;
    private ConnectionStatus _connectionStatus;
    private ICommand _testConnectionCommand;

    private ConnectionTestViewModel()
    {
        // The command has no can-execute check, so it does not depend on IsCheckingConnection.
        TestConnectionCommand = new RelayCommand(TestConnection);
    }

    public ConnectionTestViewModel(RusGuardGeneralSettings settings, IMcLogger logger)
        : this()
    {
        // Copied so that later edits to the caller's settings object do not affect the tested
        // values; CurrentSettings returns this copy.
        _settings = settings.Clone();
        _logger = logger;
    }

    public ICommand TestConnectionCommand
    {
        get { return _testConnectionCommand; }
        private set { _testConnectionCommand = value; }
    }

    public RusGuardGeneralSettings CurrentSettings
    {
        get { return _settings; }
    }

    public bool IsCheckingConnection
    {
        get { return _isCheckingConnection; }
        private set
        {
            // Setting an unchanged value raises no PropertyChanged.
            if (value == _isCheckingConnection)
                return;

            _isCheckingConnection = value;
            OnPropertyChanged("IsCheckingConnection");
        }
    }

    public ConnectionStatus ConnectionStatus
    {
        get { return _connectionStatus; }
        private set
        {
            if (value == _connectionStatus)
                return;

            _connectionStatus = value;
            OnPropertyChanged("ConnectionStatus");
        }
    }

    private void TestConnection(object parameter)
    {
        IsCheckingConnection = true;
        // No scheduler is given, so the continuation runs on TaskScheduler.Current rather than on
        // a captured synchronization context.
        RusGuardClient.TestConnectionAsync(_settings, _logger)
                      .ContinueWith(OnConnectionTested);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChangedEventHandler handler = PropertyChanged;
        if (handler != null)
        {
            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    private void OnConnectionTested(Task<ConnectionStatus> task)
    {
        IsCheckingConnection = false;
        // Result is read only after the continuation fires, so the task has already finished.
        ConnectionStatus = task.Result;
    }
}
