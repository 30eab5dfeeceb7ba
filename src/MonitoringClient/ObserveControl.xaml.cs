/*
 * Keeps a WPF tree of servers, Dvr items and channels in step with each VideoSystemState snapshot,
 * and fills a detail panel for whichever node is selected. NewStateHandler receives snapshots,
 * counts empty ones, and queues UpdateTree and UpdateItem onto the dispatcher. UpdateTree matches
 * servers by ServerUrl, then calls UpdateChannels and UpdateDVRs for each server it keeps; these
 * match children by ChannelId and DvrUrl and call the Add...ToTheTree builders for new ones. Every
 * node's Tag holds its latest state object. Its Header is a StackPanel whose children are reached
 * by fixed index, so the builders and the updaters must agree on that layout. UpdateItem reads the
 * selected node's Tag and its ancestors' Tags to drive UpdateServerData, UpdateDvrData and
 * UpdateChannelData, which call DrawIO for the I/O indicators.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gardalor;
using Gardalor.ClientServer;
using Gardalor.GUI;
using Gardalor.Monitoring;
using Gardalor.MonitoringClient;
using Localization;
using McMonitorCommon;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace MonitoringClient
{
    using ChannelInfo = Gardalor.Monitoring.ChannelInfo;
    using Image = System.Windows.Controls.Image;

    /// <summary>
    /// Interaction logic for ObserveControl.xaml
    /// </summary>
    public partial class ObserveControl
    {
        /// <summary>
        /// One slot per I/O indicator; DrawIO fills at most ledCnt of them, so a brand needing more
        /// than ledCnt LEDs would overrun this array.
        /// </summary>
        private Ellipse[] leds;
        /// <summary>
        /// Default indicator count. It sizes the leds array in the constructor and is the count
        /// DrawIO uses for every brand other than "LTV".
        /// </summary>
        private int ledCnt = 8;

        /// <summary>
        /// InitializeComponent must run first so the XAML-named controls such as systemTree and IO
        /// exist before any handler touches them.
        /// </summary>
        public ObserveControl()
        {
            this.InitializeComponent();
            // The array starts with empty slots; DrawIO creates the Ellipse objects the first time
            // it shows the I/O panel.
            this.leds = new Ellipse[this.ledCnt];
        }

        #region Methods and functions

        /// <summary>
        /// Обработка выбранного элемента в дереве для отображения информации
        /// </summary>
        private void systemTree_SelectedItemChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<System.Object> e)
        {
            // The detail data is filled before the panels are switched. A null selection passes
            // through both casts, and UpdateItem does nothing with it.
            this.UpdateItem((ItemsControl)this.systemTree.SelectedItem);

            // Same selection read again as a TreeViewItem; the Tag decides which of the two panels
            // is visible.
            TreeViewItem tvi = (TreeViewItem)this.systemTree.SelectedItem;

            // When nothing is selected, neither panel's visibility is changed, so whichever panel
            // was last shown stays on screen.
            if (tvi != null)
            {
                // Only a server node shows the server panel. Dvr and channel nodes both fall
                // through to the channel panel, which UpdateDvrData and UpdateChannelData fill.
                if (tvi.Tag is VideoServerState)    //синегруппа - сервер
                {
                    spServerState.Visibility = Visibility.Visible;
                    spChannelState.Visibility = Visibility.Hidden;
                    // Returning here keeps the channel panel hidden; the two lines below run only
                    // for non-server nodes.
                    return;
                }

                spChannelState.Visibility = Visibility.Visible;
                spServerState.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Раскрыть все дерево
        /// </summary>
        private void ExpandAll_Click(object sender, RoutedEventArgs e)
        {
            // Only root items are enumerated here; ApplyActionToAllTreeHierarchy reaches every
            // descendant of each one. The foreach cast needs every root item to be a TreeViewItem.
            foreach (TreeViewItem tvi0 in (ItemCollection)this.systemTree.Items)
            {
                ApplyActionToAllTreeHierarchy(tvi0, item => item.IsExpanded = true);
            }
        }

        /// <summary>
        /// Свернуть все дерево
        /// </summary>
        private void CollapseAll_Click(object sender, RoutedEventArgs e)
        {
            // Mirrors ExpandAll_Click with the opposite flag. Because descendants are collapsed
            // too, expanding one node later does not reopen its children.
            foreach (TreeViewItem tvi0 in (ItemCollection)this.systemTree.Items)
            {
                ApplyActionToAllTreeHierarchy(tvi0, item => item.IsExpanded = false);
            }
        }
        
        #region Обновление значков состояния камер/ОБНОВЛЕНИЕ ПРАВОЙ ПАНЕЛИ (но с конфликтом // состояния при переключении)

        VideoSystemState state = new VideoSystemState();
        /// <summary>
        /// обновление состояния системы, дерева и возникших событий
        /// </summary>
        public void UpdateTree(VideoSystemState systemState)
        {
            // Any exception, for example a duplicate key in one of the dictionary Add calls, stops
            // the rest of this pass and leaves the tree partly synced. The next snapshot is then
            // diffed against whatever was applied.
            try
            {
                #region Section: Обновляем основное дерево систем
                /**********************************Основные Дерево серверов, НВРов и каналов***********************************/
                
                    /*******Проходим по всему дереву и выделяем все global сервера*********/
                    Dictionary<string, ItemsControl> allCurrentItems = new Dictionary<string, ItemsControl>();

                    // Only root items whose Tag is a VideoServerState are indexed. Two roots with
                    // the same ServerUrl would make Add throw into the catch below.
                    foreach (TreeViewItem c in this.systemTree.Items)
                    {
                        if (c.Tag is VideoServerState)
                        {
                            VideoServerState vssTag = (VideoServerState)c.Tag;
                            // The key is the ServerUrl stored in the node's Tag, which
                            // RefreshServerItem replaces on each change, so a node is always
                            // looked up by its latest URL.
                            allCurrentItems.Add(vssTag.ServerUrl, c);
                        }

                    }

                    // The three key lists below split servers into removed, added and kept;
                    // removal runs first so indexes for insertion reflect the final server block.
                    Dictionary<string, VideoServerState> allServerStates = systemState.serverStates;

                    /*********************Добавляем новые сервера в дерево******************************/
                    List<string> keysNotInDtree = allServerStates.Keys.Where(url => !allCurrentItems.ContainsKey(url)).ToList();  //находим сервера,не присутствующие в дереве
                    // ToList takes each key set now, before the removals and insertions below
                    // change systemTree.Items. allCurrentItems is a separate dictionary, so those
                    // tree changes do not disturb it.
                    List<string> keysNotInCurrent = allCurrentItems.Keys.Where(url => !allServerStates.ContainsKey(url)).ToList(); //находим сервера,отсутствующие в обновленном состоянии системы
                    List<string> keysInBoth = allCurrentItems.Keys.Intersect(allServerStates.Keys).ToList();                      //находим сервера, присутствующие в дереве и в системе

                    // Removing a server node by reference also drops every Dvr and channel node
                    // below it, since they are its children.
                    foreach (string i in keysNotInCurrent)
                    {
                        //удаляем из дерева
                        this.systemTree.Items.Remove(allCurrentItems[i]);
                    }
                    TreeViewItem tvi;
                    // A new server node gets only its header in this pass. Its channels and Dvr
                    // items are first added on the next snapshot, when the server appears in
                    // keysInBoth and UpdateChannels and UpdateDVRs run for it.
                    foreach (string i in keysNotInDtree)
                    {
                        //добавляем в дерево
                        tvi = this.AddServerToTheTree(this.systemTree, allServerStates[i]);
                        // False here means a new server is never shown yellow on its first pass;
                        // channel errors only affect it from the next update.
                        RefreshServerItem(tvi, allServerStates[i], false); //обновляем выбранный айтем (сервер)
                    }

                    /****************Обновляем всё***********************/
                    foreach (string i in keysInBoth)
                    {
                        // The node captured before the removals is still in the tree, because kept
                        // servers are neither removed nor replaced above.
                        ItemsControl itemsControl = allCurrentItems[i];

                        VideoServerState nowVSS = (VideoServerState)itemsControl.Tag;     // старый  //получили старое состояние			
                        VideoServerState newVSS = allServerStates[i];                     // новый   //получили обновленное состояние

                        // Channels and recorders are synced on every update, even when the server
                        // state compares equal, because those changes may not be reflected in the
                        // server's equality.
                        bool doesExistErrorsInChannels = UpdateChannels(itemsControl, newVSS.ChannelsInformation);
                        // UpdateDVRs returns nothing. Errors in Dvr channels therefore never reach
                        // doesExistErrorsInChannels, and only the server's own channels can make
                        // its circle yellow.
                        UpdateDVRs(itemsControl, newVSS);

                        // The header and Tag are only replaced when the state changed, so a
                        // channel-error change alone with an equal server state leaves the icon as
                        // it was.
                        if (!nowVSS.Equals(newVSS))                 //проверка на необходимость обновления
                        {
                            RefreshServerItem(itemsControl, newVSS, doesExistErrorsInChannels);
                        }
                    }

                    //задаем фокус на дереве, чтобы была отрисована выделенная ячейка
                    if (this.systemTree.SelectedItem == null && this.systemTree.Items.Count > 0)
                    {
                        (this.systemTree.Items[0] as ItemsControl).Focus();
                    }
                #endregion
            }
            catch (Exception e)
            {
                // The exception is reported here and not rethrown, so later snapshots from
                // NewStateHandler still call UpdateTree.
                ErrorHandler.HandleException(e, "Ошибка в функции обновления дерева");
            }                        
        }

        /// <summary>
        /// Обновить информацию о конкретном сервере
        /// </summary>
        /// <param name="serverControl"></param>
        /// <param name="newVideoServerState"></param>
        private static void RefreshServerItem(ItemsControl serverControl, VideoServerState newVideoServerState, bool doesExistErrorsInChannels)
        {
            // The Tag is replaced first, so UpdateItem, which reads Tags, sees the new state even
            // if a later step in this method throws.
            serverControl.Tag = newVideoServerState;

            // Header children are addressed by position: 0..2 are the status circles, 4 the name,
            // 5 the address. AddServerToTheTree builds them in this order, so reordering there
            // breaks every index here.
            StackPanel sp = (StackPanel)((TreeViewItem)serverControl).Header;
            string IP = newVideoServerState.ServerUrl;
            // Drops the first seven characters of ServerUrl. A URL shorter than that throws; with
            // no try here, the exception is caught in UpdateTree.
            IP = IP.Substring(7);
            ((Label)sp.Children[4]).Content = newVideoServerState.ServerName;
            ((TextBlock)sp.Children[5]).Text = IP;

            bool isNtwAlarm = false;

            bool isServerError = false;

            #region section: Условие на обработку ошибки
            // Health is judged only when both the server information and its performance block are
            // present. Otherwise the else branch below forces the red circle.
            if (newVideoServerState.ServerInformation != null && newVideoServerState.ServerInformation.PerformServerInfo != null)
            {
                PerformanceServerInfo perfInfo = newVideoServerState.ServerInformation.PerformServerInfo;

                // Only the adapter list can still be null at this point. One alarmed adapter is
                // enough, so the scan stops at the first one.
                if (newVideoServerState.ServerInformation != null && perfInfo != null && perfInfo.NtwAdaptersList != null)
                {
                    foreach (NtwAdapterInfo ntwAdapter in perfInfo.NtwAdaptersList)
                    {
                        if (ntwAdapter.IsAlarm)
                        {
                            isNtwAlarm = true;
                            break;
                        }
                    }
                }

                // Any CPU, RAM or network adapter alarm, or an unavailable server, makes the
                // server red regardless of channel state.
                isServerError = (perfInfo.IsCPUAlarm ||
                    perfInfo.IsRAMAlarm ||
                    !perfInfo.IsAvailable) | isNtwAlarm;
            }
            else
            {
                // Missing server or performance information is treated as a server error and shown
                // red.
                isServerError = true;
            }
            #endregion

            //определение отображаемого значка
            if (isServerError)
            {
                // Hides green and yellow and shows the red circle at index 2. The return skips the
                // doesExistErrorsInChannels checks below.
                sp.Children[0].Visibility = Visibility.Hidden;
                sp.Children[1].Visibility = Visibility.Hidden;
                sp.Children[2].Visibility = Visibility.Visible;
                return;
            }

            // For example, isServerError false and doesExistErrorsInChannels false shows green at
            // index 0 with the other two circles hidden.
            if (!doesExistErrorsInChannels)
            {
                sp.Children[0].Visibility = Visibility.Visible;
                sp.Children[1].Visibility = Visibility.Hidden;
                sp.Children[2].Visibility = Visibility.Hidden;
                return;
            }

            // Reached only for a healthy server with at least one known-state channel error: the
            // yellow circle at index 1.
            sp.Children[0].Visibility = Visibility.Hidden;
            sp.Children[1].Visibility = Visibility.Visible;
            sp.Children[2].Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Обновить сами НВР и их каналы
        /// </summary>
        /// <param name="serverControl"></param>
        /// <param name="newVideoServerState"></param>
        private void UpdateDVRs(ItemsControl serverControl, VideoServerState newVideoServerState)
        {

            // Holds the result for the Dvr currently being matched. It is overwritten for each
            // matched Dvr and decides only that Dvr's circles.
            bool doesExistErrorsInChannels = false;

            #region Найдем все Hvr из treeView и получим их в Dictionary по url
            // Tree recorders keyed by DvrUrl; after the matching loop, entries left here are
            // recorders gone from the new state.
            Dictionary<string, ItemsControl> hvrFromTree = new Dictionary<string, ItemsControl>();
            // The foreach cast needs every child of the server node to be a TreeViewItem; channel
            // children are skipped by the Tag test. A duplicate DvrUrl among the tree children
            // makes Add throw.
            foreach (TreeViewItem item in serverControl.Items)
            {
                if (item.Tag is DvrInfo)
                {
                    DvrInfo dvrInfo = (DvrInfo)(item.Tag);
                    hvrFromTree.Add(dvrInfo.DvrUrl, item);
                }
            }
            #endregion

            #region Собираем Dictionary hvr из newVideoServerState
            // Duplicate DvrUrl values in the new state make Add throw and abort the update.
            Dictionary<string, DvrInfo> hvrFromNewVideoServerState = new Dictionary<string, DvrInfo>();
            // DvrsInformation must be non-null. Its dictionary keys are not used; each entry is
            // keyed by its own DvrUrl.
            foreach (DvrInfo dvr in newVideoServerState.DvrsInformation.Values)
            {
                    hvrFromNewVideoServerState.Add(dvr.DvrUrl, dvr);
            }
            #endregion

            #region Проверим есть ли новые Hvr'ы в istVideoServerState

            // Nested scan over tree children for each recorder is quadratic but keeps tree items
            // matched by URL; both dictionaries lose the matched key so only unmatched ones
            // remain.
            foreach (DvrInfo dvrTmp in newVideoServerState.DvrsInformation.Values)
            {
                foreach (ItemsControl item in serverControl.Items)
                {
                    if (item.Tag is DvrInfo)
                    {
                        DvrInfo dvrInfo = (DvrInfo)(item.Tag);
                        // URLs are compared by value, so a Dvr whose URL changed counts as one
                        // removed Dvr plus one added Dvr.
                        if (dvrTmp.DvrUrl == dvrInfo.DvrUrl)
                        {
                            #region Сами НвР
                            //обработка нахождения в дереве
                            TreeViewItem tvi = (TreeViewItem)item;
                            // Removing the key from both dictionaries marks the pair as matched.
                            // What remains in each afterwards is exactly the set to delete and the
                            // set to add.
                            hvrFromTree.Remove(dvrTmp.DvrUrl);
                            hvrFromNewVideoServerState.Remove(dvrTmp.DvrUrl);

                            // Syncs this Dvr's channel nodes and reports whether any known-state
                            // channel has errors; channelsStates must be non-null here.
                            doesExistErrorsInChannels = UpdateChannels(item, dvrTmp.channelsStates);

                            // The Tag is replaced on every pass, so the detail panel reads the
                            // newest recorder state.
                            tvi.Tag = dvrTmp;
                            // In a Dvr header, index 4 is a Label and index 5 a TextBlock,
                            // matching AddDvrToTheTree.
                            StackPanel sp = (StackPanel)(tvi).Header;

                            ((Label)sp.Children[4]).Content = dvrTmp.Name;
                            ((TextBlock)sp.Children[5]).Text = dvrTmp.DvrUrl;
                            // A recorder is only green or yellow-index here; it is never switched
                            // to the grey or red circle on update.
                            if (doesExistErrorsInChannels)
                            {
                                // Index 1 in a Dvr header holds circle_red.png, so a Dvr with a
                                // channel error shows red.
                                sp.Children[0].Visibility = Visibility.Hidden;
                                sp.Children[1].Visibility = Visibility.Visible;
                                sp.Children[2].Visibility = Visibility.Hidden;
                            }
                            else
                            {
                                // Index 0 is the green circle. Showing it also hides the grey
                                // circle at index 2 that a new Dvr starts with.
                                sp.Children[0].Visibility = Visibility.Visible;
                                sp.Children[1].Visibility = Visibility.Hidden;
                                sp.Children[2].Visibility = Visibility.Hidden;
                            }

                            #endregion
                        }
                    }
                }
            }
            #endregion

            #region Удаляем Dvr отсутствующий в обновленном состоянии(в Dictionary hvrFromTree остались те, что не обновлялись)
            // Removing nodes from serverControl.Items while enumerating hvrFromTree is fine,
            // because the dictionary itself is not modified.
            foreach (string dvrUrl in hvrFromTree.Keys)
            {
                TreeViewItem tvi = (TreeViewItem)hvrFromTree[dvrUrl];
                // Children are cleared before removal so the detached item holds no channel items.
                tvi.Items.Clear();
                // Removed by reference, so the server node's other children keep their order.
                serverControl.Items.Remove(tvi);
            }
            #endregion

            #region Добавляем новые Dvr(теперь их нет в обновленном состоянии-hvrFromNewVideoServerState)
            // New Dvr items are added after the removals, so AddDvrToTheTree counts only surviving
            // Dvr nodes when it picks an insert position. Their channels appear on the next pass,
            // when the Dvr is matched and UpdateChannels runs for it.
            foreach (DvrInfo dvr in hvrFromNewVideoServerState.Values)
            {
                TreeViewItem serverTreeItem = AddDvrToTheTree(serverControl, dvr);
            }
            #endregion
        }

        /// <summary>
        /// Обновляем Каналы на сервере или в НВР
        /// </summary>
        /// <param name="serverControl"></param>
        /// <param name="channelsInformation"> массив каналов сервера или сервера перебираемого НВР </param>
        private bool UpdateChannels(ItemsControl serverControl, Dictionary<Guid, ChannelInfo> channelsInformation)
        {
            // Becomes true once any known-state channel in channelsInformation has errors. It is
            // never reset, so a single such channel decides the result.
            bool dvrchanged = false;
            // Tree channels keyed by ChannelId; leftovers after matching are removed from the
            // tree.
            Dictionary<Guid, ItemsControl> camsFromTree = new Dictionary<Guid, ItemsControl>();
            // Dvr children are skipped by the Tag test, but the foreach cast still needs every
            // child to be a TreeViewItem. A duplicate ChannelId in the tree makes Add throw.
            foreach (TreeViewItem item in serverControl.Items)
            {
                if (item.Tag is ChannelInfo)
                {
                    ChannelInfo chInfo = (ChannelInfo)(item.Tag);
                    camsFromTree.Add(chInfo.ChannelId, item);
                }
            }

            // Keyed by each ChannelInfo's own ChannelId, not the dictionary key. Two entries
            // sharing a ChannelId make Add throw into the caller's catch.
            Dictionary<Guid, ChannelInfo> camsFromVideoServerState = new Dictionary<Guid, ChannelInfo>();
            foreach (ChannelInfo chInfo in channelsInformation.Values)
            {
                camsFromVideoServerState.Add(chInfo.ChannelId, chInfo);
            }
            #region Проверяет есть ли новые каналы (dvr channelsInformation) - channelsInformation свойство класса DVR

            // For each incoming channel, the tree children are scanned linearly for a node with
            // the same Guid.
            foreach (Guid channelId in channelsInformation.Keys)
            {
                ChannelInfo ch = channelsInformation[channelId];
                foreach (ItemsControl item in serverControl.Items)
                {
                    if (item.Tag is ChannelInfo)
                    {
                        TreeViewItem tvi = (TreeViewItem)item;
                        ChannelInfo chInfo = (ChannelInfo)(item.Tag);
                        if (channelId == chInfo.ChannelId)
                        {
                            // Removing the key from both dictionaries marks this pair as matched,
                            // so the pair is neither deleted nor added below.
                            camsFromTree.Remove(channelId);
                            camsFromVideoServerState.Remove(channelId);
                            // An unknown-state update leaves the previous Tag and icon untouched,
                            // so the last known state stays visible while checking.
                            if (!chInfo.Equals(ch) && !ch.IsUnknownState)
                            {
                                StackPanel sp = (StackPanel)(tvi.Header);
                                // The Tag is swapped only when the state differs and is known. An
                                // equal state keeps the old object, which compares the same.
                                tvi.Tag = ch;

                                ((TextBlock)sp.Children[4]).Text = ch.Name;
                                ((TextBlock)sp.Children[5]).Text = ch.Ip;

                                // In a channel header, red is index 1, as laid out by
                                // AddChannelToTheTree. On this update path, HasErrors alone
                                // decides between red and green.
                                if (ch.HasErrors)
                                {
                                    // Hiding index 2 also clears the grey circle shown for a
                                    // channel that was added in the unknown state.
                                    sp.Children[0].Visibility = Visibility.Hidden;
                                    sp.Children[1].Visibility = Visibility.Visible;
                                    sp.Children[2].Visibility = Visibility.Hidden;
                                }
                                else
                                {
                                    // Green at index 0. For example, a channel that was red
                                    // recovers to green as soon as a known state without errors
                                    // arrives.
                                    sp.Children[0].Visibility = Visibility.Visible;
                                    sp.Children[1].Visibility = Visibility.Hidden;
                                    sp.Children[2].Visibility = Visibility.Hidden;
                                }
                            }
                            // Once the matching tree item is found the inner scan stops; the
                            // error flag below is checked after the scan.
                            break;
                        }
                    }
                }
                // This sits after the item loop, so it is reached once for every channel.
                if (!ch.IsUnknownState && ch.HasErrors)
                {
                    // A channel in the unknown state never sets this flag, even if it reports
                    // errors.
                    dvrchanged = true;
                }

            }
            #endregion

            #region Удаляем `каналы сервера или dvr отсутствующие в обновленном состоянии(в Dictionary camsFromTree остались те, что не обновлялись)
            // Channels missing from the new state are removed here. The parent's circles are not
            // recomputed by this removal; callers recolor the parent afterwards.
            foreach (Guid channelId in camsFromTree.Keys)
            {
                ItemsControl ctrl = camsFromTree[channelId];
                serverControl.Items.Remove(ctrl);
            }
            #endregion

            #region Добавляем новые каналы(теперь их нет в обновленном состоянии-camsFromVideoServerState)
            // New channels are appended after all existing children. AddChannelToTheTree also
            // recolors the parent header; for a Dvr parent, UpdateDVRs overwrites that color right
            // after this method returns.
            foreach (ChannelInfo ch in camsFromVideoServerState.Values)
            {
                TreeViewItem chTreeItem = AddChannelToTheTree(serverControl, ch);
            }
            #endregion

            // True when some known-state channel has errors; callers use it for the parent's
            // yellow state.
            return dvrchanged;
        }

        /// <summary>
        /// Добавить в дерево еще один сервер
        /// </summary>
        /// <param name="parItem"></param>
        /// <param name="serverState"></param>
        /// <returns></returns>
        private TreeViewItem AddServerToTheTree(ItemsControl parItem, VideoServerState serverState)
        {
            try
            {
                // Builds a server node: a horizontal header with the three status circles, a
                // server icon, a name label and an address text.
                System.Windows.Controls.TreeViewItem ti = new System.Windows.Controls.TreeViewItem();
                ti.AllowDrop = true;
                StackPanel sp = new StackPanel();
                sp.Orientation = System.Windows.Controls.Orientation.Horizontal;

                Image imgtype = new Image();
                imgtype.Margin = new Thickness(5, 0, 2, 0);
                imgtype.Width = 24;
                imgtype.Height = 24;
                imgtype.Stretch = Stretch.Fill;
                // Images are loaded through pack URIs from the application's Images resources.
                imgtype.Source = new BitmapImage(new Uri("pack://application:,,,/Images/server.png"));
                // HighQuality scaling keeps the icon smooth when the bitmap is resized to 24 by
                // 24.
                RenderOptions.SetBitmapScalingMode(imgtype, BitmapScalingMode.HighQuality);

                Label lb = new Label();

                Image img = new Image();
                img.Margin = new Thickness(0, 0, 2, 0);
                img.Width = 16;
                img.Height = 16;
                img.Stretch = Stretch.Fill;
                // Green starts visible and yellow and red start hidden, so a new server is green
                // until RefreshServerItem recolors it.
                img.Source = new BitmapImage(new Uri("pack://application:,,,/Images/circle_green.png"));
                RenderOptions.SetBitmapScalingMode(img, BitmapScalingMode.HighQuality);


                Image img1 = new Image();
                img1.Margin = new Thickness(0, 0, 2, 0);
                img1.Width = 16;
                img1.Height = 16;
                img1.Stretch = Stretch.Fill;
                img1.Source = new BitmapImage(new Uri("pack://application:,,,/Images/circle_yellow.png"));
                img1.Visibility = Visibility.Hidden;
                RenderOptions.SetBitmapScalingMode(img1, BitmapScalingMode.HighQuality);

                Image img2 = new Image();
                img2.Margin = new Thickness(0, 0, 2, 0);
                img2.Width = 16;
                img2.Height = 16;
                img2.Stretch = Stretch.Fill;
                img2.Source = new BitmapImage(new Uri("pack://application:,,,/Images/circle_red.png"));
                img2.Visibility = Visibility.Hidden;
                RenderOptions.SetBitmapScalingMode(img2, BitmapScalingMode.HighQuality);

                // Small dark-green text for the address, filled from ServerUrl below.
                TextBlock lbIp = new TextBlock();
                lbIp.FontSize = 10;
                lbIp.Foreground = System.Windows.Media.Brushes.DarkGreen;
                lbIp.Margin = new Thickness(5, 0, 2, 0);
                lbIp.VerticalAlignment = VerticalAlignment.Center;

                // Index order matters: green, yellow, red circles at 0..2, type icon at 3, name
                // label at 4, address at 5. Update code indexes these positions directly.
                sp.Children.Add(img);
                sp.Children.Add(img1);
                sp.Children.Add(img2);
                sp.Children.Add(imgtype);
                sp.Children.Add(lb);
                sp.Children.Add(lbIp);
                ti.Header = sp;
                ti.Tag = serverState;

                // здесь добавляем сервер просто перед всеми остальными серверами
                int serverCounter = 0;
                // Counts the unbroken run of server nodes at the start of parItem; the new node
                // goes right after that run. For example, with children [server, server, other] it
                // is inserted at index 2. The cast needs every child scanned to be a TreeViewItem.
                for (int i = 0; i < parItem.Items.Count; ++i)
                {
                    TreeViewItem tmp = (TreeViewItem)parItem.Items[i];
                    if (tmp.Tag is VideoServerState)
                    {
                        ++serverCounter;
                    }
                    else
                    {
                        break;
                    }
                }

                // The name and address are set here as well as in RefreshServerItem, which
                // UpdateTree calls right after this method returns.
                string ip = serverState.ServerUrl;
                string name = serverState.ServerName;
                // Same seven-character prefix strip as in RefreshServerItem; both must agree or
                // the label differs between add and refresh.
                ip = ip.Substring(7);
                lb.Content = name;
                lbIp.Text = ip;

                // Without a name the address is pulled left to sit next to the icon.
                if (String.IsNullOrEmpty(name))
                {
                    lbIp.Margin = new Thickness(0, 0, 2, 0);
                }

                // Expanding only applies when the parent is a tree item; the root TreeView has no
                // IsExpanded.
                parItem.Items.Insert(serverCounter, ti);
                if (parItem is TreeViewItem)
                    (parItem as TreeViewItem).IsExpanded = true;

                // The returned node is the one UpdateTree passes straight to RefreshServerItem.
                return ti;

            }
            catch (Exception ex)
            {
                // On any failure, the error is reported and null is returned. UpdateTree then
                // hands that null to RefreshServerItem, which throws into UpdateTree's catch.
                ErrorHandler.HandleException(ex, "Ошибка при добавлении элемента сервера в дерево");
                return null;
            }


        }

        /// <summary>
        /// Добавить в дерево канал
        /// </summary>
        /// <param name="parItem">Элемент дерева(Сервер или Dvr)</param>
        /// <param name="channelState"> Информация о канале</param>
        /// <returns></returns>
        private TreeViewItem AddChannelToTheTree(ItemsControl parItem, ChannelInfo channelState)
        {
            try
            {
                // Builds a channel node: a fixed 25-unit row with green, red and grey circles, a
                // camera icon, a name and an address or channel-number line.
                System.Windows.Controls.TreeViewItem ti = new System.Windows.Controls.TreeViewItem();
                ti.AllowDrop = true;
                StackPanel sp = new StackPanel();
                sp.Height = 25;
                sp.Orientation = System.Windows.Controls.Orientation.Horizontal;

                Image imgtype = new Image();
                imgtype.Margin = new Thickness(10, 0, 2, 0);
                imgtype.Width = 16;
                imgtype.Height = 16;
                imgtype.Stretch = Stretch.Fill;
                imgtype.Source = new BitmapImage(new Uri("pack://application:,,,/Images/camera.png"));
                RenderOptions.SetBitmapScalingMode(imgtype, BitmapScalingMode.HighQuality);

                Label lb = new Label();
                lb.Margin = new Thickness(0, 0, 10, 0);
                lb.Content = channelState.Name;
                
                // This TextBlock is the name shown at index 4 and later rewritten by
                // UpdateChannels.
                TextBlock tb = new TextBlock();
                tb.Margin = new Thickness(10,0,10,0);
                tb.VerticalAlignment = VerticalAlignment.Center;
                tb.Text = channelState.Name;

                // The grey circle starts hidden and is shown only for a channel in the unknown
                // state.
                Image img = new Image();
                img.Margin = new Thickness(5, 0, 2, 0);
                img.Width = 16;
                img.Height = 16;
                img.Stretch = Stretch.Fill;
                img.Source = new BitmapImage(new Uri("pack://application:,,,/Images/circle_grey.png"));
                img.Visibility = Visibility.Hidden;
                RenderOptions.SetBitmapScalingMode(img, BitmapScalingMode.HighQuality);

                // Green starts visible, the default for a known channel without errors.
                Image img1 = new Image();
                img1.Margin = new Thickness(5, 0, 2, 0);
                img1.Width = 16;
                img1.Height = 16;
                img1.Stretch = Stretch.Fill;
                img1.Source = new BitmapImage(new Uri("pack://application:,,,/Images/circle_green.png"));
                RenderOptions.SetBitmapScalingMode(img1, BitmapScalingMode.HighQuality);

                // The red circle starts hidden; the state checks below show it for a channel with
                // errors.
                Image img2 = new Image();
                img2.Margin = new Thickness(5, 0, 2, 0);
                img2.Width = 16;
                img2.Height = 16;
                img2.Stretch = Stretch.Fill;
                img2.Source = new BitmapImage(new Uri("pack://application:,,,/Images/circle_red.png"));
                img2.Visibility = Visibility.Hidden;
                RenderOptions.SetBitmapScalingMode(img2, BitmapScalingMode.HighQuality);

                TextBlock lbIp = new TextBlock();
                lbIp.FontSize = 10;
                lbIp.Foreground = System.Windows.Media.Brushes.DarkGreen;
                lbIp.Margin = new Thickness(5, 0, 2, 0);
                lbIp.VerticalAlignment = VerticalAlignment.Center;

                // A channel under a Dvr shows the localized prefix followed by its channel number,
                // for example the prefix plus 3. Under a server it shows its Ip. UpdateChannels
                // later writes ch.Ip into index 5 for both kinds.
                if (parItem.Tag is DvrInfo)
                {
                    lbIp.Text = Localization.Strings.McMonitorClient.ObserveControl.ChanNum + channelState.ChannelNum;
                }
                else
                {
                    lbIp.Text = channelState.Ip; 
                }

                // Channel header order differs from the server: green at 0, red at 1, grey at 2.
                // Name is a TextBlock at 4, which UpdateChannels casts to TextBlock.
                sp.Children.Add(img1);
                sp.Children.Add(img2);
                sp.Children.Add(img);
                sp.Children.Add(imgtype);
                sp.Children.Add(tb);
                sp.Children.Add(lbIp);

                // Unknown state shows only the grey circle; it does not touch the parent's icon.
                if (channelState.IsUnknownState)
                {
                    sp.Children[0].Visibility = Visibility.Hidden;
                    sp.Children[1].Visibility = Visibility.Hidden;
                    sp.Children[2].Visibility = Visibility.Visible;
                }
                else if (channelState.HasErrors)
                {
                    // Red at index 1 for an erroring channel, unless the Dvr case just below turns
                    // it back to green.
                    sp.Children[0].Visibility = Visibility.Hidden;
                    sp.Children[1].Visibility = Visibility.Visible;
                    sp.Children[2].Visibility = Visibility.Hidden;

                    // A recorder channel whose real-time function is in Error and whose archive is
                    // not OK is drawn green despite HasErrors.
                    if (channelState.IsDvrChannel && 
                        channelState.GetFuncState(ChFuncTypes.RTMainVideo) == ChFuncStates.Error &&
                        !channelState.IsFuncOk(ChFuncTypes.ArchiveVideo))
                    {
                        sp.Children[0].Visibility = Visibility.Visible;
                        sp.Children[1].Visibility = Visibility.Hidden;
                        sp.Children[2].Visibility = Visibility.Hidden;
                    }
                    /*
                    Перекрашивает иконку в ошибку всего сервера
                    */
                    TreeViewItem parentTreeView = (TreeViewItem)parItem; //Dvr или сервер на который добавили канал;
                    // The cast assumes parItem is a TreeViewItem, which holds for both callers'
                    // server and Dvr nodes; any other parent throws into the catch.
                    StackPanel parentTreeStackPanel = (StackPanel)parentTreeView.Header;
                    // Adding an erroneous channel under a server turns the server's middle circle
                    // on, which is yellow for a server header.
                    if (parentTreeView.Tag is VideoServerState)
                    {
                        parentTreeStackPanel.Children[0].Visibility = Visibility.Hidden;
                        parentTreeStackPanel.Children[1].Visibility = Visibility.Visible;
                        parentTreeStackPanel.Children[2].Visibility = Visibility.Hidden;
                    }

                    // For a recorder parent only a real-time error switches it to index 1, which
                    // is red in the recorder header; otherwise it goes to index 0, green.
                    if (parentTreeView.Tag is DvrInfo)
                    {
                        if(channelState.IsFuncError(ChFuncTypes.RTMainVideo))
                        {
                            parentTreeStackPanel.Children[0].Visibility = Visibility.Hidden;
                            parentTreeStackPanel.Children[1].Visibility = Visibility.Visible;
                            parentTreeStackPanel.Children[2].Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            parentTreeStackPanel.Children[0].Visibility = Visibility.Visible;
                            parentTreeStackPanel.Children[1].Visibility = Visibility.Hidden;
                            parentTreeStackPanel.Children[2].Visibility = Visibility.Hidden;
                        }
                    }
                    // The circles were already changed in place on the live header panel;
                    // assigning the same panel back does not rebuild it.
                    parentTreeView.Header = parentTreeStackPanel;
                }
                else
                {
                    // A healthy channel leaves a server parent's circles as they are; only a Dvr
                    // parent is recolored, in the branch below.
                    TreeViewItem parentTreeView = (TreeViewItem)parItem; //Dvr или сервер на который добавили канал;
                    StackPanel parentTreeStackPanel = (StackPanel)parentTreeView.Header;
                    // A healthy channel resets a recorder parent to green even if an earlier
                    // sibling had set it otherwise; the last added channel decides.
                    if (parentTreeView.Tag is DvrInfo)
                    {
                        parentTreeStackPanel.Children[0].Visibility = Visibility.Visible;
                        parentTreeStackPanel.Children[1].Visibility = Visibility.Hidden;
                        parentTreeStackPanel.Children[2].Visibility = Visibility.Hidden;
                    }
                    
                }
                               

                ti.Header = sp;
                ti.Tag = channelState;

                // Channels are always appended, while AddDvrToTheTree inserts after the leading
                // run of Dvr nodes, so under a server the Dvr nodes stay ahead of the channels.
                parItem.Items.Add(ti);
                // Every channel added expands its parent, so a node the user collapsed reopens
                // when a new channel arrives under it.
                if (parItem is TreeViewItem)
                    (parItem as TreeViewItem).IsExpanded = true;

                return ti;
            }
            catch (Exception ex)
            {
                ErrorHandler.HandleException(ex, "Ошибка при добавлении элемента канала в дерево");
                return null;
            }
        }


        /// <summary>
        /// Добавить в дерево Dvr
        /// </summary>
        /// <param name="parItem">Элемент дерева(внутреннее устройство или сервер)</param>
        /// <param name="dvrState"> Информация о внутреннем устройстве</param>
        /// <returns></returns>
        private TreeViewItem AddDvrToTheTree(ItemsControl parItem, DvrInfo dvrState)
        {
            try
            {
                // Builds a Dvr node with green, red and grey circles, a Dvr icon, a name label and
                // the full DvrUrl text.
                System.Windows.Controls.TreeViewItem ti = new System.Windows.Controls.TreeViewItem();
                ti.AllowDrop = true;
                StackPanel sp = new StackPanel();
                sp.Orientation = System.Windows.Controls.Orientation.Horizontal;

                Image imgtype = new Image();
                imgtype.Margin = new Thickness(5, 0, 2, 0);
                imgtype.Width = 16;
                imgtype.Height = 16;
                imgtype.Stretch = Stretch.Fill; 
                imgtype.Source = new BitmapImage(new Uri("pack://application:,,,/Images/dvr.png"));
                imgtype.Visibility = Visibility.Visible;
                RenderOptions.SetBitmapScalingMode(imgtype, BitmapScalingMode.HighQuality);

                Label lb = new Label();

                Image img = new Image();
                img.Margin = new Thickness(5, 0, 2, 0);
                img.Width = 16;
                img.Height = 16;
                img.Stretch = Stretch.Fill;
                // The grey circle is index 2 in the Dvr header. UpdateDVRs hides it the first time
                // the Dvr is matched on a later pass.
                img.Source = new BitmapImage(new Uri("pack://application:,,,/Images/circle_grey.png"));
                
                RenderOptions.SetBitmapScalingMode(img, BitmapScalingMode.HighQuality);


                Image img1 = new Image();
                img1.Margin = new Thickness(5, 0, 2, 0);
                img1.Width = 16;
                img1.Height = 16;
                img1.Stretch = Stretch.Fill; 
                img1.Source = new BitmapImage(new Uri("pack://application:,,,/Images/circle_green.png"));
                img1.Visibility = Visibility.Hidden;
                RenderOptions.SetBitmapScalingMode(img1, BitmapScalingMode.HighQuality);

                Image img3 = new Image();
                img3.Margin = new Thickness(5, 0, 2, 0);
                img3.Width = 16;
                img3.Height = 16;
                img3.Stretch = Stretch.Fill; 
                img3.Source = new BitmapImage(new Uri("pack://application:,,,/Images/circle_red.png"));
                img3.Visibility = Visibility.Hidden;
                RenderOptions.SetBitmapScalingMode(img3, BitmapScalingMode.HighQuality);

                TextBlock lbIp = new TextBlock();
                lbIp.FontSize = 10;
                lbIp.Foreground = System.Windows.Media.Brushes.DarkGreen;
                lbIp.Margin = new Thickness(5, 0, 2, 0);
                lbIp.VerticalAlignment = VerticalAlignment.Center;

                // Recorder header order: green, red, grey circles at 0..2. Grey starts visible so
                // a recorder with no channels yet shows grey.
                sp.Children.Add(img1);
                sp.Children.Add(img3);
                sp.Children.Add(img);
                sp.Children.Add(imgtype);
                sp.Children.Add(lb);
                sp.Children.Add(lbIp);
                ti.Header = sp;
                ti.Tag = dvrState;

                // здесь добавляем устройство просто перед всеми остальными устройствами
                int serverCounter = 0;
                // Same leading-run count as for servers, but for Dvr nodes. For example, with
                // children [dvr, channel, channel] the new Dvr goes to index 1, ahead of the
                // channels.
                for (int i = 0; i < parItem.Items.Count; ++i)
                {
                    TreeViewItem tmp = (TreeViewItem)parItem.Items[i];
                    if (tmp.Tag is DvrInfo)
                    {
                        ++serverCounter;
                    }
                    else
                    {
                        break;
                    }
                }

                lb.Content = dvrState.Name;
                // Unlike the server, the recorder URL is shown as is, without stripping a prefix.
                lbIp.Text = dvrState.DvrUrl;

                // Unlike AddChannelToTheTree, the Dvr's header colors are not influenced by any
                // channel here; it stays grey until matched.
                parItem.Items.Insert(serverCounter, ti);
                if (parItem is TreeViewItem)
                    (parItem as TreeViewItem).IsExpanded = true;

                return ti;

            }
            catch (Exception ex)
            {
                // The same reporting and null return as AddServerToTheTree; UpdateDVRs ignores the
                // returned node.
                ErrorHandler.HandleException(ex, "Ошибка при добавлении элемента сервера в дерево");
                return null;
            }


        }

        #endregion

        #region Update Data

        /// <summary>
        /// Обновить информацию выделенного элемента дерева 
        /// </summary>
        private void UpdateItem(ItemsControl itc)
        {
            try
            {
                // A null item passes the cast and skips everything below. A non-TreeViewItem
                // throws into the catch.
                TreeViewItem tvi = (TreeViewItem)itc;
                #region Section: Обработка выделения


                if (tvi != null)
                {
                    if (tvi.Tag is VideoServerState)
                    {

                        // The server panel is reset before filling, so fields this state lacks
                        // show defaults rather than the previous selection's values.
                        this.SetToDefaultServerData();
                        VideoServerState vss = (VideoServerState)tvi.Tag;
                        if (vss.ServerInformation != null)
                        {
                            // The address is passed separately because UpdateServerData shows it
                            // beside the port in labelURL.
                            this.UpdateServerData(vss.ServerInformation, vss.ServerIp);
                        }
                    }

                    if (tvi.Tag is DvrInfo)
                    {
                        /***обновление информации о ВРИ(в виде сервера) **/
                        this.SetToDefaultChannelData();
                        // A recorder's parent is assumed to be a server item; a recorder placed
                        // elsewhere would fail this cast into the catch.
                        VideoServerState vsSt = (VideoServerState)((TreeViewItem)tvi.Parent).Tag;
                        if (vsSt.ServerInformation != null)
                        {
                            UpdateServerData(vsSt.ServerInformation, vsSt.ServerIp);
                        }
                        /***Обновление информации о внутреннем устройстве**/
                        DvrInfo dvrSt = tvi.Tag as DvrInfo;
                        // Runs after UpdateServerData, so UpdateDvrData's choice about the Dvr
                        // disk list wins over the hide done in UpdateServerData.
                        this.UpdateDvrData(dvrSt);

                    }

                    if (tvi.Tag is ChannelInfo)
                    {
                        /***обновление информации о канале **/
                        TreeViewItem tviParent = (TreeViewItem)(tvi.Parent);
                        // A channel sits under a server directly or under a recorder, whose parent
                        // is the server.
                        VideoServerState vsSt = null;
                        if (tviParent.Tag is VideoServerState)
                        {
                            vsSt = (VideoServerState)tviParent.Tag;
                        }
                        else
                        {
                            vsSt = (VideoServerState)((TreeViewItem)tviParent.Parent).Tag;
                        }
                        ChannelInfo chSt = (ChannelInfo)tvi.Tag;
                        if (vsSt.ServerInformation != null)
                        {
                            this.UpdateServerData(vsSt.ServerInformation, vsSt.ServerIp);
                        }
                        // Server data is written first and channel data after; UpdateChannelData
                        // ends by hiding the Dvr disk list.
                        this.UpdateChannelData(chSt);
                    }
                }
                #endregion
            }
            catch (Exception e)
            {
                ErrorHandler.HandleException(e, "Ошибка при обновлении выделенного элеиента дерева");
            }
        }


        /// <summary>
        /// Обновить информацию о сервере на правой панели
        /// </summary>
        /// <param name="serverInfo"></param>
        /// <param name="serverIp"></param>
        private void UpdateServerData(ServerInfoEx serverInfo, string serverIp)
        {
            try
            {
                // The Dvr disk list is hidden for any server-level display; only UpdateDvrData
                // shows it again.
                dvrHdd.Visibility = Visibility.Hidden;
                labelURL.Content = serverInfo.ServerName + " (" + serverIp + ":" + serverInfo.ServerPort + ")";
                PerformanceServerInfo perfInfo = serverInfo.PerformServerInfo;
                // Availability is both the "available" label text and its color; a missing
                // performance block counts as unavailable.
                if (perfInfo != null && perfInfo.IsAvailable)
                {
                    labelServAv.Foreground = Brushes.Black;
                    labelAvailable.Foreground = Brushes.Black;
                    labelAvailable.Content = Localization.Strings.McMonitorClient.ObserveControl.LabelAvailableYes;
                }
                else
                {
                    labelServAv.Foreground = Brushes.Red;
                    labelAvailable.Foreground = Brushes.Red;
                    labelAvailable.Content = Localization.Strings.McMonitorClient.ObserveControl.LabelAvailableNo;
                }
                // All metric labels are reset to black first. The alarm checks near the end turn
                // individual ones red, so this reset must come before them.
                labelCPUlb.Foreground = Brushes.Black;
                labelCPU.Foreground = Brushes.Black;

                labelRAMlb.Foreground = Brushes.Black;
                labelRAM.Foreground = Brushes.Black;

                labelNtwlb.Foreground = Brushes.Black;
                labelNtw.Foreground = Brushes.Black;

                labelTestHddLb.Foreground = Brushes.Black;
                labelTestHdd.Foreground = Brushes.Black;


                // The five ServerStates checks are separate ifs. A state outside those five leaves
                // labelState with whatever text it already had.
                if (serverInfo != null)
                {
                    if (serverInfo.ServerState == ServerStates.Started) 
                    {
                        labelState.Content = Localization.Strings.McMonitorClient.ObserveControl.ActiveState;
                    }
                    if (serverInfo.ServerState == ServerStates.DatabaseError)
                    {
                        labelState.Content = Localization.Strings.McMonitorClient.ObserveControl.ErrorArchive;
                    }
                    if (serverInfo.ServerState == ServerStates.Locked)
                    {
                        labelState.Content = Localization.Strings.McMonitorClient.ObserveControl.BlockState;
                    }
                    if (serverInfo.ServerState == ServerStates.Failed)
                    {
                        labelState.Content = Localization.Strings.McMonitorClient.ObserveControl.NoLicense;
                    }
                    if (serverInfo.ServerState == ServerStates.Stopped)
                    {
                        labelState.Content = Localization.Strings.McMonitorClient.ObserveControl.UnknownState;
                    }
                }
                else
                {
                    labelState.Content = Localization.Strings.McMonitorClient.ObserveControl.UnknownState;
                }

                // The archive load is only judged for an available server; otherwise a dash is
                // shown in black.
                if (perfInfo != null && perfInfo.IsAvailable)
                {
                    if (serverInfo.SubSystemStates.ArchiveOverload)
                    {
                        labelLoadAnArch.Foreground = Brushes.Red;
                        labelLoadArch.Foreground = Brushes.Red;
                        labelLoadArch.Content = Localization.Strings.McMonitorClient.ObserveControl.HighLoad;
                    }
                    else
                    {
                        labelLoadAnArch.Foreground = Brushes.Black;
                        labelLoadArch.Foreground = Brushes.Black;
                        labelLoadArch.Content = Localization.Strings.McMonitorClient.ObserveControl.NormalLoad;
                    }
                }
                else
                {
                    labelLoadAnArch.Foreground = Brushes.Black;
                    labelLoadArch.Foreground = Brushes.Black;
                    labelLoadArch.Content = "-";
                }

                if ( serverInfo != null && perfInfo != null)
                {
                    // AvgCPU is shown as is with a percent sign, for example 37 gives "37%".
                    labelCPU.Content = perfInfo.AvgCPU.ToString() + "%";
                    // Bytes to megabytes by integer division, e.g. 8589934592 bytes gives 8192. A
                    // zero total would make the next line divide by zero.
                    int totalRAM = (Convert.ToInt32(Convert.ToDouble(serverInfo.TotalRamBytes / 1024 / 1024)));
                    // CurrentRAM is in megabytes; e.g. 2048 of 8192 gives 25.
                    int procentRAM = Convert.ToInt32((Convert.ToDouble(perfInfo.CurrentRAM) / totalRAM) * 100);

                    // For example, 25 percent of 2048 megabytes shows "25% (2048 " followed by the
                    // localized megabyte unit and ")".
                    labelRAM.Content = procentRAM + "% (" + perfInfo.CurrentRAM.ToString() + " " + Localization.Strings.McMonitorClient.ObserveControl.Mb + ")";


                    labelNtw.Content = perfInfo.NetworkLoad.ToString() + "%"; 
					
					
			// Clearing first means every pass rebuilds the list. The Tag match below can then only
			// find a row added earlier in this same pass for an adapter with the same name, and it
			// overwrites that row.
			if (serverInfo.PerformServerInfo.NtwAdaptersList != null)
                    {
						lstbNtwLoad.Items.Clear();
                        foreach (NtwAdapterInfo t in serverInfo.PerformServerInfo.NtwAdaptersList)
                        {
							string name = t.Name;
							// Adapters whose name contains "isatap" are left out of the list.
							if(name.Contains("isatap")){
								continue;
							}
							bool find = false;
                            double d = t.Load;
							string loadStr = d.ToString() + "%";
                            // Pads the load text so names line up: "5%" (length 2) gets 7 spaces,
                            // "50%" gets 4, "100%" gets 3, "12.5%" gets 2.
                            int len = 7 - loadStr.Length;
							// A computed 5, as for "5%", becomes 7, and a computed 3, as for
							// "100%", becomes 4, so "100%" gets four spaces of padding.
							if(len == 5){
								len = 7;
							}
							else if(len == 3){
								 len = 4;
							}

                            for (int i = 0; i < len; ++i)
                            {
								loadStr +=	 " ";
                            }
							len = loadStr.Length;
							// For example, "50%" padded to "50%    " followed by one space and the
							// adapter name.
							string tmpStr = string.Format("{0} {1}", loadStr, name);
                            foreach (ListBoxItem li in lstbNtwLoad.Items)
                            {
                                // Existing list rows are matched by adapter name in Tag so rows
                                // update in place instead of being rebuilt.
                                if(li.Tag as string == name)
                                {
                                    li.Content = tmpStr;
                                    // An alarmed adapter's row is red; every other row is black.
                                    if (t.IsAlarm)
                                    {
                                        li.Foreground = Brushes.Red;
                                    }
                                    else
                                    {
                                        li.Foreground = Brushes.Black;
                                    }
                                    find = true;
                                }
                            }
                            if (!find)
                            {
                                ListBoxItem newLi = new ListBoxItem();
                                newLi.Tag = name;
                                newLi.Content = tmpStr;
                                if (t.IsAlarm)
                                {
                                    newLi.Foreground = Brushes.Red;
                                }
                                else
                                {
                                    newLi.Foreground = Brushes.Black;
                                }
                                lstbNtwLoad.Items.Add(newLi);
                            }
                        }
                    }
                    else
                    {
                        lstbNtwLoad.Items.Clear();
                        ListBoxItem newLi = new ListBoxItem();
                        newLi.Content = Localization.Strings.McMonitorClient.ObserveControl.NoData;
                        lstbNtwLoad.Items.Add(newLi);
                    }

                    if(serverInfo.HardDrivesSMART != null)
                    {
                        bool correct = true;
                        bool notNull = false;
                        List<ListBoxItem> tmp;
                        foreach (DriveHardwareSmartInfo dhwinfo in serverInfo.HardDrivesSMART)
                        {
                            // The default text is DontWork. It stays that way when SMART is
                            // enabled and the drive is not correct.
                            string work = Localization.Strings.McMonitorClient.ObserveControl.DontWork;
                            if (dhwinfo.IsSMARTEnabled)
                            {
                                notNull = true;
                                if(dhwinfo.IsDriveCorrect == true)
                                {
                                    work = Localization.Strings.McMonitorClient.ObserveControl.Work;
                                }
                                else
                                {
                                    correct = false;
                                    // One incorrect drive turns the disk test caption red. The
                                    // caption was reset to black near the top of this method.
                                    labelTestHddLb.Foreground = Brushes.Red;
                                }
                            }
                            else
                            {
                                work = Localization.Strings.McMonitorClient.ObserveControl.SmartDisabled;
                            }
                            // Row text is the mount point, " : " and the status text; the mount
                            // point alone is kept in Tag for matching.
                            string tmpStr1 = dhwinfo.RelatedHardDiskPartitionsMounPoint + " : " + work;
                            bool find = false;
                            // The placeholder row is detected by reference comparison with the
                            // localized string object, not by text.
                            if (lstbTestHdd.Items.Count == 1 && (lstbTestHdd.Items[0] as ListBoxItem).Content == (object)Localization.Strings.McMonitorClient.ObserveControl.NoData)
                            {
                                lstbTestHdd.Items.Clear();
                            }
                            // This list is not cleared on each pass, so rows are matched by the
                            // mount point in Tag, and only their text and color change across
                            // passes.
                            foreach (ListBoxItem li in lstbTestHdd.Items)
                            {
                                if(li.Tag as string == dhwinfo.RelatedHardDiskPartitionsMounPoint)
                                {
                                    li.Content = tmpStr1;
                                    // Color follows the text: only DontWork is red, while the
                                    // SmartDisabled text stays black.
                                    if (work == Localization.Strings.McMonitorClient.ObserveControl.DontWork)
                                    {
                                        li.Foreground = Brushes.Red;
                                    }
                                    else
                                    {
                                        li.Foreground = Brushes.Black;
                                    }
                                    find = true;
                                }
                            }
                            if (!find)
                            {
                                ListBoxItem newLi = new ListBoxItem();
                                newLi.Tag = dhwinfo.RelatedHardDiskPartitionsMounPoint;
                                newLi.Content = tmpStr1;
                                if (work == Localization.Strings.McMonitorClient.ObserveControl.DontWork)
                                {
                                    newLi.Foreground = Brushes.Red;
                                }
                                else
                                {
                                    newLi.Foreground = Brushes.Black;
                                }
                                lstbTestHdd.Items.Add(newLi);
                            }
                        }
                        // Rows whose mount point no longer appears in the SMART list are collected
                        // first, then removed, since the collection cannot change during
                        // enumeration.
                        tmp = new List<ListBoxItem>();
                        foreach (ListBoxItem li in lstbTestHdd.Items)
                        {
                            bool find = false;
                            foreach (DriveHardwareSmartInfo dhwinfo in serverInfo.HardDrivesSMART)
                            {
                                if (li.Tag as string == dhwinfo.RelatedHardDiskPartitionsMounPoint)
                                {
                                    find = true;
                                    break;
                                }
                            }
                            if (!find)
                            {
                                tmp.Add(li);
                            }
                        }
                        foreach (ListBoxItem li in tmp)
                        {
                            lstbTestHdd.Items.Remove(li);
                        }
                        // notNull is set when any drive has SMART enabled, correct is cleared when
                        // such a drive is not correct.
                        if (notNull)
                        {
                            if (correct)
                            {
                                labelTestHdd.Content = Localization.Strings.McMonitorClient.ObserveControl.Work;
                            }
                            else
                            {
                                labelTestHdd.Content = Localization.Strings.McMonitorClient.ObserveControl.DontWork;
                            }
                        }
                        else
                        {
                            labelTestHdd.Content = Localization.Strings.McMonitorClient.ObserveControl.SmartDisabled;
                        }
                    }
                    else
                    {
                        // A null SMART list replaces all rows with a single NoData row; that row
                        // is cleared again once drive data arrives.
                        lstbTestHdd.Items.Clear();
                        ListBoxItem newLi = new ListBoxItem();
                        newLi.Content = Localization.Strings.McMonitorClient.ObserveControl.NoData;
                        lstbTestHdd.Items.Add(newLi);
                    }


                    // These checks come after the resets above, so only the metrics in alarm end
                    // up red.
                    if (perfInfo.IsCPUAlarm)
                    {
                        labelCPUlb.Foreground = Brushes.Red;
                        labelCPU.Foreground = Brushes.Red;
                    }
                    if (perfInfo.IsRAMAlarm)
                    {
                        labelRAMlb.Foreground = Brushes.Red;
                        labelRAM.Foreground = Brushes.Red;
                    }
                    if (perfInfo.IsNtwAlarm)
                    {
                        labelNtwlb.Foreground = Brushes.Red;
                        labelNtw.Foreground = Brushes.Red;
                    }
                }
                else
                {
                    // Without performance data, CPU and RAM show "-" while the network figure
                    // shows "0%".
                    labelCPU.Content = "-";
                    labelRAM.Content = "-";
                    labelNtw.Content = "0%";
                    lstbNtwLoad.Items.Clear();
                    ListBoxItem newLi = new ListBoxItem();
                    newLi.Content = Localization.Strings.McMonitorClient.ObserveControl.NoData;
                    lstbNtwLoad.Items.Add(newLi);
                    lstbTestHdd.Items.Clear();
                    newLi = new ListBoxItem();
                    newLi.Content = Localization.Strings.McMonitorClient.ObserveControl.NoData;
                    lstbTestHdd.Items.Add(newLi);
                }
            }
            catch (Exception e)
            {
                ErrorHandler.HandleException(e, "Ошибка в функции обновления данных отображения для сервера");
            }
        }

        /// <summary>
        /// Обновление информации выделенного канала на панели состояния
        /// </summary>
        /// <param name="channelState"></param>
        private void UpdateChannelData(ChannelInfo channelState)
        {
            try
            {
                // The caption is given a fixed width of 50 here; UpdateDvrData sets 90 or 120 for
                // its own captions.
                tbChLb.Text = Localization.Strings.McMonitorClient.ObserveControl.tbChLb + " ";
                tbChLb.Width = 50;
                if (channelState.IsDvrChannel)
                {
                    tbChName.Text = channelState.Name + "  (" + channelState.Ip + " " + Localization.Strings.McMonitorClient.ObserveControl.ChanNum+ channelState.ChannelNum + ")";
                }
                else
                {
                    tbChName.Text = channelState.Name + "  (" + channelState.Ip + ")";
                }

                // Real-time video has no off state here: anything other than an error shows Work
                // in black.
                if (channelState.IsFuncError(ChFuncTypes.RTMainVideo))
                {
                    labelRTLb.Foreground = Brushes.Red;
                    labelRTAv.Foreground = Brushes.Red;
                    labelRTAv.Content = Localization.Strings.McMonitorClient.ObserveControl.DontWork;
                }
                else
                {
                    labelRTAv.Foreground = Brushes.Black;
                    labelRTLb.Foreground = Brushes.Black;
                    labelRTAv.Content = Localization.Strings.McMonitorClient.ObserveControl.Work;
                }

                // Off is tested before error, so a function reported as switched off is shown in
                // black with the off text.
                if (channelState.IsFuncOff(ChFuncTypes.RTSound))
                {
                    labelSoundLb.Foreground = Brushes.Black;
                    labelSoundAv.Foreground = Brushes.Black;
                    labelSoundAv.Content = Localization.Strings.McMonitorClient.ObserveControl.FuncSwitchedOff;
                }
                else if (channelState.IsFuncError(ChFuncTypes.RTSound))
                {
                    labelSoundLb.Foreground = Brushes.Red;
                    labelSoundAv.Foreground = Brushes.Red;
                    labelSoundAv.Content = Localization.Strings.McMonitorClient.ObserveControl.DontWork;
                }
                else
                {
                    labelSoundLb.Foreground = Brushes.Black;
                    labelSoundAv.Foreground = Brushes.Black;
                    labelSoundAv.Content = Localization.Strings.McMonitorClient.ObserveControl.Work;
                }

                if (channelState.IsFuncOff(ChFuncTypes.ArchiveVideo))
                {
                    labelArchLb.Foreground = Brushes.Black;
                    labelArchAv.Foreground = Brushes.Black;
                    labelArchAv.Content = Localization.Strings.McMonitorClient.ObserveControl.ArchSwitchOff;
                }
                else if (channelState.IsFuncError(ChFuncTypes.ArchiveVideo))
                {
                    labelArchLb.Foreground = Brushes.Red;
                    labelArchAv.Foreground = Brushes.Red;
                    labelArchAv.Content = Localization.Strings.McMonitorClient.ObserveControl.DontWork;
                }
                else
                {
                    labelArchLb.Foreground = Brushes.Black;
                    labelArchAv.Foreground = Brushes.Black;

                    labelArchAv.Content = Localization.Strings.McMonitorClient.ObserveControl.Work;
                }

                // Unknown state overrides the function results above with the checking text, so
                // this block must stay after them.
                if (channelState.IsUnknownState)
                {
                    labelRTAv.Foreground = Brushes.Black;
                    labelRTLb.Foreground = Brushes.Black;
                    labelRTAv.Content = Localization.Strings.McMonitorClient.ObserveControl.IsCheckingNow;

                    labelArchLb.Foreground = Brushes.Black;
                    labelArchAv.Foreground = Brushes.Black;
                    labelArchAv.Content = Localization.Strings.McMonitorClient.ObserveControl.IsCheckingNow;

                    labelSoundLb.Foreground = Brushes.Black;
                    labelSoundAv.Foreground = Brushes.Black;
                    labelSoundAv.Content = Localization.Strings.McMonitorClient.ObserveControl.IsCheckingNow;
                }
                // The firmware block is shown only when the channel has DeviceCapabilities;
                // otherwise it is hidden and its text cleared.
                if(channelState.DeviceCapabilities != null)
                {
                    labelFirmwareAv.Foreground = Brushes.Black;
                    labelFirmwareLb.Foreground = Brushes.Black;
                    labelFirmwareAv.Content = channelState.DeviceCapabilities.FirmwareVersion;
                    deviceCapabilities.Visibility = Visibility.Visible;
                }
                else
                {
                    deviceCapabilities.Visibility = Visibility.Hidden;
                    labelFirmwareAv.Content = "";
                }
                
                // DrawIO runs for every channel selection and decides itself whether the I/O panel
                // is shown.
                DrawIO(channelState);
                // Recorder disks are only shown for a recorder selection; a channel hides them.
                dvrHdd.Visibility = Visibility.Hidden;
            }
            catch (Exception e)
            {
                ErrorHandler.HandleException(e, "Ошибка в функции обновления данных отображения для канала");
            }
        }

        private void UpdateDvrData(DvrInfo dvrSt)
        {
            try
            {
                // These are the fallbacks used when channelsStates is null or empty.
                string ip = dvrSt.DvrUrl;
                string name = dvrSt.Name;
                // This flag only picks which caption text and width are used below.
                bool isLocal = dvrSt.IsVideoServer;
                // Both readiness flags start true and can only drop to false, so one failing
                // channel is enough to clear either one.
                bool ArchiveReady = true;
                bool RealTimeReady = true;
                bool inaccessibleChannelFound = false;
                bool errorChannelFound = false;

                ChannelInfo inaccChFinded = null;

                if (dvrSt.channelsStates != null && dvrSt.channelsStates.Count > 0)
                {
                    // Name and address end up from the last channel enumerated, not from the
                    // recorder itself.
                    foreach (ChannelInfo chInfo in dvrSt.channelsStates.Values)
                    {
                        ip = chInfo.Ip;
                        name = chInfo.BrandName;
                        // The error tests use IsFuncError, so a switched-off function does not
                        // clear the readiness flags.
                        if (chInfo.IsFuncError(ChFuncTypes.ArchiveVideo))
                        {
                            ArchiveReady = false;
                        }
                        if (chInfo.IsFuncError(ChFuncTypes.RTMainVideo))
                        {
                            RealTimeReady = false;
                        }
                        if (chInfo.IsUnknownState)
                        {
                            inaccessibleChannelFound = true;
                        }
                        // Indexes FuncStatesByMon directly; a channel lacking the availability
                        // entry throws into the catch. The last unavailable channel is remembered
                        // for DrawIO.
                        if (chInfo.FuncStatesByMon[ChFuncTypes.IO] != ChFuncStates.Ok)
                        {
                            inaccChFinded = chInfo;
                            errorChannelFound = true;
                        }
                    }
                }

                /***Обновляем информацию о ДВР **/
                if (isLocal)
                {
                    // The caption width follows the chosen text: 90 for this caption, 120 for the
                    // other.
                    tbChLb.Text = Localization.Strings.McMonitorClient.ObserveControl.tbChLb3;
                    tbChLb.Width = 90;
                }
                else
                {
                    tbChLb.Text = Localization.Strings.McMonitorClient.ObserveControl.tbChLb2;
                    tbChLb.Width = 120;
                }

                tbChName.Text = name + " (" + ip + ")";

                // An empty address, e.g. a recorder with no channels keeping an empty DvrUrl,
                // shows dashes instead of function results.
                if (ip == String.Empty)
                {
                    //обнуление цвета
                    labelRTLb.Foreground = Brushes.Black;
                    labelRTAv.Foreground = Brushes.Black;
                    labelRTAv.Content = "-";

                    labelArchLb.Foreground = Brushes.Black;
                    labelArchAv.Foreground = Brushes.Black;
                    labelArchAv.Content = "-";
                }
                else
                {
                    // Real-time failure is shown in red with DontWork.
                    if (!RealTimeReady)
                    {
                        labelRTLb.Foreground = Brushes.Red;
                        labelRTAv.Foreground = Brushes.Red;
                        labelRTAv.Content = Localization.Strings.McMonitorClient.ObserveControl.DontWork;
                    }
                    else
                    {
                        labelRTAv.Foreground = Brushes.Black;
                        labelRTLb.Foreground = Brushes.Black;
                        labelRTAv.Content = Localization.Strings.McMonitorClient.ObserveControl.Work;
                    }

                    // An archive error is shown as NoData in black, not as a red DontWork like the
                    // real-time line.
                    if (!ArchiveReady)
                    {
                        labelArchLb.Foreground = Brushes.Black;
                        labelArchAv.Foreground = Brushes.Black;
                        labelArchAv.Content = Localization.Strings.McMonitorClient.ObserveControl.NoData;
                    }
                    else
                    {
                        labelArchLb.Foreground = Brushes.Black;
                        labelArchAv.Foreground = Brushes.Black;
                        labelArchAv.Content = Localization.Strings.McMonitorClient.ObserveControl.Work;
                    }
                }

                // DrawIO gets the last channel whose I/O state is not Ok. Because that state is
                // not Ok, DrawIO will show the I/O panel.
                if (errorChannelFound)
                {
                    DrawIO(inaccChFinded);
                }

                // The Dvr disk list is shown only when some channel's I/O state is not Ok.
                // Otherwise its visibility is left as it was.
                if (errorChannelFound == true) // Отображение жесткого диска регистратора при условии ошибки
                {
                    dvrHdd.Visibility = Visibility.Visible;
                    // Clearing before the loop means the Tag matching below only sees rows added
                    // earlier in this same pass.
                    lstbDvrHdd.Items.Clear();
                    // HddInfo must be non-null; each entry becomes one row.
                    foreach (DvrHddInfo hddInfo in dvrSt.HddInfo.Values)
                    {
                        string work = Localization.Strings.McMonitorClient.ObserveControl.DontWork;
                        // A status of 0 shows Work; any other value shows DontWork.
                        if (hddInfo.StatusDvrHardDisk == 0)
                        {
                            work = Localization.Strings.McMonitorClient.ObserveControl.Work;
                        }
                        // For example, the localized disk prefix, disk number 2, a space, the info
                        // text, then " : " and the status text.
                        string tmpStr1 = Localization.Strings.McMonitorClient.SettingsControl.DvrDisk + hddInfo.NmbDvrHardDisk + " " + hddInfo.InfoDvrHardDisk + " : " + work;
                        bool find = false;
                        // Here the placeholder is detected by text, unlike the server disk list.
                        if (lstbDvrHdd.Items.Count == 1 && (lstbDvrHdd.Items[0] as ListBoxItem).Content.ToString() == Localization.Strings.McMonitorClient.ObserveControl.NoData)
                        {
                            lstbDvrHdd.Items.Clear();
                        }
                        foreach (ListBoxItem li in lstbDvrHdd.Items)
                        {
                            // Rows are matched by disk number stored in Tag; a row with a non-int
                            // Tag would throw on the cast.
                            if ((int)li.Tag == hddInfo.NmbDvrHardDisk)
                            {
                                li.Content = tmpStr1;
                                if (work == Localization.Strings.McMonitorClient.ObserveControl.DontWork)
                                {
                                    li.Foreground = Brushes.Red;
                                }
                                else
                                {
                                    li.Foreground = Brushes.Black;
                                }
                                find = true;
                            }
                        }
                        if (!find)
                        {
                            ListBoxItem newLi = new ListBoxItem();
                            newLi.Tag = hddInfo.NmbDvrHardDisk;
                            newLi.Content = tmpStr1;
                            if (work == Localization.Strings.McMonitorClient.ObserveControl.DontWork)
                            {
                                newLi.Foreground = Brushes.Red;
                            }
                            else
                            {
                                newLi.Foreground = Brushes.Black;
                            }
                            lstbDvrHdd.Items.Add(newLi);
                        }
                    }
                }

                // Runs last, so an unknown-state channel overrides the real-time and archive lines
                // with the checking text. It also hides the I/O panel even if DrawIO just showed
                // it.
                if (inaccessibleChannelFound == true)
                {
                    labelRTAv.Foreground = Brushes.Black;
                    labelRTLb.Foreground = Brushes.Black;
                    labelRTAv.Content = Localization.Strings.McMonitorClient.ObserveControl.IsCheckingNow;

                    labelArchLb.Foreground = Brushes.Black;
                    labelArchAv.Foreground = Brushes.Black;
                    labelArchAv.Content = Localization.Strings.McMonitorClient.ObserveControl.IsCheckingNow;

                    IO.Visibility = Visibility.Hidden;

                }
            }
            catch (Exception e)
            {
                ErrorHandler.HandleException(e, "Ошибка в функции обновления данных отображения для канала");
            }
        }

        private void DrawIO(ChannelInfo channelState)
        {
            // The count only matters the first time the LEDs are created; later calls color
            // whatever Ellipses already exist.
            int ledCount = this.ledCnt;

            // Channels whose brand is "LTV" get 4 indicators instead of ledCnt.
            if (channelState.BrandName == "LTV")
            {
                ledCount = 4;
            }
            // The panel is shown only when the channel's I/O function state is not Ok. A missing
            // IO key throws into the caller's catch.
            if (channelState.FuncStatesByMon[ChFuncTypes.IO] != ChFuncStates.Ok)
            {
                this.IO.Visibility = Visibility.Visible;
                // The I/O panel starts with only its label; when that is all it holds, the LEDs
                // are created grey and no states are applied on this pass.
                if (this.IO.Children.Count == 1)
                {
                    // The number of LEDs is fixed at this first creation. A later channel with a
                    // different ledCount reuses the existing Ellipses instead of rebuilding them.
                    for (int i = 0; i < ledCount; ++i)
                    {
                        this.leds[i] = new System.Windows.Shapes.Ellipse();
                        this.leds[i].Width = 10;
                        this.leds[i].Height = 10;
                        if (i == 0)
                        {
                            // The first LED gets a 100-unit left offset and each one after it a
                            // 10-unit gap.
                            this.leds[i].Margin = new Thickness(100, 0, 0, 0);
                        }
                        else
                        {
                            this.leds[i].Margin = new Thickness(10, 0, 0, 0);
                        }
                        this.leds[i].Fill = System.Windows.Media.Brushes.Gray;
                        this.IO.Children.Add(this.leds[i]);
                    }
                    // Returning here leaves all new LEDs grey until the next call colors them.
                    return;
                }
                // Starts at -1 because the first child is the label, so the first Ellipse gets
                // index 0.
                int j = -1;
                foreach (UIElement c in IO.Children)
                {
                    Ellipse el = c as Ellipse;
                    // An Ellipse beyond the input list keeps its previous color. For example, with
                    // 8 LEDs and 4 inputs, only the first 4 are recolored.
                    if (el != null && j < channelState.IOInputStates.Count)
                    {
                        // An input state of 0 is green and any other value is red.
                        if (channelState.IOInputStates[j] == 0)
                        {
                            el.Fill = Brushes.Green;
                        }
                        else
                        {
                            el.Fill = Brushes.Red;
                        }
                    }
                    // j advances for every child, Ellipse or not, so it stays equal to the child's
                    // index minus one.
                    j++;
                }
            }
            else
            {
                // When the I/O state is Ok, the panel is only hidden; the LEDs and their colors
                // stay for the next time it is shown.
                this.IO.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Сброс всей информации о камере на панели состояия
        /// </summary>
        private void SetToDefaultChannelData()
        {
            try
            {
                // Only the name, real-time and archive fields are reset. Sound, firmware and I/O
                // keep their previous values until UpdateChannelData or DrawIO writes them.
                tbChName.Text = "-";

                labelRTAv.Content = "-";
                labelRTAv.Foreground = Brushes.Black;
                labelRTLb.Foreground = Brushes.Black;
                labelArchAv.Content = "-";
                labelArchLb.Foreground = Brushes.Black;
                labelArchAv.Foreground = Brushes.Black;
            }
            catch (Exception e)
            {
                ErrorHandler.HandleException(e, "Ошибка в функции сброса данных отображения для канала");
            }
        }

        /// <summary>
        /// Сброс информации о сервере или НВР
        /// </summary>
        private void SetToDefaultServerData()
        {
            try
            {
                // The availability and state labels fall back to the "not available" and
                // unknown-state texts.
                labelAvailable.Content = Localization.Strings.McMonitorClient.ObserveControl.LabelAvailableNo;
                labelState.Content = Localization.Strings.McMonitorClient.ObserveControl.UnknownState;

                labelCPU.Content = "-";
                labelRAM.Content = "-";
                labelLoadArch.Content = "-";
                // Both lists get a single NoData row. The disk code in UpdateServerData recognises
                // that row and clears it before adding drive rows.
                lstbNtwLoad.Items.Clear();
                ListBoxItem newLi = new ListBoxItem();
                newLi.Content = Localization.Strings.McMonitorClient.ObserveControl.NoData;
                lstbNtwLoad.Items.Add(newLi);
                lstbTestHdd.Items.Clear();
                newLi = new ListBoxItem();
                newLi.Content = Localization.Strings.McMonitorClient.ObserveControl.NoData;
                lstbTestHdd.Items.Add(newLi);
            }
            catch (Exception e)
            {
                ErrorHandler.HandleException(e, "Ошибка в функции сброса данных отображения для канала");
            }
        }

        #region search functions
        /// <summary>
        /// Depth-first search through generated containers; items not yet realized have no
        /// container and are skipped.
        /// </summary>
        private bool SetSelectedItem(ItemsControl parent, object child)
        {
            // A null parent stands for a container that was never generated; returning false lets
            // the caller try the next sibling.
            if (parent is null || child is null)
            {
                return false;
            }

            // ContainerFromItem finds a container only when child is a direct item of parent and
            // its container has been generated.
            TreeViewItem TreeVItem = parent.ItemContainerGenerator.ContainerFromItem(child) as TreeViewItem;
            if (TreeVItem != null)
            {
                TreeVItem.Focus();
                // The value of the assignment is returned, so a found container always yields
                // true.
                return (TreeVItem.IsSelected = true);
            }

            if (parent.Items.Count == 0)
            {
                return false;
            }

            // Each child's container is searched in turn; an ungenerated one comes back null and
            // is rejected by the check at the top.
            foreach (object subitem in parent.Items)
            {
                ItemsControl subItem = parent.ItemContainerGenerator.ContainerFromItem(subitem) as ItemsControl;
                if (SetSelectedItem(subItem, child))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Breadth-first walk applying the action to the given item and every descendant.
        /// </summary>
        void ApplyActionToAllTreeHierarchy(TreeViewItem parent, Action<TreeViewItem> itemAction)
        {
            // The root is acted on before the queue starts, and each child is acted on when it is
            // first reached, so every node gets the action exactly once.
            itemAction.Invoke(parent);

            Queue<TreeViewItem> childs = new Queue<TreeViewItem>();
            childs.Enqueue(parent);

            while (childs.Count > 0)
            {
                var queueInTime = childs.Dequeue();
                // Items holds the TreeViewItem objects themselves, so this walk reaches nodes
                // whose containers were never generated. The cast needs every child to be a
                // TreeViewItem.
                foreach (TreeViewItem child in queueInTime.Items)
                {
                    itemAction.Invoke(child);
                    childs.Enqueue(child);
                }
            }

        }

        #endregion

        #region Обработка потери соединения с сервером, подсчет количества пакетов без информации, уведомление о потере связи
        /// <summary>
        /// Counts consecutive null states from the monitor; any non-null state resets it to zero.
        /// </summary>
        private int keepNotAliveCount = 0;

        /// <summary>
        /// Новое состояние от монитора
        /// </summary>
        public void NewStateHandler(object sender, NewStateReceivedEventArgs args)
        {
            // The snapshot is captured in a local, so the queued lambda below uses this call's
            // state and not a later one.
            VideoSystemState state = args.SystemState;
            try
            {
                if (state != null)
                {
                    // Any non-null snapshot resets the miss count, so only an unbroken run of
                    // empty snapshots can reach the limit below.
                    keepNotAliveCount = 0;
                    // State arrives off the UI thread; tree changes are marshalled to the
                    // dispatcher because WPF controls may only be touched by their owner thread.
                    GUIcommon.BeginInvokeIfRequired(new Action(() =>
                    {
                        UpdateTree(state);
                    }));
                }
                else
                {
                    // Counted off the UI thread; only this handler reads or writes the count.
                    ++keepNotAliveCount;
                }

                // After exactly 120 consecutive empty states the user is told the server is gone
                // and the process exits with code 0. The check is equality, so it fires once per
                // run of misses.
                if (keepNotAliveCount == 120)
                {
                    GUIcommon.ShowInfo(this, Localization.Strings.McMonitorClient.ObserveControl.ServerDisconnect);
                    Environment.Exit(0);
                }

                // The selected item is refreshed on every call, even when no new state arrived, so
                // the right panel is redrawn from the Tags last stored in the tree.
                GUIcommon.BeginInvokeIfRequired(new Action(() =>
                {
                    // SelectedItem is read when the queued action runs on the dispatcher, so it
                    // follows the tree as UpdateTree left it.
                    this.UpdateItem((ItemsControl)(this.systemTree.SelectedItem));
                }));
                
            }
            catch (Exception e)
            {
                // Failures in this handler are reported and not rethrown, so the next snapshot
                // still reaches the handler.
                ErrorHandler.HandleException(e, String.Empty);
            }
        }
        #endregion

        #endregion
    }
}
