using System;
using System.Windows;
using System.Windows.Controls;
using DordeTec.Utils.Auth;
using Gardalor.Configurator;

namespace Gardalor.GUI.Authentication
{
    /// <summary>What a login is asked for: the dialog's caption and the server's address ("ip:port").</summary>
    public class CaptionInfo
    {
        public CaptionInfo(string caption, string serverAddress)
        {
            Caption = caption;
            ServerAddress = serverAddress;
        }

        public string Caption { get; private set; }

        public string ServerAddress { get; private set; }
    }

    public static class AuthenticationServiceFactory
    {
        public static AuthenticationService Create()
        {
            return new AuthenticationService();
        }
    }

    /// <summary>
    /// Asks for a login in a modal dialog over the owner (a window, else none) until the authorizer lets one through
    /// (true, with its credentials: the name and the password's MD5 hash, for the server of the caption info) or the
    /// dialog is cancelled (false).
    /// </summary>
    public class AuthenticationService : IDisposable
    {
        private Window _dialog;

        public bool Authenticate(object owner, IClientAuthorizationService authorizer, CaptionInfo captionInfo, out UserCredentials credentials)
        {
            credentials = null;
            var address = captionInfo.ServerAddress ?? string.Empty;
            var separator = address.LastIndexOf(':');
            int port;
            if (separator < 0 || !int.TryParse(address.Substring(separator + 1), out port))
                port = -1;
            var host = separator < 0 ? address : address.Substring(0, separator);

            while (true)
            {
                var userName = new TextBox();
                var password = new PasswordBox();
                var ok = new Button { Content = "OK", IsDefault = true };
                var panel = new StackPanel { Margin = new Thickness(10) };
                panel.Children.Add(new TextBlock { Text = address });
                panel.Children.Add(userName);
                panel.Children.Add(password);
                panel.Children.Add(ok);
                _dialog = new Window
                {
                    Title = captionInfo.Caption,
                    Content = panel,
                    Owner = owner as Window,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    ResizeMode = ResizeMode.NoResize,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen
                };
                var dialog = _dialog;
                ok.Click += (sender, e) => dialog.DialogResult = true;
                if (dialog.ShowDialog() != true)
                    return false;

                var entered = new UserCredentials(host, port, userName.Text, MD5Helper.MD5HashWithCheckEmpty(password.Password), UserType.Native);
                if (authorizer.TryAuthorize(entered))
                {
                    credentials = entered;
                    return true;
                }
            }
        }

        public void Dispose()
        {
            if (_dialog != null && _dialog.IsVisible)
                _dialog.Close();
            _dialog = null;
        }
    }
}
