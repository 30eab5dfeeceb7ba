/*
 * Shows live face-detection events from the recognizer's channels as a list, with the matching
 * video frame, face crop and person details for the selected row. Host callbacks wrap each event
 * and put it on a queue; a background thread started on the first callback takes events off, finds
 * the nearest archived frame, and hands the rest of the work to the UI dispatcher. There the
 * record is built and put at the top of a buffer and, unless paused and only if it passes the
 * filter, at the top of the visible list; both are capped at the page size. Selecting a row by
 * hand pauses updates for seven seconds, the toggle button pauses them until released, and Dispose
 * removes the channel handlers and stops the thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Localization;
using Strings = Localization.Strings;
using FaceVACSPlugin.Database;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;
using FaceVACSPlugin.Log;
using System.Linq;

namespace FaceVACSPlugin.GUI
{
	public partial class Observe : UserControl, IUpdateable, IDisposable
	{
        /// <summary>
        /// Identifies this control's subscription for every channel; Dispose passes the same id
        /// with a null handler to unsubscribe.
        /// </summary>
        private Guid subscrId = Guid.NewGuid();
		/// <summary>
		/// While true, new records still go to the buffer but not to the visible list; set by
		/// either a manual or an automatic pause.
		/// </summary>
		private bool isPauseMode = false;
		private bool isManualPause = false;
		private bool isAutomaticPause = false;
		/// <summary>
		/// Set around selections made by code so lvRecords_SelectionChanged does not treat them as
		/// user clicks and start an automatic pause.
		/// </summary>
		private bool isAutomaticSelection = false;
		/// <summary>
		/// Pending seven-second timer that ends an automatic pause; a new user selection stops it
		/// and starts a fresh one.
		/// </summary>
		private DispatcherTimer pauseTimer = null;

        private DBFilterRT currFilter;
        private ListViewRecordRT currSelectedRecord;

		/// <summary>
		/// Channel id to name, filled in the constructor; names label new records and the keys
		/// drive unsubscription in Dispose.
		/// </summary>
		private Dictionary<Guid, string> channelsMap = new Dictionary<Guid, string>();
        /// <summary>
        /// Newest-first copy of the latest records regardless of filter or pause, capped at the
        /// page size; the visible list is rebuilt from it after a pause or a filter change.
        /// </summary>
        private ObservableCollection<ListViewRecordRT> lvEventsBuffer = new ObservableCollection<ListViewRecordRT>();
        /// <summary>
        /// Bound to lvRecords and also used as the lock object around edits of both lists.
        /// </summary>
        private ObservableCollection<ListViewRecordRT> lvEvents = new ObservableCollection<ListViewRecordRT>();

		private bool isDisposed = false;

		private const int maxEventsInThreadPool = 15;
		/// <summary>
		/// Per-channel count of events being handled; a channel's events are skipped while its
		/// count is above maxEventsInThreadPool.
		/// </summary>
		private Dictionary<Guid, int> eventsCountInPoolMap = new Dictionary<Guid, int>();

		public Observe()
		{
			try
			{
				InitializeComponent();
				
				// The active filter comes from saved config, and the status icon is lit only when
				// the filter is not empty.
				currFilter = PluginConfig.Config.ObserveConfig.Filter;
				filterStatusIcon.IsActive = !currFilter.IsEmpty;
				// A saved page size of 0 means none was stored yet, so the selector's default is
				// saved; otherwise the saved size is pushed into the selector.
				if (PluginConfig.Config.ObserveConfig.RecordsPerPage == 0)
				{
					PluginConfig.Config.ObserveConfig.RecordsPerPage = pageSelector.RecordsPerPage;
				}
				else
				{
					pageSelector.RecordsPerPage = PluginConfig.Config.ObserveConfig.RecordsPerPage;
				}

				// Only channels of the recognition plugin are listed and subscribed; each one
				// routes its events to EventCallback.
				Guid recognizerPlugId = typeof(FaceVACSRecognition).GUID;
				foreach (RawChannelInfo chInfo in Common.HostToolSet.ArchiveEventsReader.GetChannels(recognizerPlugId))
				{
					channelsMap.Add(chInfo.Id, chInfo.Name);
					filtersControl.Channels.Add(new ChannelItem(chInfo.Id, chInfo.Name));
					Common.HostToolSet.SetEventsHandler(subscrId, chInfo.Id, EventCallback);
				}

				lvRecords.ItemsSource = lvEvents;
				// When item containers are generated, row 0 gets a mouse hook: clicking an already
				// selected first row raises no SelectionChanged, so the hook calls the handler
				// directly to restart the pause timer.
				lvRecords.ItemContainerGenerator.StatusChanged += (s, a) => 
				{
					if (lvRecords.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
					{
						ListViewItem selItem = lvRecords.ItemContainerGenerator.ContainerFromIndex(0) as ListViewItem;
						if (selItem != null)
						{
							selItem.PreviewMouseDown += (snd, arg) =>
							{
								if (lvRecords.Items.IndexOf((snd as ListViewItem).Content) == 0)
								{
                                    lvRecords_SelectionChanged(null, null);
								}
							};
						}
					}
				};

				// The filter panel edits a deep copy, so unapplied edits never touch currFilter;
				// ApplyFilterHandler copies it back.
				filtersControl.DataContext = Common.GetObjectDeepCopy(currFilter);
				filtersControl.ApplyHandler += ApplyFilterHandler;
				pageSelector.RecordsPerPageChanged += RecordsPerPageChaned;

				// Before the control is shown there is usually no presentation source, and the DPI
				// stays 96; with 150% scaling M11 is 1.5 and dpiX becomes 144.
				PresentationSource source = PresentationSource.FromVisual(this);
				if (source != null)
				{
					dpiX *= source.CompositionTarget.TransformToDevice.M11;
					dpiY *= source.CompositionTarget.TransformToDevice.M22;
				}
			}
			catch (Exception e)
			{
				// Any failure is logged and the control is left as far as it got.
				AlrLogMgr.LogException(e, string.Empty);
			}
		}

        /// <summary>
        /// The finalizer runs the same cleanup if Dispose was never called.
        /// </summary>
        ~Observe()
        {
            Dispose();
        }

		public void Dispose()
		{
			// The flag makes repeated calls, including from the finalizer, return at once.
			if (isDisposed)
				return;
			isDisposed = true;

            // A null handler removes this subscription from each channel, so no new events are
            // queued after this point.
            if (channelsMap != null)
			    foreach (Guid chId in channelsMap.Keys)
				    Common.HostToolSet.SetEventsHandler(subscrId, chId, null);

            if (eventThread != null)
            {
                // Abort makes EventProcessFunc exit through its ThreadAbortException handler; Join
                // waits at most five seconds for it.
                eventThread.Abort();
                eventThread.Join(5000);
                eventThread = null;
            }
            eventQueue.Dispose();

			GC.SuppressFinalize(this);
		}

		private void ApplyFilterHandler(object sender, EventArgs e)
		{
			// Takes a fresh copy of the edited filter, so later edits in the panel do not change
			// the applied one, and stores it in config.
			currFilter = (DBFilterRT)Common.GetObjectDeepCopy(filtersControl.DataContext);
			filterStatusIcon.IsActive = !currFilter.IsEmpty;
			PluginConfig.Config.ObserveConfig.Filter = currFilter;

			// Records failing the new filter are dropped first, so the merge below only adds
			// records.
			lock (lvEvents)
			{
				List<ListViewRecordRT> toRemove = new List<ListViewRecordRT>();
				foreach (ListViewRecordRT r in lvEvents)
					if (!FilterCheck(r))
						toRemove.Add(r);

				foreach (ListViewRecordRT r in toRemove)
					lvEvents.Remove(r);

				// Buffered records that now pass the filter are put back at their place in buffer
				// order. The list is then trimmed to the page size.
				int pos = 0;
				foreach (ListViewRecordRT r in lvEventsBuffer)
				{
					// Example: buffer [A,B,C,D], visible [A,C] after removal, B now passes: A sets
					// pos to 1, B goes in at 1, C sets pos to 3, D failing stays out, giving
					// [A,B,C].
					int idx = lvEvents.IndexOf(r);
					if (idx >= 0)
						pos = idx + 1;
					else if (FilterCheck(r))
					{
						lvEvents.Insert(pos++, r);
					}
				}
				while (lvEvents.Count > pageSelector.RecordsPerPage)
					lvEvents.RemoveAt(lvEvents.Count - 1);
			}
		}

		/// <summary>
		/// Shrinking the page drops the oldest visible rows from the end; growing it adds nothing
		/// back until new events or a rebuild arrive.
		/// </summary>
		private void RecordsPerPageChaned(object sender, EventArgs e)
		{
			lock (lvEvents)
			{
				while (lvEvents.Count > pageSelector.RecordsPerPage)
				{
					lvEvents.RemoveAt(lvEvents.Count - 1);
				}
				PluginConfig.Config.ObserveConfig.RecordsPerPage = pageSelector.RecordsPerPage;
			}
		}

        /// <summary>
        /// Checks run in order and the first failing one returns false: identified or not, channel,
        /// then name and info fields, then groups. Text fields match as case-insensitive
        /// substrings, an empty filter field matches anything, and an empty channel list allows
        /// every channel.
        /// </summary>
        private bool FilterCheck(ListViewRecordRT record)
        {
            if (currFilter.IsOnlyIdentifiedFaces && !record.PersonId.HasValue)
            {
                return false;
            }
            if (currFilter.IsOnlyNotIdentifiedFaces && record.PersonId.HasValue)
            {
                return false;
            }
            if (currFilter.Channels.Count > 0 && !currFilter.Channels.Contains(record.ChannelId))
            {
                return false;
            }
            string noInfo = "-";
            // Name, info and group checks are skipped when only unidentified faces are wanted,
            // since such records carry "-" or no name.
            if (!currFilter.IsOnlyNotIdentifiedFaces )
            {
                if (!string.IsNullOrEmpty(currFilter.LastName))
                    if (string.IsNullOrEmpty(record.LastName) || !record.LastName.ToLower().Contains(currFilter.LastName.ToLower()))
                        return false;

                if (!string.IsNullOrEmpty(currFilter.FirstName))
                    if (string.IsNullOrEmpty(record.FirstName) || !record.FirstName.ToLower().Contains(currFilter.FirstName.ToLower()))
                        return false;

                if (!string.IsNullOrEmpty(currFilter.Patronymic))
                    if (string.IsNullOrEmpty(record.Patronymic) || !record.Patronymic.ToLower().Contains(currFilter.Patronymic.ToLower()))
                        return false;

                if (!string.IsNullOrEmpty(currFilter.AdditionalInfo))
                    if (string.IsNullOrEmpty(record.AdditionalInfo) || !record.AdditionalInfo.ToLower().Contains(currFilter.AdditionalInfo.ToLower()))
                        return false;

                if (currFilter.Groups.Count > 0)
                {
                    // A first group entry of Guid.Empty means any group and accepts the record at
                    // once.
                    if (currFilter.Groups[0] == Guid.Empty)
                        return true;

                    // "-" is the placeholder set for records without groups, so such records fail
                    // any group filter.
                    if (record.Groups == noInfo)
                        return false;

                    string[] groups = record.Groups.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    // Every filter group must appear among the record's comma-separated group
                    // names; for a record with "Staff,VIP", filter {Staff} passes and
                    // {Staff,Guests} fails.
                    foreach (Guid gId in currFilter.Groups)
                    {
                        if (!groups.Contains(DBClient.GetGroup(gId).Name))
                            return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Converts WPF units (1/96 inch) to device pixels, truncating; at 144 dpi, 100 units gives
        /// 150 pixels.
        /// </summary>
        public int ToPixelsHoriz(double x)
		{
			return (int)(dpiX / 96.0 * x);
		}

		public int ToPixelsVert(double y)
		{
			return (int)(dpiY / 96.0 * y);
		}

        /// <summary>
        /// Filled by EventCallback on host threads and drained by EventProcessFunc; built with a
        /// capacity argument of 10.
        /// </summary>
        private DataQueue<EventWrapper> eventQueue = new DataQueue<EventWrapper>(10);

        private void EventProcessFunc()
		{
			try
			{
				while (true)
				{
                    // A null result is skipped and the loop waits again.
                    EventWrapper data = eventQueue.Dequeue(500);
                    if (data == null)
                        continue;

                    Guid chId = data.Id;
                    RawEvent ev = data.Event;
                    bool isAlarm = data.IsAlarm;

                    // Cache-update events only purge the listed portraits, so they are fetched
                    // again on next use; no row is added.
                    if (ev is UpdateClientsCacheEvent)
                    {
                        DBClientCache.RemovePortraits((ev as UpdateClientsCacheEvent).ToRemoveList);
                        continue;
                    }

                    FaceDetectedNotifyEvent fie = ev as FaceDetectedNotifyEvent;
                    if (fie == null)
                        continue;

					// Events arriving while the control is hidden are dropped, not buffered.
					if (!IsVisible)
						continue;

					// The first event of a channel creates its counter; later events are skipped
					// while the counter is above the limit.
					lock (eventsCountInPoolMap)
					{
						if (!eventsCountInPoolMap.ContainsKey(chId))
							eventsCountInPoolMap.Add(chId, 0);
						else if (eventsCountInPoolMap[chId] > maxEventsInThreadPool)
							continue;
					}

					try
					{
						lock (eventsCountInPoolMap)
							eventsCountInPoolMap[chId]++;

						int width, height, stride;
						int colorFormat;
						byte[] pixels = null;
                        DateTime? dt;
                        // Without a stored frame near the event time there is nothing to show and
                        // the event is dropped; the finally block still lowers the counter.
                        if (!Common.HostToolSet.ArchiveEventsReader.FindVideoFrameNearest(chId, ev.EventTime, out width, out height, out stride, out colorFormat, out pixels, out dt))
                        {
                            continue;
                        }

                        // Bitmaps and the bound collections belong to the UI thread, so the record
                        // is built and inserted there.
                        Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            BitmapSource bmpSrc = BitmapSource.Create(width, height, 96, 96, System.Windows.Media.PixelFormats.Bgr24, null, pixels, stride);

                            // Face coordinates are fractions of the frame size; FaceLeft 0.25 on a
                            // 640-pixel frame gives x 160.
                            System.Windows.Int32Rect faceRect = new System.Windows.Int32Rect((int)(fie.FaceLeft * bmpSrc.PixelWidth),
                                                                                            (int)(fie.FaceTop * bmpSrc.PixelHeight),
                                                                                            (int)(fie.FaceWidth * bmpSrc.PixelWidth),
                                                                                            (int)(fie.FaceHeight * bmpSrc.PixelHeight));
                            BitmapFrame croppedFrame = BitmapFrame.Create(new CroppedBitmap(bmpSrc, faceRect));

                            double scaleX;
                            double scaleY;
                            // Fits the frame to the viewer keeping its aspect ratio; viewer
                            // 400x300 and frame 640x360 is width-bound, so at 96 dpi both scales
                            // are 400/640 = 0.625 and the height becomes 225. At higher DPI the
                            // scales include the DPI factor.
                            if (frameViewer.Frame.Width / frameViewer.Frame.Height < 1.0 * width / height)
                            {
                                scaleX = (double)ToPixelsHoriz(frameViewer.Frame.Width) / width;
                                scaleY = (double)ToPixelsVert((height * frameViewer.Frame.Width) / width) / height;
                            }
                            else
                            {
                                scaleX = (double)ToPixelsHoriz((width * frameViewer.Frame.Height) / height) / width;
                                scaleY = (double)ToPixelsVert(frameViewer.Frame.Height) / height;
                            }

                            BitmapFrame frame = BitmapFrame.Create(new TransformedBitmap(bmpSrc, new ScaleTransform(scaleX, scaleY)));

                            ListViewRecordRT lvr = new ListViewRecordRT();
                            lvr.EventTime = ev.EventTime;
                            lvr.EventSrcId = chId;
                            lvr.Frame = frame;
                            lvr.EyesInfo = new EyesInfo
                            {
                                FirstConfidence = fie.EyeFirstConfidence,
                                FirstX = fie.EyeFirstX,
                                FirstY = fie.EyeFirstY,
                                SecondConfidence = fie.EyeSecondConfidence,
                                SecondX = fie.EyeSecondX,
                                SecondY = fie.EyeSecondY
                            };
                            lvr.FaceRect = new Rect(fie.FaceLeft, fie.FaceTop, fie.FaceWidth, fie.FaceHeight);
                            lvr.ChannelId = chId;
                            lvr.ChannelName = channelsMap[chId];
                            lvr.Photo = croppedFrame;
                            lvr.TimeStamp = ev.EventTime.ToLocalTime();
                            // "-" fills missing text fields; FilterCheck relies on it for Groups.
                            string noInfo = "-";
                            if (!fie.IsIdentified)
                            {
                                lvr.PersonId = null;
                                lvr.LFP = noInfo;
                                lvr.Groups = noInfo;
                                lvr.AdditionalInfo = noInfo;
                                lvr.Portrait = GUICommon.NoPhotoImage.GetDecompressedImage();
                            }
                            else
                            {
                                // LFP joins last name, first name and patronymic with spaces,
                                // skipping empty parts; last "Smith", no first name and patronymic
                                // "J" gives "Smith J", and all empty gives "-".
                                lvr.PersonId = fie.FaceId;
                                if (!string.IsNullOrEmpty(fie.LastName))
                                {
                                    lvr.LFP = fie.LastName;
                                    lvr.LastName = fie.LastName;
                                }
                                if (!string.IsNullOrEmpty(fie.FirstName))
                                {
                                    lvr.FirstName = fie.FirstName;
                                    if (string.IsNullOrEmpty(lvr.LFP))
                                        lvr.LFP = fie.FirstName;
                                    else
                                        lvr.LFP += " " + fie.FirstName;
                                }
                                if (!string.IsNullOrEmpty(fie.Patronymic))
                                {
                                    lvr.Patronymic = fie.Patronymic;
                                    if (string.IsNullOrEmpty(lvr.LFP))
                                        lvr.LFP = fie.Patronymic;
                                    else
                                        lvr.LFP += " " + fie.Patronymic;
                                }
                                if (string.IsNullOrEmpty(lvr.LFP))
                                    lvr.LFP = noInfo;

                                lvr.AdditionalInfo = fie.AdditionalInfo;
                                if (string.IsNullOrEmpty(lvr.AdditionalInfo))
                                    lvr.AdditionalInfo = noInfo;

                                lvr.Groups = fie.Groups;
                                // The row colour comes from the first group in DBClient.GetGroups
                                // order whose name is among the record's groups; with no match no
                                // colour is set.
                                if (!string.IsNullOrEmpty(lvr.Groups))
                                {
                                    List<DBGroup> gs = DBClient.GetGroups();
                                    string[] groups = fie.Groups.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                    foreach (DBGroup g in gs)
                                    {
                                        if (groups.Contains<string>(g.Name))
                                        {
                                            lvr.BackgroundColor = new SolidColorBrush(g.GetColor());
                                            break;
                                        }
                                    }
                                }
                                else
                                    lvr.Groups = noInfo;

                                // A cached portrait is used at once; otherwise it is fetched on
                                // the thread pool, cached, and set on the UI thread, where the
                                // Portrait setter's change notice updates the row already shown.
                                DB24BitImageCompressed res = DBClientCache.GetPortrait(fie.FaceId);
                                if (res != null)
                                    lvr.Portrait = res.GetDecompressedImage();
                                else
                                {
                                    ThreadPool.QueueUserWorkItem((s) =>
                                    {
                                        DBCommandResult cmdRes = DBCommandProcessor.Process(new GetPortraitsCmd((Guid)s));
                                        if (cmdRes == null || !cmdRes.IsOK)
                                            return;
                                        GetPortraitsResult res0 = cmdRes as GetPortraitsResult;
                                        if (res0.Portraits.Count == 0)
                                            return;

                                        DB24BitImageCompressed resPortrait = res0.Portraits.Values.ElementAt(0);
                                        DBClientCache.AddPortrait((Guid)s, resPortrait);
                                        Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                                        {
                                            lvr.Portrait = resPortrait.GetDecompressedImage();
                                        }), SDKCommon.DefaultPluginDispatcherPriority);
                                    }, fie.FaceId);
                                }
                            }

                            lock (lvEvents)
                            {
                                // The buffer always takes the record, even while paused or
                                // filtered out, so a later rebuild can show it.
                                lvEventsBuffer.Insert(0, lvr);
                                while (lvEventsBuffer.Count > pageSelector.RecordsPerPage)
                                    lvEventsBuffer.RemoveAt(lvEventsBuffer.Count - 1);

                                if (!isPauseMode && FilterCheck(lvr))
                                {
                                    lvEvents.Insert(0, lvr);

                                    while (lvEvents.Count > pageSelector.RecordsPerPage)
                                        lvEvents.RemoveAt(lvEvents.Count - 1);

                                    // Selecting the new top row shows it in the viewer; the flag
                                    // keeps this from starting an automatic pause.
                                    isAutomaticSelection = true;
                                    lvRecords.SelectedIndex = 0;
                                    isAutomaticSelection = false;
                                }
                            }

                        }), SDKCommon.DefaultPluginDispatcherPriority);
                    }
                    finally
                    {
                        // Runs on every path out of the try, including the early continue, so the
                        // counter does not stay raised.
                        lock (eventsCountInPoolMap)
                            eventsCountInPoolMap[chId]--;
                    }
                }
            }
			catch (ThreadAbortException)
			{
				return;
			}
			catch (Exception e)
			{
				AlrLogMgr.LogException(e, string.Empty);
				return;
			}
		}

        /// <summary>
        /// Started by the first EventCallback and aborted in Dispose.
        /// </summary>
        private Thread eventThread;

        /// <summary>
        /// Carries one callback's arguments from the host thread to the processing thread.
        /// </summary>
        private class EventWrapper
        {
            public readonly Guid Id;
            public readonly RawEvent Event;
            public readonly bool IsAlarm;

            public EventWrapper(Guid id, RawEvent ev, bool isAlarm)
            {
                Id = id;
                Event = ev;
                IsAlarm = isAlarm;
            }
        }

        /// <summary>
        /// Runs on the host's calling thread; it only starts the processing thread on first use and
        /// queues the event, leaving all heavy work to EventProcessFunc.
        /// </summary>
        private void EventCallback(Guid chId, RawEvent ev, bool isAlarm)
		{
            if (eventThread == null)
            {
                eventThread = new Thread(EventProcessFunc, Common.ThreadStackSize);
                eventThread.IsBackground = true;
                eventThread.Start();
            }
            eventQueue.Enqueue(new EventWrapper(chId, ev, isAlarm));
		}

		/// <summary>
		/// Forwards the host's refresh request to the filter panel.
		/// </summary>
		public void Update()
		{
			filtersControl.Update();
		}

        /// <summary>
        /// 96 is the WPF unit DPI; the constructor scales these by the device transform when it
        /// can.
        /// </summary>
        private double dpiX = 96.0;
        private double dpiY = 96.0;

		private void lvRecords_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
            // e is null when the row-0 mouse hook calls this directly.
            if (e != null)
                e.Handled = true;

			int index = lvRecords.SelectedIndex;
			// With nothing selected, the info panel gets an empty record with the no-photo image
			// and the viewer is cleared.
			if (index == -1)
			{
				if (metaInfoControl != null)
				{
					ListViewRecordRT lvr = new ListViewRecordRT();
					lvr.Portrait = GUICommon.NoPhotoImage.GetDecompressedImage();
					metaInfoControl.DataContext = lvr;
				}
				frameViewer.SetCurrentFrame(null, null, DateTime.MinValue, Rect.Empty);
				return;
			}

			if (pauseTimer != null)
			{
				pauseTimer.Stop();
				pauseTimer = null;
			}

			// Only user selections pause: without a manual pause they start a seven-second
			// automatic pause, and each further click restarts it. Under a manual pause they only
			// clear the automatic flag.
			if (!isAutomaticSelection)
			{
				if (!isManualPause)
				{
					// This DispatcherTimer constructor starts the timer at once; when it fires it
					// stops itself so it runs only once.
					pauseTimer = new DispatcherTimer(TimeSpan.FromSeconds(7), SDKCommon.DefaultPluginDispatcherPriority,
						(snd, args) =>
						{
							(snd as DispatcherTimer).Stop();

							// The pause may have been taken over by a manual one meanwhile; only a
							// still-automatic pause is ended and the list rebuilt by the same
							// merge as ApplyFilterHandler.
							if (isAutomaticPause)
							{
								isPauseMode = false;
								isAutomaticPause = false;
								lock (lvEvents)
								{
									List<ListViewRecordRT> toRemove = new List<ListViewRecordRT>();
									foreach (ListViewRecordRT r in lvEvents)
										if (!FilterCheck(r))
											toRemove.Add(r);

									foreach (ListViewRecordRT r in toRemove)
										lvEvents.Remove(r);

									int pos = 0;
									foreach (ListViewRecordRT r in lvEventsBuffer)
									{
										int idx = lvEvents.IndexOf(r);
										if (idx >= 0)
											pos = idx + 1;
										else if (FilterCheck(r))
										{
											lvEvents.Insert(pos++, r);
										}
									}
									while (lvEvents.Count > pageSelector.RecordsPerPage)
										lvEvents.RemoveAt(lvEvents.Count - 1);

									if (lvRecords.Items.Count > 0)
									{
										isAutomaticSelection = true;
										lvRecords.SelectedIndex = 0;
										isAutomaticSelection = false;
									}
								}
							}
							pauseTimer = null;
						}, Application.Current.Dispatcher);

					isPauseMode = true;
					isAutomaticPause = true;
				}
				else
					isAutomaticPause = false;
			}

            // The selected record fills the frame viewer and the info panel and is kept in
            // currSelectedRecord.
            currSelectedRecord = lvEvents[index];
			frameViewer.SetCurrentFrame(lvEvents[index].Frame, lvEvents[index].ChannelName, lvEvents[index].TimeStamp, lvEvents[index].FaceRect);
			metaInfoControl.DataContext = lvEvents[index];
		}

		/// <summary>
		/// A manual pause keeps buffering new records but stops them reaching the list until the
		/// button is released.
		/// </summary>
		private void btnRealTime_Checked(object sender, RoutedEventArgs e)
		{
			btnRealTime.Content = Strings.FaceRecognitionPlugin.Observe.btnRealTime;
			isPauseMode = true;
			isManualPause = true;
		}

		private void btnRealTime_Unchecked(object sender, RoutedEventArgs e)
		{
			btnRealTime.Content = Strings.FaceRecognitionPlugin.Observe.BtnArchive;
			
			lock (lvEvents)
			{
				// The list is rebuilt from the buffer in buffer order, newest first, with only
				// records passing the filter.
				lvEvents.Clear();
				foreach (ListViewRecordRT r in lvEventsBuffer)
					if (FilterCheck(r))
						lvEvents.Add(r);

                if (lvRecords.Items.Count > 0)
                {
                    isAutomaticSelection = true;
                    lvRecords.SelectedIndex = 0;
                    isAutomaticSelection = false;
                }
			}

			// Pause flags are cleared last, after the list and selection are rebuilt.
			isPauseMode = false;
			isManualPause = false;
		}
	}

	/// <summary>
	/// One list row. Only Portrait raises a change notice, since it is the only property the code
	/// here sets after a record is already in the lists; ChannelId and EventSrcId both get the
	/// channel id.
	/// </summary>
	public class ListViewRecordRT : System.ComponentModel.INotifyPropertyChanged
	{
		public Guid EventSrcId { get; set; }
		public DateTime EventTime { get; set; }
		private Guid? personId;
		public Guid? PersonId
		{
			get { return personId; }
			set { personId = value; }
		}
		public Guid ChannelId;
        private BitmapFrame frame;
        public BitmapFrame Frame
		{
			get { return frame; }
			set { frame = value; }
		}
        private BitmapFrame photo;
        public BitmapFrame Photo
		{
			get { return photo; }
			set { photo = value; }
		}
        private BitmapFrame portrait;
        public BitmapFrame Portrait
        {
            get { return portrait; }
            set 
            {
                portrait = value;
                NotifyPropertyChanged("Portrait");
            }
        }
		private DateTime timeStamp;
		public DateTime TimeStamp
		{
			get { return timeStamp; }
			set { timeStamp = value; }
		}
		private string channelName;
		public string ChannelName
		{
			get { return channelName; }
			set { channelName = value; }
		}
		private string lastName;
		public string LastName
		{
			get { return lastName; }
			set { lastName = value; }
		}
		private string firstName;
		public string FirstName
		{
			get { return firstName; }
			set { firstName = value; }
		}
		private string patronymic;
		public string Patronymic
		{
			get { return patronymic; }
			set { patronymic = value; }
		}
		private string lfp;
		public string LFP
		{
			get { return lfp; }
			set { lfp = value; }
		}
		private string groups;
		public string Groups
		{
			get { return groups; }
			set { groups = value; }
		}
		private SolidColorBrush backgroundColor;
		public SolidColorBrush BackgroundColor
		{
			get { return backgroundColor; }
			set { backgroundColor = value; }
		}
		private string info;
        public string AdditionalInfo
		{
			get { return info; }
			set { info = value; }
		}
		private Rect faceRect;
		public Rect FaceRect
		{
			get { return faceRect; }
			set { faceRect = value; }
		}
		private EyesInfo eyesInfo;
		public EyesInfo EyesInfo
		{
			get { return eyesInfo; }
			set { eyesInfo = value; }
		}

		private void NotifyPropertyChanged(String info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
			}
		}
		/// <summary>
		/// Keeps the handler delegates out of any serialization of the record.
		/// </summary>
		[field: NonSerialized]
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
	}

	/// <summary>
	/// Логика взаимодействия для MetaInfoControlRT.xaml
	/// </summary>
	public partial class MetaInfoControlRT : UserControl
	{
		/// <summary>
		/// A placeholder record with the no-photo image gives the bindings a target before any row
		/// is selected.
		/// </summary>
		public MetaInfoControlRT()
		{
			InitializeComponent();
			ListViewRecordRT emptyRow = new ListViewRecordRT();
			emptyRow.Portrait = GUICommon.NoPhotoImage.GetDecompressedImage();
			this.DataContext = emptyRow;
		}

		/// <summary>
		/// Both events are raised by the panel's buttons with the current DataContext, the shown
		/// record or the placeholder, wrapped in ObjectEventArg.
		/// </summary>
		public event EventHandler AddToCatalogClick;
		public event EventHandler GoToCatalogClick;

		private void AddToCatalog_Click(object sender, RoutedEventArgs e)
		{
			if (AddToCatalogClick != null)
				AddToCatalogClick(sender, new ObjectEventArg(this.DataContext));
		}

        private void GoCatalog_Click(object sender, RoutedEventArgs e)
		{
            if (GoToCatalogClick != null)
                GoToCatalogClick(sender, new ObjectEventArg(this.DataContext));
		}
	}
}
