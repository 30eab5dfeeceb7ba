/*
 * Binds the general settings page to Settings.Instance. The constructor copies the current values
 * into the controls, and each change handler writes straight back to Settings.Instance with no
 * separate apply step. Choosing to show monitors in the client disables the monitor location
 * selector, and clearing that choice enables it again.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Gardalor.MacroscopOrionBridge
{
    public partial class GeneralSettingsPage : UserControl, IDisposable
    {
        public GeneralSettingsPage()
        {
            InitializeComponent();

            popupMessagesBox.IsChecked = Settings.Instance.ShowPopupMessages;
            // The selector index is cast to and from MonitorsLocationSettings, so the order of its
            // items must match the enum's numeric values.
            monitorsLocSelector.SelectedIndex = (int)Settings.Instance.MonitorsLocationSetting;
            // Any value other than InClient selects the own-window radio button.
            if (Settings.Instance.MonitorsShowType == MonitorsShowType.InClient)
            {
                radioShowInClient.IsChecked = true;
                radioShowInWindow.IsChecked = false;
            }
            else
            {
                radioShowInClient.IsChecked = false;
                radioShowInWindow.IsChecked = true;
            }
        }

        public void Dispose()
        {
        }

        private void monitorsLocSelector_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Settings.Instance.MonitorsLocationSetting = (MonitorsLocationSettings)monitorsLocSelector.SelectedIndex;
        }

        private void popupMessagesBox_Click(object sender, RoutedEventArgs e)
        {
            Settings.Instance.ShowPopupMessages = popupMessagesBox.IsChecked == true;
        }

        private void radioShowInClient_Checked(object sender, RoutedEventArgs e)
        {
            labelMonitorsLocSelector.IsEnabled = false;
            monitorsLocSelector.IsEnabled = false;
        }

        private void radioShowInClient_Unchecked(object sender, RoutedEventArgs e)
        {
            labelMonitorsLocSelector.IsEnabled = true;
            monitorsLocSelector.IsEnabled = true;
        }

        private void radioButtonClicked(object sender, RoutedEventArgs e)
        {
            // If neither radio button is checked, MonitorsShowType is left unchanged.
            if (radioShowInClient.IsChecked.Value)
                Settings.Instance.MonitorsShowType = MonitorsShowType.InClient;
            else if (radioShowInWindow.IsChecked.Value)
                Settings.Instance.MonitorsShowType = MonitorsShowType.InOwnWindow;
        }
    }
}
