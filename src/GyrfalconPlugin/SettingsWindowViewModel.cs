using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Gardalor;
using Gardalor.GUI;
using GUISDK.Controls;
using Localization;

namespace GyrfalconPlugin
{
    /// <summary>
    /// Helps to interact with the settings window.
    /// </summary>
    /// <seealso cref="System.ComponentModel.INotifyPropertyChanged" />
    public class SettingsWindowViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets a value indicating whether [dialog result].
        /// </summary>
        /// <value>
        /// <c>true</c> if [dialog result]; otherwise, <c>false</c>.
        /// </value>
        public bool DialogResult { get; set; }
        /// <summary>
        /// Occurs when [close window].
        /// </summary>
        public event EventHandler RequestClose;
        /// <summary>
        /// Gets or sets the cancel command.
        /// </summary>
        /// <value>
        /// The cancel command.
        /// </value>
        public ICommand CancelCommand { get; set; }
        /// <summary>
        /// Gets or sets the apply command.
        /// </summary>
        /// <value>
        /// The apply command.
        /// </value>
        public ICommand ApplyCommand { get; set; }
        /// <summary>
        /// Gets or sets the check connection command.
        /// </summary>
        /// <value>
        /// The check connection command.
        /// </value>
        public ICommand CheckConnectionCommand { get; set; }

        private ConnectionStatus _connectionStatus;
        /// <summary>
        /// Gets or sets the connection status.
        /// </summary>
        /// <value>
        /// The connection status.
        /// </value>
        public ConnectionStatus ConnectionStatus
        {
            get { return _connectionStatus; }
            set
            {
                // Equal values are ignored, so bindings are not notified for a no-op set.
                if (_connectionStatus == value) return;
                _connectionStatus = value;
                OnPropertyChanged();
            }
        }
        private bool _isCheckingConnection;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is checking connection.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is checking connection; otherwise, <c>false</c>.
        /// </value>
        public bool IsCheckingConnection
        {
            get { return _isCheckingConnection; }
            set
            {
                // Same guard as ConnectionStatus: notify only on a real change.
                if (_isCheckingConnection == value) return;
                _isCheckingConnection = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Gets or sets the connection settings.
        /// </summary>
        /// <value>
        /// The connection settings.
        /// </value>
        public ConnectionSettings ConnectionSettings { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsWindowViewModel"/> class.
        /// </summary>
        /// <param name="connectionSettings">The connection settings.</param>
        public SettingsWindowViewModel(ConnectionSettings connectionSettings)
        {
            this.ConnectionSettings = connectionSettings;
            // Starts as Unknow so the view shows no result before the first check.
            ConnectionStatus = ConnectionStatus.Unknow;

            // Each command has no CanExecute predicate passed here, so the view never disables
            // them.
            CancelCommand = new RelayCommand(Cancel);
            ApplyCommand = new RelayCommand(Apply);
            CheckConnectionCommand = new RelayCommand(CheckConnection);
        }
        /// <summary>
        /// Checks the connection.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void CheckConnection(object obj)
        {
            // Fire-and-forget: the command returns at once and the check runs on a thread-pool
            // thread, so the dialog stays responsive; overlapping clicks may start concurrent
            // checks.
            Task.Factory.StartNew(CheckConnectionInternal);
        }
        /// <summary>
        /// Internals the check connection.
        /// </summary>
        private void CheckConnectionInternal()
        {
            // Raised from the worker thread, so PropertyChanged handlers for this and
            // ConnectionStatus run off the UI thread.
            IsCheckingConnection = true;
            // A new database object is made per check from the current settings, so edits made
            // since the last check are used; disposal ends it after one Connect.
            using (var database = new PictureDatabase(ConnectionSettings))
            {
                // The status keeps the result of the last finished check until another check
                // completes.
                this.ConnectionStatus = database.Connect();
            }

            // Cleared only after the status is set, so a view never sees "not checking" alongside
            // the stale status.
            IsCheckingConnection = false;
        }

        /// <summary>
        /// Applies the specified obj.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void Apply(object obj)
        {
            // DialogResult must be set before RequestClose, since the listener that closes the
            // window reads it then.
            DialogResult = true;
            OnRequestClose();
        }

        /// <summary>
        /// Cancels the specified obj.
        /// </summary>
        /// <param name="obj">The object.</param>
        private void Cancel(object obj)
        {
            // False marks a cancel; the settings object is shared, so edits stay in it and the
            // caller decides whether to use them.
            DialogResult = false;
            OnRequestClose();
        }

        /// <summary>
        /// Called when [close window].
        /// </summary>
        protected void OnRequestClose()
        {
            // With no subscriber nothing closes; the flag is still set.
            RequestClose?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when [property changed].
        /// </summary>
        /// <param name="name">The name.</param>
        protected virtual void OnPropertyChanged([CallerMemberName] string name = null)
        {
            // CallerMemberName fills in the calling property's name, e.g. "ConnectionStatus".
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
