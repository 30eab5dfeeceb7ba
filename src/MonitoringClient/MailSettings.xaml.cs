/*
 * A settings panel that shows the e-mail alert fields of a MonitoringCommonConfig and writes edits
 * back into it. The constructor fills the boxes from the config and joins the recipient list into
 * one comma-separated string. Both buttons first call ApplySettings, which parses the boxes and
 * overwrites the config. The OK button then closes the hosting window as accepted, and the test
 * button mails a message using the values just applied. Any exception on either path is reported
 * through GUIcommon.Catch.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Gardalor.GUI;
using Gardalor.Monitoring;

namespace MonitoringClient
{
    public partial class MailSettings : UserControl
    {
        /// <summary>
        /// ApplySettings writes the edited values into this object, and SendTestMessage reads from
        /// it.
        /// </summary>
        MonitoringCommonConfig cmnConf;

        public MailSettings(MonitoringCommonConfig cmnConf)
        {
            InitializeComponent();
            this.cmnConf = cmnConf;
            // With a null config, the boxes keep their designer defaults.
            if(cmnConf!=null)
            {
                tbMailFrom.Text = cmnConf.MailFrom;
                tbMailTo.Text = String.Empty;
                if(cmnConf.MailTo != null)
                {
                    foreach(String s in cmnConf.MailTo)
                    {
                        tbMailTo.Text += s + ",";
                    }
                }
                // Every address gets a trailing comma, so the last character is cut: ["a@x","b@x"]
                // gives "a@x,b@x," and then "a@x,b@x". An empty list leaves the text empty, and
                // this check keeps Substring from getting length -1.
                if(tbMailTo.Text.Length>0)
                {
                    tbMailTo.Text = tbMailTo.Text.Substring(0, tbMailTo.Text.Length - 1);
                }
                tbBody.Text = cmnConf.MailBody;
                tbSmtp.Text = cmnConf.SmtpHost;
                tbSmtpPort.Text = cmnConf.SmtpPort.ToString();
                tbSmtpName.Text = cmnConf.SmtpUserName;
                pbSmtpPass.Password = cmnConf.SmtpPassword;
                tbSMTPInterval.Text = cmnConf.SmtpInterval.ToString();
            }
        }

        private void bSelect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ApplySettings();

                // The control walks up the visual tree to find the Window that hosts it. If there
                // is none, the settings are still applied but nothing closes.
                Window window = GUIcommon.FindAncestor<Window>(this);
                if (window != null)
                {
                    window.DialogResult = true;
                    window.Close();
                }
            }
            catch (Exception exception)
            {
                GUIcommon.Catch(exception, "Ошибка при закрытии окна настройки почтовых сообщений");
            }
        }

        private void ApplySettings()
        {
            int smtpPort = Convert.ToInt32(tbSmtpPort.Text);
            int smtpInterval = Convert.ToInt32(tbSMTPInterval.Text.ToString());
            cmnConf.MailFrom = tbMailFrom.Text;
            String[] arr = new String[0];
            if (tbMailTo.Text != String.Empty)
            {
                // Entries are not trimmed, so "a@x, b@x" stores "a@x" and " b@x".
                arr = tbMailTo.Text.Split(',');
            }
            // An empty recipients box clears cmnConf.MailTo, so the old list does not survive.
            if (arr != null)
            {
                if (cmnConf.MailTo != null) { cmnConf.MailTo.Clear(); }
                else { cmnConf.MailTo = new List<String>(); }
                foreach (String toAddress in arr)
                {
                    cmnConf.MailTo.Add(toAddress);
                }
            }
            cmnConf.MailBody = tbBody.Text;
            cmnConf.SmtpHost = tbSmtp.Text;
            // Convert.ToInt32 throws on non-numeric or out-of-range text before any field is
            // written to cmnConf; the caller's catch reports it and the dialog stays open.
            cmnConf.SmtpPort = smtpPort;
            cmnConf.SmtpUserName = tbSmtpName.Text;
            cmnConf.SmtpPassword = pbSmtpPass.Password;
            cmnConf.SmtpInterval = smtpInterval;
        }

        private void bTest_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A test commits the edits to the config before sending, so they stay applied even
                // if the dialog is not accepted afterwards.
                ApplySettings();
                SendTestMessage();
            }
            catch (Exception exception)
            {
                GUIcommon.Catch(exception, "Ошибка при тесте уведомления по e-mail");
            }
        }

        private void SendTestMessage()
        {
            // The sender is built from the values ApplySettings just stored, so the test uses
            // exactly what the config now holds.
            EmailSender sender = new EmailSender(cmnConf.SmtpHost, cmnConf.SmtpPort, cmnConf.SmtpUserName, cmnConf.SmtpPassword);
            sender.From = cmnConf.MailFrom; sender.ToList = cmnConf.MailTo;
            sender.SendMail("test", "Test alarm");
        }
    }
}
