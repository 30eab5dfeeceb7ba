/*
 * Backs the settings dialog, exposing the four connection fields with change notification and
 * three commands. Save and close set the window's DialogResult to true or false and close it, and
 * EditSettings reads that result to decide whether to keep GetOrionSettings' values. The test
 * command tries to open a connection behind a wait dialog and reports success or failure in a
 * message box.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Windows.Input;
using Gardalor.GUI;
using GUISDK.Controls;
using Localization;
using Strings = Localization.Strings;

namespace OrionPlugin
{
    class WindowPluginViewModel : INotifyPropertyChanged
    {
        private string _server;
        private string _dataBase;
        private string _user;
        private string _password;
        private readonly ICommand _testCommand;
        private readonly ICommand _saveSettingsCommand;
        private readonly ICommand _closeWindowCommand;

        public ICommand TestCommand => _testCommand;
        public ICommand SaveSettingsCommand => _saveSettingsCommand;
        public ICommand CloseWindowCommand => _closeWindowCommand;
        /// <summary>
        /// Each property raises PropertyChanged only when the value actually changes.
        /// </summary>
        public string Server
        {
            get { return _server; }
            set
            {
                if (_server != value)
                {
                    _server = value;
                    OnPropertyChanged("Server");
                }
            }
        }

        public string DataBase
        {
            get { return _dataBase; }
            set
            {
                if (_dataBase != value)
                {
                    _dataBase = value;
                    OnPropertyChanged("DataBase");
                }
            }
        }

        public string User
        {
            get { return _user; }
            set
            {
                if (_user != value)
                {
                    _user = value;
                    OnPropertyChanged("User");
                }
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                if (_password != value)
                {
                    _password = value;
                    OnPropertyChanged("Password");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// These setters run before any handler is attached, so the assignments raise no
        /// notifications.
        /// </summary>
        public WindowPluginViewModel(OrionSettings settings)
        {
            Server = settings.Server;
            DataBase = settings.DataBase;
            User = settings.User;
            Password = settings.Password;
            // All commands can always execute; each expects the window as its parameter and does
            // nothing useful with anything else.
            _saveSettingsCommand = new RelayCommand(SaveSettings, o => true);
            _closeWindowCommand = new RelayCommand(CloseSettings, o => true);
            _testCommand = new RelayCommand(TestConnecting, o => true);
        }

        /// <summary>
        /// Returns a new object on each call, so the settings passed to the constructor are never
        /// modified.
        /// </summary>
        public OrionSettings GetOrionSettings() => new OrionSettings()
        {
            DataBase = DataBase,
            User = User,
            Password = Password,
            Server = Server
        };

        /// <summary>
        /// DialogResult true makes EditSettings adopt GetOrionSettings' values; false keeps the old
        /// ones.
        /// </summary>
        private void SaveSettings(object sender)
        {
            if (sender is WindowPluginView view)
            {
                view.DialogResult = true;
                view.Close();
            }
        }

        private void CloseSettings(object sender)
        {
            if (sender is WindowPluginView view)
            {
                view.DialogResult = false;
                view.Close();
            }
        }

        /// <summary>
        /// Requires non-empty server, database and user; an empty password is allowed. Success is
        /// judged after the wait dialog by the connection being Open, and the connection is then
        /// closed again so the test holds nothing open.
        /// </summary>
        private void TestConnecting(object sender)
        {
            if (!String.IsNullOrEmpty(Server) && !String.IsNullOrEmpty(DataBase) && !String.IsNullOrEmpty(User))
            {
                var connectionString = new SqlConnectionStringBuilder();
                connectionString.DataSource = Server;
                connectionString.InitialCatalog = DataBase;
                connectionString.UserID = User;
                connectionString.Password = Password;
                try
                {
                    using (var conn = new SqlConnection(connectionString.ConnectionString))
                    {
                        try
                        {
                            AlrLogMgr.LogDebug($"Testing Connection to database Orion Login: {Server}, bd: {DataBase}, user: {User}");
                            // Without the window as parameter no open is attempted, the state
                            // stays Closed and no message appears.
                            if (sender is WindowPluginView view)
                            {
                                using (var waitDialog = new WaitDialog(view, Strings.OrionPlugin.TryConnect, host =>
                                {
                                    conn?.Open();
                                    return null;
                                })
                                )
                                    waitDialog.Run();
                            }
                            if (conn.State == System.Data.ConnectionState.Open)
                            {
                                conn.Close();
                                McMessageBox.ShowInfo(GUIcommon.FindActiveWindow(), Strings.OrionPlugin.SuccessConnect);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors in this block are shown to the user as a warning with the
                            // exception text.
                            conn.Close();
                            McMessageBox.Show(GUIcommon.FindActiveWindow(), Strings.OrionPlugin.FailedConnect + ex, Strings.Common.DialogTitle, McMessageBoxButton.Ok, MessageBoxType.Warning);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors outside the inner handler, such as while building or disposing the
                    // connection, are only logged.
                    AlrLogMgr.LogError("Error when creating connection to DB Orion " + ex);
                }

            }
            else
            {
                // Shown when server, database or user is null or empty.
                McMessageBox.Show(GUIcommon.FindActiveWindow(), Strings.OrionPlugin.NullFileds, Strings.Common.DialogTitle, McMessageBoxButton.Ok, MessageBoxType.Warning);
            }
        }
    }
}
