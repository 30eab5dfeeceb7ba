using System.Windows;
using System.Windows.Controls;

namespace Gardalor.MacroscopOrionBridge
{
    /// <summary>
    /// The settings form's page of the video server the bridge signs in to: its address, port, user and password, each
    /// written to the bridge's Settings when its box loses focus (the form saves them on closing; the sync thread reads
    /// them at its next start).
    /// </summary>
    public partial class ServerSettingsPage : UserControl
    {
        public ServerSettingsPage()
        {
            InitializeComponent();

            ServerAddress.Text = Settings.Instance.ServerIP;
            ServerPort.Text = Settings.Instance.ServerPort;
            UserName.Text = Settings.Instance.UserName;
            Password.Password = Settings.Instance.UserPassword;
        }

        private void OnServerAddressLostFocus(object sender, RoutedEventArgs e)
        {
            Settings.Instance.ServerIP = ServerAddress.Text;
        }

        private void OnServerPortLostFocus(object sender, RoutedEventArgs e)
        {
            Settings.Instance.ServerPort = ServerPort.Text;
        }

        private void OnUserNameLostFocus(object sender, RoutedEventArgs e)
        {
            Settings.Instance.UserName = UserName.Text;
        }

        private void OnPasswordLostFocus(object sender, RoutedEventArgs e)
        {
            Settings.Instance.UserPassword = Password.Password;
        }
    }
}
