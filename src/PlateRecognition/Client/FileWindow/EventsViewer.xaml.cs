/*
 * Shows recognized-plate events from every channel that has plate recognition and keeps a
 * real-time video viewer following the channel of the newest shown record. Each event is matched
 * to a car in the database by plate text. It is stored newest first in a buffer capped at the page
 * size. The bound list is rebuilt from that buffer using the cameras checked in a combo box.
 * Checking or unchecking a camera sets _isLocked, re-queries car data for the buffered events,
 * saves the selection and refilters. Unloading persists the selection and removes the per-channel
 * event handlers registered in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;
using AutoVPRSPlugin;
using AutoVPRSPlugin.Database;
using static AutoVPRSPlugin.PluginConfig;
using PlateRecognition.Client.Common;
using PlateRecognition.Common;
using PlateRecognition.Common.Database;

namespace PlateRecognition.Client.FileWindow
{
    public partial class EventsViewer : IUpdateable
    {
        #region types

        /// <summary>
        /// Combo entry that displays a channel's name and keeps the whole channel info, whose Id is
        /// used for filtering and playback.
        /// </summary>
        public class ComboBoxItem : ComboWithCheckBoxesItem
        {
            public RawChannelInfo ValueMember;

            public ComboBoxItem(RawChannelInfo info)
                : base(info.Name)
            {
                ValueMember = info;
            }
        }

        #endregion

        #region Private fields.

        /// <summary>
        /// Filtered view bound to LvRecords and rebuilt from _lvEventsBuffer; it also serves as the
        /// lock object around every rebuild.
        /// </summary>
        private readonly ObservableCollection<LvMetaInfoEventRecord> _lvEvents = new ObservableCollection<LvMetaInfoEventRecord>();
        /// <summary>
        /// Newest-first events from all attached channels, kept regardless of camera selection so
        /// that a selection change can refilter without losing events.
        /// </summary>
        private readonly ObservableCollection<LvMetaInfoEventRecord> _lvEventsBuffer = new ObservableCollection<LvMetaInfoEventRecord>(); 

        /// <summary>
        /// Identifies this viewer's handlers to SetEventsHandler; unloading passes the same id with
        /// a null handler for each channel.
        /// </summary>
        private readonly Guid _subscrId = Guid.NewGuid();
        /// <summary>
        /// Channel last passed to RtViewer.Play; SetLvRecord compares against it and calls Play
        /// only when the selected record comes from a different channel.
        /// </summary>
        private Guid _currentRealTimeId;
        private readonly List<RawChannelInfo> _attachedChannelsInfo = new List<RawChannelInfo>();

        /// <summary>
        /// Channel ids that received a handler, used at unload; a duplicate id makes Add throw,
        /// which the constructor's catch logs, leaving later channels unset.
        /// </summary>
        private readonly Dictionary<Guid, String> _channelsMap = new Dictionary<Guid, String>();

        /// <summary>
        /// Checked state of these items drives both FilterCheck and which channels NoFrame plays.
        /// </summary>
        private readonly ComboWithCheckBoxesItems<ComboBoxItem> _realTimeCameras = new ComboWithCheckBoxesItems<ComboBoxItem>(); 

        //ignores incoming events while records are being refreshed
        private bool _isLocked;

        #endregion

        #region Constructor

        public EventsViewer()
        {
            try
            {
                InitializeComponent();

                // A stored page size of 0 is treated as unset: 50 is used and written back into
                // the configuration.
                if (Config.ObserveConfig.RecordsPerPage == 0)
                {
                    PageSelector.RecordsPerPage = 50;
                    Config.ObserveConfig.RecordsPerPage = PageSelector.RecordsPerPage;
                }
                else
                {
                    PageSelector.RecordsPerPage = Config.ObserveConfig.RecordsPerPage; //One page
                }

                List<RawChannelInfo> channelsWithPlateRecognition = PlateRecognitionCommon.ChannelsWithPlateRecognition;
                
                //drop selected cameras that no longer have plate recognition
                List<RawChannelInfo> notChecked = new List<RawChannelInfo>();
                // This is the configuration's own list, so removing entries edits the saved
                // selection in place; removals are collected first because removing inside the
                // foreach over the same list would throw InvalidOperationException.
                List<RawChannelInfo> alarmCameras = Config.ObserveConfig.SelectedRealTimeVideoViewers;
                foreach (RawChannelInfo ai in alarmCameras)
                {
                    bool checkResult = false;
                    foreach (RawChannelInfo wi in channelsWithPlateRecognition)
                    {
                        if (wi.Id == ai.Id)
                        {
                            checkResult = true;
                        }
                    }
                    if (!checkResult)
                    {
                        notChecked.Add(ai);
                    }
                }
                foreach (RawChannelInfo ni in notChecked)
                {
                    alarmCameras.Remove(ni);
                }

                foreach (RawChannelInfo channelInfo in channelsWithPlateRecognition)
                {
                    _attachedChannelsInfo.Add(channelInfo);
                    _channelsMap.Add(channelInfo.Id, channelInfo.Name);
                    // Every plate-recognition channel is subscribed, even unchecked ones, so the
                    // buffer collects all events and filtering happens later.
                    PlateRecognitionCommon.HostToolSet.SetEventsHandler(_subscrId, channelInfo.Id, OnNewPlateCame);

                    var newItem = new ComboBoxItem(channelInfo);
                    _realTimeCameras.Add(newItem);

                    // With a saved selection, each matching channel is checked and played;
                    // otherwise every channel is played in turn. Example: channels A, B, C and no
                    // saved selection give Play(A), Play(B), Play(C) and leave _currentRealTimeId
                    // as C.
                    if (alarmCameras.Count != 0)
                    {
                        foreach (RawChannelInfo windowCamera in alarmCameras)
                        {
                            if (windowCamera.Id == newItem.ValueMember.Id)
                            {
                                newItem.IsSelected = true;
                                RtViewer.Play(newItem.ValueMember.Id);
                                _currentRealTimeId = newItem.ValueMember.Id;
                            }
                        }
                    }
                    else
                    {
                        RtViewer.Play(newItem.ValueMember.Id);
                        _currentRealTimeId = newItem.ValueMember.Id;
                    }
                }

                // Sources and handlers are attached only after the camera items are fully
                // populated.
                RealTimeCameras.ItemsSource = _realTimeCameras;

                LvRecords.ItemsSource = _lvEvents;
                PageSelector.RecordsPerPageChanged += RecordsPerPageChaned;
                RealTimeCameras.CheckBoxCheckedChanged += RefreshCarMetaDataOfLvRecords;
            }
            catch (Exception exception)
            {
                // Any failure during setup is logged and swallowed, leaving the viewer with
                // whatever channels were set up before it.
                PlateRecognitionCommon.Logger.LogException(exception, String.Empty);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Called for each subscribed channel. Events that are not PlateRecognizedEvent are
        /// ignored. Checking _isLocked here avoids queuing work on the dispatcher during a refresh.
        /// </summary>
        public void OnNewPlateCame(Guid channel, RawEvent rawEvent, bool isAlarm)
        {
            if (rawEvent as PlateRecognizedEvent == null)
            {
                return;
            }
            if (_isLocked)
            {
                return;
            }
            var plateEvent = rawEvent as PlateRecognizedEvent;
            // Dispatcher.Invoke runs the delegate synchronously on the UI thread, so the bound
            // collections and controls are only touched there; _isLocked is checked again because
            // a refresh may have started before the delegate ran.
            Application.Current.Dispatcher.Invoke(SDKCommon.DefaultPluginDispatcherPriority, new Action(
                delegate
                {
                    if (_isLocked)
                    {
                        return;
                    }
                    LvMetaInfoEventRecord newRecord = null;
                    // A record is built only for a channel still in _attachedChannelsInfo; after
                    // unload that list is empty, so late events are dropped.
                    foreach (RawChannelInfo info in _attachedChannelsInfo)
                    {
                        if (info.Id == channel)
                        {
                            newRecord = new LvMetaInfoEventRecord(info, plateEvent, isAlarm);
                        }
                    }
                    if (newRecord != null)
                    {
                        // The car lookup matches on plate text and takes the first returned car;
                        // with no match, CarMetaData is left unset.
                        DbFilter filter = new DbFilter
                        {
                            PlateString = newRecord.CarPlateText
                        };
                        DbClient.CarsReInitialize(filter, 0, 0);
                        List<DbCar> cars = DbClient.GetCars();
                        if (cars.Count > 0)
                        {
                            newRecord.CarMetaData = cars[0];
                        }
                        lock (_lvEvents)
                        {
                            // Newest goes to the front and the oldest are trimmed. Example:
                            // RecordsPerPage 50 with 50 buffered gives 51, then the last one is
                            // removed, leaving 50.
                            _lvEventsBuffer.Insert(0, newRecord);

                            while (_lvEventsBuffer.Count > PageSelector.RecordsPerPage)
                            {
                                _lvEventsBuffer.RemoveAt(_lvEventsBuffer.Count - 1);
                            }
                            // The visible list is rebuilt only when the new record passes the
                            // filter; a filtered-out record is still kept in the buffer for later
                            // selection changes.
                            if (FilterCheck(newRecord))
                            {
                                _lvEvents.Clear();
                                foreach (LvMetaInfoEventRecord recordI in _lvEventsBuffer)
                                {
                                    if (FilterCheck(recordI))
                                    {
                                        _lvEvents.Add(recordI);
                                    }
                                }
                                // Selects the newest shown record, which also switches playback to
                                // its channel, or shows the no-frame state when nothing is listed.
                                if (LvRecords.Items.Count>0)
                                {
                                    SetLvRecord(0); //update MetaInfoControl                                
                                }
                                else
                                {
                                    NoFrame();
                                }
                            }
                        }
                    }

                }));
        }

        public void Update()
        {
        }

        /// <summary>
        /// Handler for checkbox changes in the camera combo. _isLocked makes OnNewPlateCame drop
        /// events until the refresh ends, so they are not queued. The per-record car lookups are
        /// passed to a WaitDialog that is shown modally.
        /// </summary>
        public void RefreshCarMetaDataOfLvRecords(object sender, EventArgs e)
        {
            _isLocked = true;
            var waitDialog = new WaitDialog(true);
            waitDialog.Initialize(() =>
            {
                foreach (LvMetaInfoEventRecord recordI in _lvEventsBuffer)
                {
                    DbFilter filter = new DbFilter
                    {
                        PlateString = recordI.CarPlateText
                    };
                    DbClient.CarsReInitialize(filter, 0, 0);
                    List<DbCar> cars = DbClient.GetCars();
                    if (cars.Count > 0)
                    {
                        recordI.CarMetaData = cars[0];
                    }
                    // A record that previously had car data but whose plate no longer finds any
                    // car has its meta info cleared; a record with a match takes the first car.
                    if (recordI.CarMetaData != null && cars.Count == 0)
                    {
                        recordI.ClearMetaInfo();
                    }
                }
            });
            waitDialog.ShowDialog();

            //update configurations
            List<RawChannelInfo> cameras = Config.ObserveConfig.SelectedRealTimeVideoViewers;
            // Mirrors the checked cameras into the configuration list in memory; it is written to
            // storage only by SaveConfig at unload.
            cameras.Clear();
            foreach (var realTimeCamera in _realTimeCameras)
            {
                if (realTimeCamera.IsSelected)
                {
                    cameras.Add(realTimeCamera.ValueMember);
                }
            }

            // Refilters the whole buffer with the new selection before _isLocked is released.
            lock (_lvEvents)
            {
                _lvEvents.Clear();
                foreach (LvMetaInfoEventRecord recordI in _lvEventsBuffer)
                {
                    if (FilterCheck(recordI))
                    {
                        _lvEvents.Add(recordI);
                    }
                }
                if (_lvEvents.Count > 0)
                {
                    SetLvRecord(0);
                }
                else
                {
                    NoFrame();
                }
            }

            _isLocked = false;
        }

        /// <summary>
        /// Only the visible list is trimmed, from the oldest end. Example: lowering 50 to 20 with
        /// 35 shown removes 15; the buffer keeps its entries until the next event trims it to the
        /// new size.
        /// </summary>
        private void RecordsPerPageChaned(object sender, EventArgs e)
        {
            lock (_lvEvents)
            {
                while (_lvEvents.Count > PageSelector.RecordsPerPage)
                {
                    _lvEvents.RemoveAt(_lvEvents.Count - 1);
                }
                Config.ObserveConfig.RecordsPerPage = PageSelector.RecordsPerPage;
            }
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Selecting a row hides the no-frame image and restarts playback only if the record's
        /// channel differs from _currentRealTimeId.
        /// </summary>
        private void SetLvRecord(int index)
        {
            LvRecords.SelectedIndex = index;
            MetaInfoControl.NoFrame = false;
            if (_lvEvents.Count > 0 && _currentRealTimeId != _lvEvents[LvRecords.SelectedIndex].ChannelId)
            {
                RtViewer.Play(_lvEvents[LvRecords.SelectedIndex].ChannelId);
                _currentRealTimeId = _lvEvents[LvRecords.SelectedIndex].ChannelId;
            }
        }

        /// <summary>
        /// An empty saved selection lets every record pass; otherwise a record passes only when its
        /// channel's combo item is checked. The config list and the checked items are kept in step
        /// by the constructor and RefreshCarMetaDataOfLvRecords.
        /// </summary>
        private bool FilterCheck(object item)
        {
            var eventI = item as LvMetaInfoEventRecord;
            if (eventI == null)
            {
                return false;
            }

            //no cameras selected, everything passes
            if (Config.ObserveConfig.SelectedRealTimeVideoViewers.Count == 0)
            {
                return true;
            }

            foreach (var realTimeCamera in _realTimeCameras)
            {
                if (realTimeCamera.IsSelected)
                {
                    if (realTimeCamera.ValueMember.Id == eventI.ChannelId)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private void NoFrame()
        {
            MetaInfoControl.NoFrame = true; //show "no frame" image;

            //with correctly selected cameras
            bool find = false;
            // Each checked camera is played in turn, so the last checked one ends as
            // _currentRealTimeId; with none checked, the current channel is played again.
            foreach (var realTimeCamera in _realTimeCameras)
            {
                if (realTimeCamera.IsSelected)
                {
                    RtViewer.Play(realTimeCamera.ValueMember.Id);
                    find = true;
                    _currentRealTimeId = realTimeCamera.ValueMember.Id;
                }
            }
            if (!find)
            {
                RtViewer.Play(_currentRealTimeId);
            }
        }

        #endregion

        #region Other

        /// <summary>
        /// Saves the checked cameras and persists the configuration, then clears the collections.
        /// Each channel's handler is then replaced with null under the same subscription id. The
        /// map is cleared only after the loop, because changing it while enumerating its keys would
        /// throw.
        /// </summary>
        public void EventsViewer_OnUnloaded()
        {
            //save configurations
            List<RawChannelInfo> cameras = Config.ObserveConfig.SelectedRealTimeVideoViewers;
            cameras.Clear();
            cameras.AddRange(from realTimeCamera in _realTimeCameras where realTimeCamera.IsSelected select realTimeCamera.ValueMember);
            SaveConfig();

            lock (_lvEvents)
            {
                _lvEvents.Clear();
            }
            _lvEventsBuffer.Clear();
            _attachedChannelsInfo.Clear();
            if (_channelsMap != null)
            {
                foreach (Guid key in _channelsMap.Keys)
                {
                    PlateRecognitionCommon.HostToolSet.SetEventsHandler(_subscrId, key, null);
                }
            }
            _channelsMap.Clear();
            _realTimeCameras.Clear();
        }

        #endregion
    }
}
