/*
 * Hosts the plugin's tabbed window for live plate events, the archive and the car catalog. The
 * constructor loads the configuration, connects the tabs' events to one another and registers
 * OnNewPlateCame for every channel with plate recognition; MainWindowClosed removes the same
 * handlers and registrations and saves the configuration. Each incoming plate event is moved to
 * the UI thread, paired with its channel and, when identified, with the first matching car, then
 * handed to the cache provider the archive tab also receives. Loaded runs the first data load
 * inside a wait dialog and only then starts updating tabs on selection changes.
 */
using Gardalor;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;
using AutoVPRSPlugin;
using AutoVPRSPlugin.Database;
using Strings = Localization.Strings.AutoVPRSPlugin;
using PlateRecognition.Client.Common;
using PlateRecognition.Common;
using PlateRecognition.Common.Database;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace PlateRecognition.Client.FileWindow
{
    public partial class MainWindow
    {
        /// <summary>
        /// Copied into both mini controls and used for the catalog tab's visibility once in the
        /// constructor; later changes do not reach them.
        /// </summary>
        public bool CanAccessEditingAnalystPluginsInClient { get; set; }

        /// <summary>
        /// A single id for all channel registrations; the same id is passed with a null handler on
        /// close.
        /// </summary>
        private readonly Guid _subscrId = Guid.NewGuid();
        /// <summary>
        /// Incoming events are matched to channels by id through this list.
        /// </summary>
        private readonly List<RawChannelInfo> _attachedChannelsInfo = new List<RawChannelInfo>();
        /// <summary>
        /// Shared with the archive tab in MainWindowLoaded, fed each new event record, and disposed
        /// on close.
        /// </summary>
        private readonly CacheProvider _cacheProvider = new CacheProvider(5);

        public MainWindow(bool canAccessEditingAnalystPluginsInClient)
        {
            PluginConfig.LoadConfig();
            InitializeComponent();

            Loaded         += MainWindowLoaded;
            Closed         += MainWindowClosed;

            CanAccessEditingAnalystPluginsInClient = canAccessEditingAnalystPluginsInClient;

            TabRealTime.MetaInfoControlMini.AddCarHandler  += metaInfoControl_AddCarHandler;
            TabRealTime.MetaInfoControlMini.EditCarHandler += metaInfoControl_EditCarHandler;

            TabArchive.MetaInfoControlMini.AddCarHandler += metaInfoControl_AddCarHandler;
            TabArchive.MetaInfoControlMini.EditCarHandler += metaInfoControl_EditCarHandler;

            TabArchive.MetaInfoControlMini.CanAccessEditingAnalystPluginsInClient  = CanAccessEditingAnalystPluginsInClient;
            TabRealTime.MetaInfoControlMini.CanAccessEditingAnalystPluginsInClient = CanAccessEditingAnalystPluginsInClient;

            CtTab.Visibility = CanAccessEditingAnalystPluginsInClient ? Visibility.Visible : Visibility.Hidden;

            // Deleting or applying a car in the catalog refreshes the car data shown on live
            // records; a group change also re-runs the archive filter.
            TabCatalog.BDelRecord.Click                  += TabRealTime.RefreshCarMetaDataOfLvRecords;
            TabCatalog.MetaInfoControl.BApply.Click      += TabRealTime.RefreshCarMetaDataOfLvRecords;

            TabCatalog.CatalogIsNotEnabled               += ChangeTabCatalogOnRealTime;

            TabCatalog.MetaInfoControl.GroupsChangedHandler += TabRealTime.RefreshCarMetaDataOfLvRecords;
            TabCatalog.MetaInfoControl.GroupsChangedHandler += TabArchive.FilterControl.ApplyFilterClick;

            // The handler is registered per channel under the window's subscription id.
            foreach (var channelInfo in PlateRecognitionCommon.ChannelsWithPlateRecognition)
            {
                _attachedChannelsInfo.Add(channelInfo);
                PlateRecognitionCommon.HostToolSet.SetEventsHandler(_subscrId, channelInfo.Id, OnNewPlateCame);
            }
        }

        /// <summary>
        /// Events of other types are dropped. Dispatcher.Invoke runs the body on the UI thread and
        /// blocks the calling thread until it finishes.
        /// </summary>
        public void OnNewPlateCame(Guid channel, RawEvent rawEvent, bool isAlarm)
        {
            if (!(rawEvent is AutoVPRSPlugin.PlateRecognizedEvent)) return;
            AutoVPRSPlugin.PlateRecognizedEvent plateEvent = rawEvent as AutoVPRSPlugin.PlateRecognizedEvent;
            Application.Current.Dispatcher.Invoke(SDKCommon.DefaultPluginDispatcherPriority, (Action)delegate
             {
                 LvMetaInfoEventRecord meta = null;
                 // An event from a channel not in the list produces no record and is not cached.
                 foreach (var channelInfo in _attachedChannelsInfo)
                 {
                     if (channelInfo.Id == channel)
                     {
                         meta = new LvMetaInfoEventRecord(channelInfo, plateEvent, isAlarm);
                     }
                 }

                 if (meta != null)
                 {
                     if (meta.PlateEvent.IsIdentified)
                     {
                         // GetCars is read after the plate-filtered CarsReInitialize call, and
                         // only its first entry is attached to the record.
                         DbClient.CarsReInitialize(new DbFilter() { PlateString = meta.CarPlateText }, 0, 0);

                         List<DbCar> cars = DbClient.GetCars();
                         if (cars.Count > 0)
                         {
                             meta.CarMetaData = cars[0];
                         }
                     }
                     _cacheProvider.AddNewCacheMember(meta);
                 }
             });
        }

        /// <summary>
        /// Undoes every subscription made in the constructor, then disposes the cache and saves the
        /// configuration last.
        /// </summary>
        private void MainWindowClosed(object sender, EventArgs e)
        {
            TabArchive.Archive_OnUnloaded();
            TabCatalog.Catalog_OnUnloaded();
            TabRealTime.EventsViewer_OnUnloaded();
            
            TabCatalog.MetaInfoControl.GroupsChangedHandler -= TabRealTime.RefreshCarMetaDataOfLvRecords;
            TabCatalog.MetaInfoControl.GroupsChangedHandler -= TabArchive.FilterControl.ApplyFilterClick;

            TabCatalog.CatalogIsNotEnabled               -= ChangeTabCatalogOnRealTime;

            TabCatalog.BDelRecord.Click                  -= TabRealTime.RefreshCarMetaDataOfLvRecords;
            TabCatalog.MetaInfoControl.BApply.Click      -= TabRealTime.RefreshCarMetaDataOfLvRecords;

            TabArchive.MetaInfoControlMini.AddCarHandler -= metaInfoControl_AddCarHandler;
            TabArchive.MetaInfoControlMini.EditCarHandler -= metaInfoControl_EditCarHandler;

            TabRealTime.MetaInfoControlMini.AddCarHandler -= metaInfoControl_AddCarHandler;
            TabRealTime.MetaInfoControlMini.EditCarHandler -= metaInfoControl_EditCarHandler;

            _cacheProvider.Dispose();

            foreach (var channelInfo in PlateRecognitionCommon.ChannelsWithPlateRecognition)
            {
                _attachedChannelsInfo.Remove(channelInfo);
                PlateRecognitionCommon.HostToolSet.SetEventsHandler(_subscrId, channelInfo.Id, null);
            }

            PluginConfig.SaveConfig();
        }

        /// <summary>
        /// Errors raised while creating or showing the wait dialog are logged and the window stays
        /// open.
        /// </summary>
        private void MainWindowLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var dlg = new WaitDialog(true);
                dlg.Initialize(new Action(() =>
                {
                    DbClient.GroupsReInitialize();

                    TabArchive.Initialize(_cacheProvider);

                    // The tab shown at start is updated once here, since the selection handler is
                    // not attached yet.
                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        ((IUpdateable)((TabItem)Tabs.SelectedItem).Content).Update();
                    }, SDKCommon.DefaultPluginDispatcherPriority);

                    // Attached only after the first load, so tab changes before then trigger no
                    // updates.
                    Tabs.SelectionChanged += TabsSelectionChanged;
                }));
                dlg.ShowDialog();
            }
            catch (Exception ex)
            {
                PlateRecognitionCommon.Logger.LogException(ex, string.Empty);
            }
        }

        private void TabsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from selectors inside the tabs' content, so only events
            // that add a TabItem are treated as tab switches.
            if (e.AddedItems == null || e.AddedItems.Count == 0 || !(e.AddedItems[0] is TabItem))
            {
                e.Handled = true;
                return;
            }
            if (Tabs.SelectedItem.Equals(ArchTab))
            {
                TabArchive.OnSetFocus();
            }
            // BeginInvoke defers the update until the current selection change has been processed.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                ((IUpdateable)((TabItem)Tabs.SelectedItem).Content).Update();
            }), SDKCommon.DefaultPluginDispatcherPriority);
        }

        /// <summary>
        /// The catalog tab is selected before the car is opened for editing.
        /// </summary>
        private void metaInfoControl_EditCarHandler(object sender, EditCarEventArgs args)
        {
            Tabs.SelectedValue = CtTab;
            TabCatalog.EditCar(args.CarId);
        }

        /// <summary>
        /// Called when the catalog reports it is not enabled: shows the error and returns to the
        /// live tab.
        /// </summary>
        private void ChangeTabCatalogOnRealTime()
        {
            MessageBox.Show(Strings.Catalog.ErrorCatalog);
            Tabs.SelectedValue = RtTab;
        }

        private void metaInfoControl_AddCarHandler(object sender, AddCarEventArgs args)
        {
            Tabs.SelectedValue = CtTab;
            TabCatalog.AddCar(args.SourcePlate);
        }

        /// <summary>
        /// Only isr is used: when it is null the selected tab stays unchanged.
        /// </summary>
        public void ShowInCatalog(Guid? isr, string plate)
        {
            if (isr != null)
            {
                Tabs.SelectedValue = CtTab;
                TabCatalog.EditCar(isr.Value);
            }
        }
    }
}
