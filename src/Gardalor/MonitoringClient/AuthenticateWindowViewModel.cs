/*
 * View model for a dialog that asks for a monitoring server address. It copies the saved URLs into
 * HistoryServerUrls and preselects the first one. The OK and Cancel commands set DialogResult and
 * raise ClosingRequest, so a listening view can close. GetConnectionCredentials then splits
 * ServerIp into host and port.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Gardalor.GUI;
using GUISDK.Controls;

namespace Gardalor.MonitoringClient
{
    public class AuthenticateWindowViewModel
    {
        public string ServerIp { get; set; }

        public ObservableCollection<string> HistoryServerUrls { get; set; }

        public ICommand OkCommand { get; set; }

        public ICommand CancelCommand { get; set; }

        public bool DialogResult { get; set; }

        public event EventHandler ClosingRequest;

        public AuthenticateWindowViewModel(AuthenticateHistoryReaderWriter authenticateHistoryReaderWriter)
        {
            ServerIp = string.Empty;
            HistoryServerUrls = new ObservableCollection<string>(authenticateHistoryReaderWriter.AuthenticateHistory.ServerUrls);
            if (HistoryServerUrls.Count > 0)
            {
                // This is the first URL in the saved set's enumeration order.
                ServerIp = HistoryServerUrls[0];
            }
            OkCommand = new RelayCommand(OnOkButtonCommand);
            CancelCommand = new RelayCommand(OnCancelButtonCommand);
        }

        public ConnectionCredentials GetConnectionCredentials()
        {
            string serverIp;
            int port;

            var index = ServerIp.IndexOf(':');
            // The first colon needs text on both sides. For example, "host:9000" gives host and
            // 9000, while ":9000" or "host:" keep the whole string as the host with
            // DefaultServerPort.
            if (index > 0 && index < ServerIp.Length - 1)
            {
                serverIp = ServerIp.Substring(0, index);
                // A non-numeric port such as "host:abc" or "a:b:c" leaves port at 0, because
                // TryParse sets it to zero on failure.
                int.TryParse(ServerIp.Substring(index + 1), out port);
            }
            else
            {
                serverIp = ServerIp;
                port = ConnectionCredentials.DefaultServerPort;
            }

            return new ConnectionCredentials(serverIp, port);
        }

        private void OnOkButtonCommand(object parameter)
        {
            // DialogResult is set before the event is raised, so handlers can read it.
            DialogResult = true;
            OnClosingRequest();
        }

        private void OnCancelButtonCommand(object o)
        {
            DialogResult = false;
            OnClosingRequest();
        }

        protected void OnClosingRequest()
        {
            if (ClosingRequest != null)
            {
                ClosingRequest.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
