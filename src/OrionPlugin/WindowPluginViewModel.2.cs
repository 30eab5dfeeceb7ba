/*
 * Backs the settings dialog. It copies OrionSettings into bindable properties that raise
 * PropertyChanged, and returns them as a new OrionSettings. It also exposes save, close and
 * test-connection commands. The save and close commands expect the window as their parameter and
 * set DialogResult, which SetSettings reads after ShowDialog returns.
 */
using System;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Gardalor.GUI;
using GUISDK.Controls;
using GUISDK.Controls.WindowingSupport;
using Localization;
using Localization.Strings;
using Timer = System.Timers.Timer;

namespace OrionPlugin
{
  [Obfuscation(Exclude = true, ApplyToMembers = true)]
  internal class WindowPluginViewModel : INotifyPropertyChanged
  {
    private readonly ICommand _testCommand;
    private readonly ICommand _saveSettingsCommand;
    private readonly ICommand _closeWindowCommand;

    public ICommand TestCommand => _testCommand;
    public ICommand SaveSettingsCommand => _saveSettingsCommand;
    public ICommand CloseWindowCommand => _closeWindowCommand;
    private string _server;
    public string Server
    {
      get => _server;
      set
      {
        if (_server != value)
        {
          _server = value;
          OnPropertyChanged(nameof(Server));
        }
      }
    }
    private string _dataBase;
    public string DataBase
    {
      get => _dataBase;
      set
      {
        if (_dataBase != value)
        {
          _dataBase = value;
          OnPropertyChanged(nameof(DataBase));
        }
      }
    }
    private string _user;
    public string User
    {
      get => _user;
      set
      {
        if (_user != value)
        {
          _user = value;
          OnPropertyChanged(nameof(User));
        }
      }
    }
    private string _password;
    public string Password
    {
      get => _password;
      set
      {
        if (_password != value)
        {
          _password = value;
          OnPropertyChanged(nameof(Password));
        }
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Assignments go through the setters and raise PropertyChanged before any binding subscribes.
    /// All three commands report themselves as always executable.
    /// </summary>
    public WindowPluginViewModel(OrionSettings settings)
    {
      Server = settings.Server;
      DataBase = settings.DataBase;
      User = settings.User;
      Password = settings.Password;
      _saveSettingsCommand = new RelayCommand(SaveSettings, o => true);
      _closeWindowCommand = new RelayCommand(CloseSettings, o => true);
      _testCommand = new RelayCommand(TestConnecting, o => true);
    }

    /// <summary>
    /// Returns a fresh instance each call; SetSettings stores it only after a confirmed dialog.
    /// </summary>
    public OrionSettings GetOrionSettings()
    {
      return new OrionSettings
      {
        DataBase = DataBase,
        User = User,
        Password = Password,
        Server = Server
      };
    }

    /// <summary>
    /// A true DialogResult is what makes SetSettings keep the edited values. A parameter other than
    /// the window does nothing.
    /// </summary>
    private void SaveSettings(object sender)
    {
      if (sender is WindowPluginView wnd)
      {
        wnd.DialogResult = true;
        wnd.Close();
      }
    }

    /// <summary>
    /// Closes without saving; SetSettings sees false and returns the settings unchanged.
    /// </summary>
    private void CloseSettings(object sender)
    {
      if (sender is WindowPluginView wnd)
      {
        wnd.DialogResult = false;
        wnd.Close();
      }
    }

    /// <summary>
    /// Requires Server, DataBase and User to be non-empty; Password may be empty.
    /// </summary>
    private void TestConnecting(object sender)
    {
      if (!string.IsNullOrEmpty(Server) && !string.IsNullOrEmpty(DataBase) &&
          !string.IsNullOrEmpty(User))
      {
        var connString = new SqlConnectionStringBuilder()
        {
          DataSource = Server,
          InitialCatalog = DataBase,
          UserID = User,
          Password = Password
        };
        try
        {
          using (var conn = new SqlConnection(connString.ConnectionString))
          {
            try
            {
              AlrLogMgr.LogDebug($"Тестирование подключения к Бд Орион login: {Server}, bd: {DataBase}, user: {User}");
              // The connection is opened inside the wait dialog only when the parameter is the
              // window. Otherwise it stays closed and no result message appears.
              if (sender is WindowPluginView wnd)
                using (var dlg = new WaitDialog(wnd, Strings.OrionPlugin.TryConnect,
                    progressHostParameter => { conn?.Open(); return null; }))
                  dlg.Run();
              // Success is judged by the connection state after the dialog. The connection is
              // closed at once, since it exists only for the test.
              if (conn.State == System.Data.ConnectionState.Open)
              {
                conn.Close();
                McMessageBox.ShowInfo(GUIcommon.FindActiveWindow(), Strings.OrionPlugin.SuccessConnect);
              }
            }
            catch (Exception e)
            {
              conn.Close();
              McMessageBox.Show(GUIcommon.FindActiveWindow(), $"{Strings.OrionPlugin.FailedConnect}{e}", Strings.Common.DialogTitle,
                McMessageBoxButton.OK, MessageBoxType.Warning);
            }
          }
        }
        catch (Exception e)
        {
          AlrLogMgr.LogError($"Ошибка при создании подключения к БД Орион {e}");
        }
      }
      else
        McMessageBox.Show(GUIcommon.FindActiveWindow(), Strings.OrionPlugin.NullFileds, Strings.Common.DialogTitle,
          McMessageBoxButton.OK, MessageBoxType.Warning);
    }
  }
}
