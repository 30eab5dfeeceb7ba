/*
 * Hosts the plug-in's settings window, which swaps one settings page at a time into pagePlace
 * according to the selected tree item. Each page switch disposes the old page first. When
 * configuration arrives, OnConfigurationReceived rebuilds the shared channel list on the UI
 * dispatcher and rebinds it to the integration page if that page is showing. Closing the window is
 * cancelled: settings are saved and the window is only hidden, so the same instance can be shown
 * again.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Gardalor.Antlr.Runtime;
using Gardalor.SDK.Statistics.Contract;
using Macroscop;
using MacroscopSDK.GUISDKCommon.Utility;

namespace Gardalor.MacroscopOrionBridge
{
    /// <summary>
    /// Interaction logic for SettingsForm.xaml
    /// </summary>
    public partial class SettingsForm : Window
    {
        public static SettingsForm Instance;
        /// <summary>
        /// Built by OnConfigurationReceived and reused by each new IntegrSettingsPage; it stays
        /// null until the first configuration arrives.
        /// </summary>
        ObservableCollection<ListViewItem> channelsListCollection;

        public SettingsForm()
        {
            InitializeComponent();
        }

        public void OnConfigurationReceived()
        {
            // The work is queued through the dispatcher with BeginInvoke because it creates WPF
            // elements, which must be built on the UI thread.
            CallbackDelegate callback = delegate
            {
                try
                {
                    // The submenu is hidden while it is being refilled. If an exception is thrown
                    // part-way, the catch only logs it, so the submenu stays hidden.
                    Kostyl.ChannelsSubMenu.Visible = false;
                    // A fresh collection is made on each call rather than cleared, so a page still
                    // bound to the old collection keeps the old items until it is rebound below.
                    channelsListCollection = new ObservableCollection<ListViewItem>();
                    foreach (var channel in ClientContext.ClientCmnConfig.ChannelsConfig.SecChannels)
                    {
                        // Не отображаем отключенные камеры
                        if (channel.IsDisabled)
                            continue;

                        System.Uri uri = new System.Uri("pack://application:,,,/GUI;component/Images/camera.png");

                        StackPanel sp = new StackPanel();
                        sp.Orientation = Orientation.Horizontal;
                        System.Windows.Controls.Image img = new System.Windows.Controls.Image();
                        img.Source = new BitmapImage(uri);
                        img.Width = img.Height = 16;
                        sp.Children.Add(img);
                        TextBlock tb = new TextBlock();
                        tb.Margin=new Thickness(4, 0, 0, 0);
                        tb.Text = channel.Name;
                        sp.Children.Add(tb);

                        ListViewItem innerItem = new ListViewItem();
                        // The channel Id is kept in Tag so a selected row can be mapped back to
                        // its channel.
                        innerItem.Tag = channel.Id;
                        innerItem.Content = sp;
                        channelsListCollection.Add(innerItem);
                        Kostyl.AddChannelToSubMenu(channel.Id, channel.Name);
                    }
                    // Only an integration page that is currently open needs rebinding; later pages
                    // pick up the field when they are created.
                    if (pagePlace.Content is IntegrSettingsPage)
                    {
                        ((IntegrSettingsPage) pagePlace.Content).ChannelsListView.ItemsSource = channelsListCollection;
                    }

                    Kostyl.ChannelsSubMenu.Visible = true;
                }
                catch (Exception ex)
                {
                    ExceptionLogger.LogException(ex, string.Empty);
                }
            };
            Application.Current.Dispatcher.BeginInvoke(callback, SDKCommon.DefaultPluginDispatcherPriority);
        }

        private void exitButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void treeView_SelectedItemChanged(object sender,
            RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem item = (TreeViewItem)e.NewValue;
            // The outgoing page is disposed before being detached, so pages that hold resources
            // release them on every switch.
            IDisposable dispObject = pagePlace.Content as IDisposable;
            if (dispObject != null)
            {
                dispObject.Dispose();
            }
            pagePlace.Content = null;

            // Each tree item's Tag must be a string holding an integer; any other Tag makes the
            // cast or the parse throw. Values other than 0, 1 and 2 leave the content area empty.
            int result = int.Parse((string) item.Tag);
            switch (result)
            {
                case 0:
                    ShowGeneralBox();
                    break;
                case 1:
                    ShowMacroscopSettingsBox();
                    break;
                case 2:
                    ShowIntegrParamsBox();
                    break;
            }
        }

        private void ShowIntegrParamsBox()
        {
            IntegrSettingsPage intBox = new IntegrSettingsPage();
            intBox.ChannelsListView.ItemsSource = channelsListCollection;
            // The same ListViewItem objects are reused by every integration page instance, so
            // selection left over from an earlier page is cleared here.
            if (channelsListCollection != null)
            {
                foreach (var item in channelsListCollection)
                {
                    item.IsSelected = false;
                }
            }
            pagePlace.Content = intBox;
            // The page is still shown without configuration; its channel list is then empty and
            // the user is told why.
            if (ClientContext.ClientCmnConfig == null)
            {
                MessageBox.Show("Конфигурация системы Macroscop не получена.\r\nПожалуйста, проверьте соединение с сервером", "Отсутствует конфигурация", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private void ShowMacroscopSettingsBox()
        {
            ServerSettingsPage setting = new ServerSettingsPage();
            pagePlace.Content = setting;
        }

        private void ShowGeneralBox()
        {
            GeneralSettingsPage gpage = new GeneralSettingsPage();
            pagePlace.Content = gpage;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling turns Close into hide-and-save, keeping the window instance alive for
            // reuse.
            e.Cancel = true;

#region if RTViewer is creating - delete current camera
            IntegrSettingsPage pageBox = pagePlace.Content as IntegrSettingsPage;
            if (pageBox != null)
            {
                if (pageBox.RtViewer != null)
                {
                    // The open page's viewer is cleared before hiding, because the page object
                    // stays in pagePlace while the window is hidden.
                    pageBox.RtViewer.ClearViewer();
                }
            }
#endregion
            Settings.Instance.SaveSettings();
            this.Hide();
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.Visibility == Visibility.Visible)
            {
                // On the first show nothing is loaded yet; selecting the first tree item raises
                // SelectedItemChanged, which loads the page matching that item's Tag.
                if (pagePlace.Content == null)
                {
                    (treeView.Items[0] as TreeViewItem).IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Закрытие окна.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            // Releases the last page when the window actually closes, in the same way as a page
            // switch.
            IDisposable dispObject = pagePlace.Content as IDisposable;
            if (dispObject != null)
            {
                dispObject.Dispose();
            }
            pagePlace.Content = null;
        }

    }
}
