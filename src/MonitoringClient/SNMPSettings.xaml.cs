/*
 * Edits the SNMP address, port and interval of a monitoring config. The constructor shows the
 * values as text, and the button parses the text back into the same config object and closes the
 * hosting window with a true dialog result.
 */
using System.Windows;
using System.Windows.Controls;
using Gardalor.Monitoring;
using Localization;

namespace MonitoringClient
{
    /// <summary>
    /// Interaction logic for SNMPSettings.xaml
    /// </summary>
    public partial class SNMPSettings : UserControl
    {
        private MonitoringCommonConfig cmnConf;

        /// <summary>
        /// A null config leaves both boxes empty. Clicking the button after that closes the form
        /// without writing anything.
        /// </summary>
        public SNMPSettings(MonitoringCommonConfig cmnConf)
        {
            InitializeComponent();
            this.cmnConf = cmnConf;
            if (cmnConf != null)
            {
                this.tbSNMP.Text = cmnConf.SnmpIP.ToString() + ":" + cmnConf.SnmpPort.ToString();
                this.tbSNMPInterval.Text = cmnConf.SnmpInterval.ToString();
            }
        }

        private void bSelect_Click(object sender, RoutedEventArgs e)
        {
            // Address and port split at the first colon, and the split is used only if the colon
            // is neither first nor last. Example: "host:abc" keeps host but gets port 165, and
            // ":161" keeps both defaults.
            int sep = tbSNMP.Text.IndexOf(':');
            string ip = "127.0.0.1";
            int port = 165;
            int interval = 30;
            int parsed;
            if (sep > 0 && sep < tbSNMP.Text.Length - 1)
            {
                ip = tbSNMP.Text.Substring(0, sep);
                if (int.TryParse(tbSNMP.Text.Substring(sep + 1), out parsed))
                    port = parsed;
            }
            // Interval and port fall back to their defaults independently, so one bad field never
            // blocks saving the others.
            if (int.TryParse(tbSNMPInterval.Text, out parsed))
                interval = parsed;
            if (this.cmnConf != null)
            {
                this.cmnConf.SnmpIP = ip;
                this.cmnConf.SnmpPort = port;
                this.cmnConf.SnmpInterval = interval;
            }
            // Закрыть родительскую форму
            Window w = Gardalor.GUI.GUIcommon.FindAncestor<Window>(this);
            if (w != null)
            {
                w.DialogResult = true;
                w.Close();
            }
        }
    }
}
