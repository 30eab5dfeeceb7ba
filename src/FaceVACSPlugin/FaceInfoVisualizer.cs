/*
 * Shows face events as a row of photo slots along the bottom of a channel's view. Initialize reads
 * or creates the view settings and builds the mode menu. It also adds the slot container and
 * starts a background worker. ProcessEvent filters incoming face events by the checked menu mode
 * and queues them. The worker takes each event, fetches the nearest archived frame and posts to
 * the UI dispatcher. There it crops the face, builds a slot record and adds it to the container.
 * Nothing is queued until the first size change has set the slot size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Drawing;
using Gardalor.GUI;
using RelayCommand = GUISDK.Controls.RelayCommand;
using Gardalor.RealTimeFrameProviding;
using System.IO;
using System.Windows.Media.Imaging;
using FaceVACSPlugin.GUI;
using FaceVACSPlugin;

namespace FaceVACSPlugin
{
	public class FaceInfoVisualizer : PluginVisualiser
	{
		#region Privates
		/// <summary>
		/// Carries the channel id, the event and its alarm flag from ProcessEvent to the worker
		/// thread.
		/// </summary>
		private class ChannelEvent
		{
			public readonly Guid ChannelId;
			public readonly FaceDetectedNotifyEvent RawNotifyEvent;
			public readonly bool IsAlarm;

			public ChannelEvent(Guid id, FaceDetectedNotifyEvent ev, bool alarm)
			{
				this.ChannelId = id;
				this.RawNotifyEvent = ev;
				this.IsAlarm = alarm;
			}
		}

		private Thread _workThread;
		/// <summary>
		/// Only the finalizer sets this. The worker loop checks it before each dequeue.
		/// </summary>
		bool _terminated = false;
		/// <summary>
		/// Set by the first ControlsContainer_SizeChanged. Until then ProcessEvent drops every
		/// event, so slots are never added before their size is known.
		/// </summary>
		bool _readyFlag = false;

		private MenuAction _maShowAllFaces = null;
		private MenuAction _maShowInterceptFaces = null;
		private MenuAction _maShowOnlyRecognizedFaces = null;
		private MenuAction _maShowNoneFaces = null;

		private FaceVisualizerParams _visualizerParams;

		DrawingVisual _drawingVisual = new DrawingVisual();
		InterceptSlotsContainer _slotsContainer = new InterceptSlotsContainer();
		/// <summary>
		/// Shared by ProcessEvent, which fills it, and the worker thread, which empties it.
		/// </summary>
		DataQueue<ChannelEvent> _eventsQueue = new DataQueue<ChannelEvent>(10);

		#endregion

		public FaceInfoVisualizer(Guid pluginId)
			: base(pluginId)
		{
		}

		#region Destructors
		~FaceInfoVisualizer()
		{
			this._terminated = true;
		}
		#endregion

		#region IPluginVisualiser Members

		/// <summary>
		/// Order matters here. The settings must exist before InitMenuActions reads ViewMode, and
		/// the slot container must be in place before the worker starts adding slots.
		/// </summary>
		public override void Initialize(Guid channelId, IPluginClientToolSet toolSet, IPluginVisualizerSet visualizerSet)
		{
			base.Initialize(channelId, toolSet, visualizerSet);

			var vparams = visualizerSet.VisualizeParams;
			// A fresh FaceVisualizerParams is stored back into vparams, so later reads of
			// ParamsRef return the same object.
			if (vparams.ParamsRef == null)
				vparams.ParamsRef = FaceVisualizerParams.Create();
			_visualizerParams = (FaceVisualizerParams)vparams.ParamsRef;

			InitMenuActions();

			DrawPanel.AddVisual(_drawingVisual);
			ControlsContrainer.SizeChanged += ControlsContainer_SizeChanged;
			ControlsContrainer.Children.Add(_slotsContainer);
			_slotsContainer.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
			_slotsContainer.VerticalAlignment   = System.Windows.VerticalAlignment.Bottom;

			_workThread = new Thread(ProcessEventsFunc);
			// A background thread does not keep the process running at exit.
			_workThread.IsBackground = true;
			_workThread.Name = "FaceRecognitionVisualizer";
			_workThread.Start();
		}

		/// <summary>
		/// Builds one plugin menu with four checkable items. All four share the same handler and
		/// differ only in the view mode they pass as CommandParameter. Each item's initial check
		/// comes from the saved ViewMode.
		/// </summary>
		private void InitMenuActions()
		{
			var maVisualMain = new MenuAction(3, 2147483646, null)
			{ 
				Header   = Localization.Strings.FaceRecognitionPlugin.FaceInfoVisualizer.MenuHeaderMain,
				IsPlugin = true,
			};

			_maShowAllFaces = new MenuAction(null)
			{
				IsCheckable = true,
				Header      = Localization.Strings.FaceRecognitionPlugin.FaceInfoVisualizer.MenuHeaderAll,
				Command     = new RelayCommand(FaceModeOnValueChanged),
				IsChecked   = _visualizerParams.ViewMode == FaceClientViewModes.ShowAll,
				CommandParameter = FaceClientViewModes.ShowAll
			};
			_maShowInterceptFaces = new MenuAction(null)
			{
				IsCheckable= true,
				Header     = Localization.Strings.FaceRecognitionPlugin.FaceInfoVisualizer.MenuHeaderIntersept,
				Command    = new RelayCommand(FaceModeOnValueChanged),
				IsChecked  = _visualizerParams.ViewMode == FaceClientViewModes.ShowOnlyIntercept,
				CommandParameter = FaceClientViewModes.ShowOnlyIntercept
			};

			_maShowOnlyRecognizedFaces = new MenuAction(null)
			{
				IsCheckable = true,
				Header      = Localization.Strings.FaceRecognitionPlugin.FaceInfoVisualizer.MenuHeaderRecognized,
				IsChecked   = _visualizerParams.ViewMode == FaceClientViewModes.ShowOnlyRecognized,
				Command     = new RelayCommand(FaceModeOnValueChanged),
				CommandParameter = FaceClientViewModes.ShowOnlyRecognized
			};

			_maShowNoneFaces = new MenuAction(null)
			{
				IsCheckable = true,
				Header		= Localization.Strings.FaceRecognitionPlugin.FaceInfoVisualizer.ShowNoneFaces,
				IsChecked	= _visualizerParams.ViewMode == FaceClientViewModes.ShowNone,
				Command     = new RelayCommand(FaceModeOnValueChanged),

                CommandParameter = FaceClientViewModes.ShowNone,
			};

			maVisualMain.Items.Add(_maShowAllFaces);
			maVisualMain.Items.Add(_maShowInterceptFaces);
			maVisualMain.Items.Add(_maShowOnlyRecognizedFaces);
			maVisualMain.Items.Add(_maShowNoneFaces);

			RegisterPluginMenuAction(maVisualMain);
		}

		/// <summary>
		/// Makes the four items act as radio buttons, with exactly the clicked mode checked. It
		/// also writes that mode into the shared settings. ProcessEvent reads the check states, so
		/// the change applies to the next event.
		/// </summary>
		void FaceModeOnValueChanged(object o)
		{
			var fm = (FaceClientViewModes)o;
			_maShowAllFaces.IsChecked = fm == FaceClientViewModes.ShowAll;
            _maShowInterceptFaces.IsChecked = fm == FaceClientViewModes.ShowOnlyIntercept;
			_maShowOnlyRecognizedFaces.IsChecked = fm == FaceClientViewModes.ShowOnlyRecognized;
			_maShowNoneFaces.IsChecked = fm == FaceClientViewModes.ShowNone;
            _visualizerParams.ViewMode = fm;
		}

		void ControlsContainer_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if(ControlsContrainer == null)
				return;
			// The slot size is a quarter of the smaller side, capped at 128. For a 1000x600 area,
			// 150 is capped to 128, giving MaxSlots 7 (1000/128 truncated), a width of 896 and
			// ShowLFP true. For 400x300 the size is 75, with 5 slots, a width of 375 and ShowLFP
			// false.
			double defWidth = Math.Min(ControlsContrainer.ActualWidth, ControlsContrainer.ActualHeight) * 25 / 100;
			defWidth = Math.Min(defWidth, 128);
			_slotsContainer.SlotSize = defWidth;
			_slotsContainer.MaxSlots = (int)(ControlsContrainer.ActualWidth / defWidth);
			_slotsContainer.Height = defWidth;
			_slotsContainer.Width = defWidth * _slotsContainer.MaxSlots;
			// Names are shown only at the full 128 size. The small tolerance absorbs
			// floating-point error.
			_slotsContainer.ShowLFP = Math.Abs(defWidth - 128) < 0.0001;

			_readyFlag = true;
		}


		private void ProcessEventsFunc()
		{
			try
			{
                while (!_terminated)
                {
                    // Declared inside the loop so each posted delegate captures its own frame
                    // data. The delegate runs later on the UI thread, while the loop has already
                    // moved on.
                    int width, height, stride, angle;
                    byte[] pixels;

                    // A null result means nothing arrived in time. The loop then goes round again
                    // and re-checks _terminated.
                    ChannelEvent ev = _eventsQueue.Dequeue(500);

                    if (ev == null)
                        continue;

                    // Looks up the archived frame closest to the event time. If none is found, the
                    // event is dropped without a slot.
                    if (Common.HostToolSet.ArchiveEventsReader.FindVideoFrameNearest(
                            ev.ChannelId,
                            ev.RawNotifyEvent.EventTime,
                            out width, out height, out stride,
                            out angle, out pixels, out _, FrameSearchDirection.Nearest))
                    {
                        // The bitmap, the slot record and the container are WPF objects, so they
                        // are built on the dispatcher thread.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(
                            (Action)delegate {

                                // The archived pixels are read as 24-bit BGR at 96 DPI with the
                                // stride the archive returned.
                                var fbmp = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgr24, null,
                                    pixels, stride);

                                // The fractional face rectangle is scaled to pixels and truncated.
                                // For example, FaceLeft 0.25 and FaceWidth 0.1 on a 640-pixel-wide
                                // frame give x 160 and width 64.
                                var bmp = new CroppedBitmap(fbmp,
                                    new Int32Rect((int)(ev.RawNotifyEvent.FaceLeft * fbmp.PixelWidth), (int)(ev.RawNotifyEvent.FaceTop * fbmp.PixelHeight),
                                    (int)(ev.RawNotifyEvent.FaceWidth * fbmp.PixelWidth), (int)(ev.RawNotifyEvent.FaceHeight * fbmp.PixelHeight)));

                                var frame = BitmapFrame.Create(bmp);

                                var isr = new InterceptSlotRecord()
                                {
                                    AutoRemove = !ev.IsAlarm,
                                    Photo = frame,
                                };

                                // The caption is built from the same parts and in the same order
                                // as the event's Comment. If all parts are empty it falls back to
                                // "-".
                                if (!string.IsNullOrEmpty(ev.RawNotifyEvent.LastName))
                                {
                                    isr.LastName = ev.RawNotifyEvent.LastName;
                                    isr.LFP = ev.RawNotifyEvent.LastName;
                                }

                                if (!string.IsNullOrEmpty(ev.RawNotifyEvent.FirstName))
                                {
                                    isr.FirstName = ev.RawNotifyEvent.FirstName;
                                    if (string.IsNullOrEmpty(isr.LFP))
                                        isr.LFP = ev.RawNotifyEvent.FirstName;
                                    else
                                        isr.LFP += " " + ev.RawNotifyEvent.FirstName;
                                }

                                if (!string.IsNullOrEmpty(ev.RawNotifyEvent.Patronymic))
                                {
                                    isr.Patronymic = ev.RawNotifyEvent.Patronymic;
                                    if (string.IsNullOrEmpty(isr.LFP))
                                        isr.LFP = ev.RawNotifyEvent.Patronymic;
                                    else
                                        isr.LFP += " " + ev.RawNotifyEvent.Patronymic;
                                }

                                if (string.IsNullOrEmpty(isr.LFP))
                                    isr.LFP = "-";

                                // Only identified faces get a click handler. A click opens the
                                // catalog on that person and then removes the slot.
                                if (ev.RawNotifyEvent.IsIdentified)
                                {
                                    isr.PersonId = ev.RawNotifyEvent.FaceId;

                                    isr.IsClickable = true;
                                    isr.SlotClicked += delegate (object sender, EventArgs args) {
                                        IdentMenuItem.Instance.OnClicked();
                                        IdentMenuItem.Instance.MainWindow.ShowInCatalog(isr);
                                        _slotsContainer.RemoveSlot(isr);
                                    };
                                }

                                // This overrides the AutoRemove set in the initializer, with the
                                // same value. Alarm slots stay until clicked and are dark red.
                                // Others remove themselves and are dark green, both with alpha
                                // 190.
                                if (ev.IsAlarm)
                                {
                                    isr.AutoRemove = false;
                                    isr.BackgroundColor = new SolidColorBrush(Color.FromArgb(190, 139, 0, 0));
                                }
                                else
                                {
                                    isr.AutoRemove = true;
                                    isr.BackgroundColor = new SolidColorBrush(Color.FromArgb(190, 0, 100, 0));
                                }

                                _slotsContainer.AddSlot(isr);

                            }, SDKCommon.DefaultPluginDispatcherPriority);
                    }
                }
            } catch (ThreadAbortException)
			{
			} catch (Exception e)
			{
                // Any exception other than a thread abort is logged and ends the loop. Queued
                // events are then no longer processed.
                Log.AlrLogMgr.LogException(e, string.Empty);
			}
		}

		/// <summary>
		/// Ignores events of other types. A face event is queued in three cases: all-faces mode;
		/// intercept mode with an alarm; recognized-only mode with an identified face. In
		/// none-faces mode nothing matches, so nothing is queued.
		/// </summary>
		public override void ProcessEvent(Guid chId, RawEvent chEv, bool isAlarm)
		{
			if (!_readyFlag)
				return;

			if (chEv as FaceDetectedNotifyEvent != null)
			{
				if ((isAlarm && _maShowInterceptFaces.IsChecked) ||
				    _maShowAllFaces.IsChecked ||
                    (_maShowOnlyRecognizedFaces.IsChecked && (chEv as FaceDetectedNotifyEvent).IsIdentified == true))
					_eventsQueue.Enqueue(new ChannelEvent(chId, chEv as FaceDetectedNotifyEvent, isAlarm));
			}
		}

		public override void Clear()
		{
			// Opening and closing a render context at once leaves the drawing visual empty. The
			// photo slots are not touched.
			_drawingVisual.RenderOpen().Close();
		}

		public override DrawingVisual RenderVisual
		{
			get
			{
				return _drawingVisual;
			}
		}

		/// <summary>
		/// Switches to recognized-only mode through the same path as the menu, so the check marks
		/// and the settings stay in step.
		/// </summary>
		protected void SetPresentationMode()
		{
			_maShowOnlyRecognizedFaces.IsChecked = true;
			FaceModeOnValueChanged(FaceClientViewModes.ShowOnlyRecognized);
		}

		#endregion
	}
}
