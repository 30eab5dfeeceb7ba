/*
 * The page lets a user link each Macroscop camera channel in a list to an Orion camera number,
 * preview the selected channel live, filter the list by channel name, and edit the bridge IP
 * address and a recording interval in hours. Every edit goes straight into the shared
 * Settings.Instance, whose OrionIds and MacroscopIds lists are index-aligned and locked while read
 * or written. Selecting a channel registers a real-time channel in SyncThread's ChannelsList if
 * absent, points the viewer at it and fills the Orion id box; editing that box then checks
 * uniqueness and notifies SyncThread.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using System.Collections.ObjectModel;

namespace Gardalor.MacroscopOrionBridge
{
    /// <summary>
    /// Interaction logic for IntegrSettingsPage.xaml
    /// </summary>
    public partial class IntegrSettingsPage : UserControl, IDisposable
    {
        public RtViewer RtViewer;
        ObservableCollection<ListViewItem> itemsCollection;

        public IntegrSettingsPage()
        {
            InitializeComponent();

            // check CheckAndRemoveRTChannels() in Dispose()
            if (RtViewer == null)
            {
                // NaN width and height leave the viewer's size to layout, so it fills preViewBox.
                RtViewer = new RtViewer
                {
                    Margin = new Thickness(5, 5, 5, 5),
                    Height = Double.NaN,
                    Width = Double.NaN
                };
                RtViewer.Initialize(new RtViewerInitParams());
                preViewBox.Content = RtViewer;
                RtViewer.UpdateLayout();
            }

            channelsListView.SelectedIndex = -1;
            ErrorAlreadyExistLabel.Content = null;

            IPAddress ipAddress;
            // A missing or unparsable stored address falls back to this host's first IPv4 address;
            // that fallback is only shown in the box, not written to Settings here.
            if (string.IsNullOrEmpty(Settings.Instance.IpAddress) || !IPAddress.TryParse(Settings.Instance.IpAddress, out ipAddress))
            {
                try
                {
                    var localIPs = Dns.GetHostAddresses(Dns.GetHostName());
                    if (localIPs.Length > 0)
                    {
                        var defaultIp = localIPs.FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork);
                        if (defaultIp != null)
                            BridgeIPAddress.Text = defaultIp.ToString();
                    }
                }
                catch (OutOfMemoryException)
                {
                    // Out-of-memory is rethrown; any other lookup failure is logged and the box
                    // keeps its XAML text.
                    throw;
                }
                catch (Exception ex)
                {
                    ExceptionLogger.LogException(ex, "Ошибка при определении адреса");
                }
            }
            else
            {
                BridgeIPAddress.Text = Settings.Instance.IpAddress;
            }

            // Values below 1, including the 0 left when an older file lacked this optional field,
            // reset to 24 h = 86,400,000 ms.
            if (Settings.Instance.RecordTimeIntervalMs < 1)
            {
                Settings.Instance.RecordTimeIntervalMs = 24 * 60 * 60 * 1000;
            }
            // Integer division shows whole hours: 86,400,000 gives 24, while 5,400,000 (1.5 h)
            // shows 1.
            tbRecordTime.Text = (Settings.Instance.RecordTimeIntervalMs / 1000 / 60 / 60).ToString(CultureInfo.InvariantCulture);
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (RtViewer != null)
            {
                RtViewer.Dispose();
                preViewBox = null;
            }

            // Runs even when no viewer exists.
            SyncThread.Instance.CheckAndRemoveRTChannels();
        }
        #endregion

        private void orionIdTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (channelsListView.SelectedValue == null)
            {
                return;
            }

            lock (Settings.Instance.MacroscopIds)
            {
                int newId;
                Guid macroscopCameraGuid = (Guid)(channelsListView.SelectedValue as ListViewItem).Tag;
                int macroscopCameraIndex = Settings.Instance.MacroscopIds.IndexOf(macroscopCameraGuid);

                // Unparsable text leaves the mapping and any error label unchanged; -1 skips the
                // uniqueness check, so several channels may hold -1.
                if (int.TryParse(orionIdTextBox.Text, out newId) && channelsListView.SelectedIndex != -1)
                {
                    if (newId != -1)
                    {
                        int otherCameraIndex = Settings.Instance.OrionIds.IndexOf(newId);

                        // Only a number held by a different channel is rejected; retyping the
                        // channel's own number passes.
                        if (otherCameraIndex != -1 &&
                            Settings.Instance.MacroscopIds[otherCameraIndex] != macroscopCameraGuid)
                        {
                            ErrorAlreadyExistLabel.Content =
                                $"Ошибка, такой номер уже связан с другим каналом (\"{SyncThread.Instance.ChannelsList[Settings.Instance.MacroscopIds[otherCameraIndex]].Name}\")";
                            return;
                        }
                    }
                    ErrorAlreadyExistLabel.Content = null;

                    // Relies on the selected Guid being present in MacroscopIds; the old id is
                    // read before the overwrite so SyncThread gets both values.
                    int oldId = Settings.Instance.OrionIds[macroscopCameraIndex];
                    Guid macroscopId = Settings.Instance.MacroscopIds[macroscopCameraIndex];
                    Settings.Instance.OrionIds[macroscopCameraIndex] = newId;
                    SyncThread.Instance.OnConnectorIsChanged(macroscopCameraGuid, macroscopId, oldId, newId);
                }
            }
        }

        private void channelsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            lock (Settings.Instance.MacroscopIds)
            {
                if (channelsListView.SelectedValue != null)
                {
                    Guid channelId = (Guid)(channelsListView.SelectedValue as ListViewItem).Tag;
                    try
                    {
                        RealTimeCameraChannel rtChannel;
                        lock (SyncThread.Instance.ChannelsList)
                        {
                            // This lock is taken inside the MacroscopIds lock; other code taking
                            // both should keep the same order. The channel created with true is
                            // stored once per Guid.
                            if (!SyncThread.Instance.ChannelsList.ContainsKey(channelId))
                            {
                                rtChannel = VideoServerBridge.Instance.CreateRealTimeCameraChannel(channelId, true);
                                SyncThread.Instance.ChannelsList.Add(channelId, rtChannel);
                            }
                        }

                        // A separate channel, created with false, is made on every selection just
                        // for the viewer.
                        var viewRtChannel = VideoServerBridge.Instance.CreateRealTimeCameraChannel(channelId, false);
                        RtViewer.GoToChannel(viewRtChannel.ChannelId);
                    }
                    catch (Exception ex)
                    {
                        // Failures are logged and the Orion id box is still filled below.
                        ExceptionLogger.LogException(ex, string.Empty);
                    }
                    orionIdTextBox.Text = Settings.Instance.OrionIds[Settings.Instance.MacroscopIds.IndexOf(channelId)].ToString();
                }
                // Runs on every selection change, including deselection.
                ErrorAlreadyExistLabel.Content = null;
            }
        }

        public ListView ChannelsListView
        {
            get { return channelsListView; }
        }

        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Showing or hiding the page clears the selection and filter, then reapplies the empty
            // filter, which restores the full list once one was saved.
            channelsListView.SelectedIndex = -1;
            tbFilter.Text = string.Empty;
            bApplyFilter_Click(null, null);
        }

        private void bApplyFilter_Click(object sender, RoutedEventArgs e)
        {
            // itemsCollection holds the unfiltered list after the first filter run; an empty
            // filter simply restores it.
            if (string.IsNullOrWhiteSpace(tbFilter.Text) && itemsCollection != null)
            {
                channelsListView.ItemsSource = itemsCollection;
                return;
            }

            if (channelsListView.ItemsSource != null)
            {
                ObservableCollection<ListViewItem> filteredItems = new ObservableCollection<ListViewItem>();
                string filter = tbFilter.Text.ToLower();
                var sourceItems = (ObservableCollection<ListViewItem>)channelsListView.ItemsSource;
                if (itemsCollection != null) // Источник уже фильтрован - весь список в itemsCollection
                {
                    sourceItems = itemsCollection;
                }
                foreach (ListViewItem item in sourceItems)
                {
                    // Case-insensitive substring match on the name looked up by the item's Guid
                    // Tag: filter "Gate" matches "North gate".
                    if (ClientContext.ClientCmnConfig.ChannelsConfig
                        .GetChannel((Guid)item.Tag).Name.ToLower().Contains(filter))
                    {
                        filteredItems.Add(item);
                    }
                }
                if (itemsCollection == null) // Сохраняем полный список камер
                {
                    // Saved only the first time, so each later filter starts from the full list
                    // rather than narrowing the previous result.
                    itemsCollection = (ObservableCollection<ListViewItem>)channelsListView.ItemsSource;
                }
                channelsListView.ItemsSource = filteredItems;
            }
        }

        private void tbRecordTime_TextChanged(object sender, TextChangedEventArgs e)
        {
            int result;
            // The bounds are int.MaxValue / 3,600,000 = 596, so 596 h gives 2,145,600,000 ms and
            // 597 is ignored; invalid text leaves the setting unchanged.
            if (int.TryParse(tbRecordTime.Text, out result)
                && result <= int.MaxValue / (1000 * 60 * 60)
                && result >= int.MinValue / (1000 * 60 * 60))
            {
                Settings.Instance.RecordTimeIntervalMs = result * 1000 * 60 * 60;
            }
        }
    }
}
