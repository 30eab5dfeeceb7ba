/*
 * Drives a connection settings dialog. The constructor stores the given settings, sets the status
 * to Unknow and binds three commands to private handlers. Checking the connection runs on a
 * background task: it raises IsCheckingConnection, builds a DatabaseClient from the settings,
 * stores the result of Connect as ConnectionStatus, then clears the flag. Both properties notify
 * only when their value changes. Apply and Cancel set DialogResult first and then raise
 * RequestClose, so a close handler reads the new outcome.
 */
namespace RayPlugin
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using System.Windows.Input;

    using Gardalor.GUI;
    using GUISDK.Controls;

    public class SettingsWindowViewModel : INotifyPropertyChanged
    {
        private ConnectionStatus _connectionStatus;

        private bool _isCheckingConnection;

        /// <summary>
        /// True after Apply and false after Cancel; its setter raises no PropertyChanged, so the
        /// value is meant to be read when RequestClose fires rather than bound.
        /// </summary>
        private bool _dialogResult;

        private ICommand _cancelCommand;

        private ICommand _applyCommand;

        private ICommand _checkConnectionCommand;

        private ConnectionSettings _connectionSettings;

        public bool DialogResult
        {
            get
            {
                return this._dialogResult;
            }

            set
            {
                this._dialogResult = value;
            }
        }

        /// <summary>
        /// Both Apply and Cancel raise this event, each after DialogResult is set.
        /// </summary>
        public event EventHandler RequestClose;

        public ICommand CancelCommand
        {
            get
            {
                return this._cancelCommand;
            }

            set
            {
                this._cancelCommand = value;
            }
        }

        public ICommand ApplyCommand
        {
            get
            {
                return this._applyCommand;
            }

            set
            {
                this._applyCommand = value;
            }
        }

        public ICommand CheckConnectionCommand
        {
            get
            {
                return this._checkConnectionCommand;
            }

            set
            {
                this._checkConnectionCommand = value;
            }
        }

        public ConnectionStatus ConnectionStatus
        {
            get
            {
                return this._connectionStatus;
            }

            set
            {
                // Returning early on an equal value stops a repeated check with the same outcome
                // from raising PropertyChanged again.
                if (this._connectionStatus == value)
                {
                    return;
                }

                this._connectionStatus = value;
                this.OnPropertyChanged("ConnectionStatus");
            }
        }

        public bool IsCheckingConnection
        {
            get
            {
                return this._isCheckingConnection;
            }

            set
            {
                if (this._isCheckingConnection == value)
                {
                    return;
                }

                this._isCheckingConnection = value;
                this.OnPropertyChanged("IsCheckingConnection");
            }
        }

        public ConnectionSettings ConnectionSettings
        {
            get
            {
                return this._connectionSettings;
            }

            set
            {
                this._connectionSettings = value;
            }
        }

        public SettingsWindowViewModel(ConnectionSettings settings)
        {
            this.ConnectionSettings = settings;
            // The field starts at Success, the enum's zero member, so this assignment passes the
            // equality check and raises PropertyChanged before any listener can have subscribed.
            this.ConnectionStatus = ConnectionStatus.Unknow;

            this.CancelCommand = new RelayCommand(this.OnCancelExecute);
            this.ApplyCommand = new RelayCommand(this.OnApplyExecute);
            this.CheckConnectionCommand = new RelayCommand(this.OnCheckConnectionCommandExecute);
        }

        private void OnCheckConnectionCommandExecute(object _)
        {
            // StartNew runs Execute on a thread-pool thread, so the command returns at once and
            // the property change events that follow are raised from that thread.
            Task.Factory.StartNew(this.Execute);
        }

        private void Execute()
        {
            // Setting this before Connect lets the view show that a check is running for as long
            // as the call takes.
            this.IsCheckingConnection = true;
            // The using block disposes the client as soon as Connect returns.
            using (var connector = new DatabaseClient(this.ConnectionSettings))
            {
                this.ConnectionStatus = connector.Connect();
            }

            this.IsCheckingConnection = false;
        }

        private void OnApplyExecute(object _)
        {
            // DialogResult is assigned before the event is raised so that the handler sees true.
            this.DialogResult = true;
            this.RaiseRequestClose();
        }

        private void OnCancelExecute(object _)
        {
            this.DialogResult = false;
            this.RaiseRequestClose();
        }

        protected void RaiseRequestClose()
        {
            // With no subscriber, nothing is raised and the dialog stays open.
            if (this.RequestClose != null)
            {
                this.RequestClose(this, EventArgs.Empty);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The setters pass their names explicitly; CallerMemberName fills in the name only when a
        /// caller leaves it out.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propetyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propetyName));
        }
    }
}

namespace RayPlugin
{
    using System.ComponentModel;

    /// <summary>
    /// Each Description attribute holds a string key, one per status.
    /// </summary>
    public enum ConnectionStatus
    {
        [Description("Plugins.Integration.Ray.Settings.ConnectionSuccess")]
        Success,

        [Description("Plugins.Integration.Ray.Settings.ConnectionFailed")]
        Failed,

        [Description("Plugins.Integration.Ray.Settings.ConnectionUnknow")]
        Unknow,

        [Description("Plugins.Integration.Ray.Settings.AuthenticationFailed")]
        AuthenticationFailed
    }
}
