/*
 * Draws the plate recognition overlay on a channel's video: a row of recognized-plate slots,
 * barrier open and close buttons, and a short status message. ProcessEvent runs on the caller's
 * thread. It shows unrecognized-plate and barrier events directly through the dispatcher, and
 * queues recognized plates that pass the current view mode. A background thread takes events from
 * the queue, reloads the database caches, works out group colours, and has the dispatcher add a
 * slot. Events are dropped until the first container resize sets the ready flag, and Release ends
 * the worker by setting _terminated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Gardalor;
using AutoVPRSPlugin;
using AutoVPRSPlugin.Core.Commands.Barrier;
using AutoVPRSPlugin.Database;
using CommonTools.DataQueue;
using Localization;
using Strings = Localization.Strings;
using GUISDK.Controls;
using PlateRecognition.Common;
using PlateRecognition.Common.Database;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using System.Windows.Input;

namespace PlateRecognition.Client.Visualisator
{
   public class PlateInfoVisualizer : PluginVisualiser
   {
      #region PrivateFields

      /// <summary>
      /// Hides the status message 2 s after it appears. Every message stops and restarts the timer,
      /// so the newest message always gets the full 2 s.
      /// </summary>
      private DispatcherTimer _removeTimer;
      /// <summary>
      /// Checked by the worker loop on each pass; set by Release and by the finalizer.
      /// </summary>
      private bool _terminated;
      /// <summary>
      /// Set by UserControlsContainerSizeChanged once slot sizes are known; until then ProcessEvent
      /// drops all events.
      /// </summary>
      private bool _readyFlag;
      private Thread _workThread;
      private Guid _channelId;
      private Panel _userControlsContainer;
      private IPluginToolSet _toolSet;
      /// <summary>
      /// Copy of the barrier menu's check state, used to decide button visibility when selection
      /// changes.
      /// </summary>
      private bool _showBarrier;
      /// <summary>
      /// True when no open command is being sent; a click sets it to false until its thread-pool
      /// work finishes, so repeated clicks send only one command.
      /// </summary>
      private bool _barrierOpenCommandHandled = true;
      private bool _barrierCloseCommandHandled = true;
      private readonly DrawingVisual _drawingVisual = new DrawingVisual();
      /// <summary>
      /// Hands plate events from ProcessEvent to the worker thread.
      /// </summary>
      private readonly DataQueue<PlateChannelEvent> _eventsQueue = new DataQueue<PlateChannelEvent>(10, false, false);
      private readonly InterceptSlotsContainer _slotsContainer = new InterceptSlotsContainer();
      private PlateVisualizerParams _visualizerParams = null;

      private MenuAction _maShowBarrier;
      private MenuAction _maShowAllPlates;
      private MenuAction _maShowInterceptPlates;
      private MenuAction _maShowNonePlates;

      /// <summary>
      /// Bottom offset of the slot container while the draw panel is selected.
      /// </summary>
      private const int SlotsContainerMargin = 40;

      #endregion

      #region Construct

      public PlateInfoVisualizer(Guid pluginId)
       : base(pluginId)
      {

      }

      #endregion

      #region Visualizer Construct Destruct

      public override DrawingVisual NullableDrawingVisual => _drawingVisual;

      /// <summary>
      /// The order matters: _toolSet and _visualizerParams must be set before InitMenuItems reads
      /// them, and the slot container must be in the panel before the timer and worker thread can
      /// show anything.
      /// </summary>
      public override void Initialize(Guid channelId, IPluginToolSet toolSet, IPluginVisualizerSet visualizerSet)
      {
         base.Initialize(channelId, toolSet, visualizerSet);

         this._channelId = channelId;
         this._toolSet = toolSet;

         PluginVisualizerParams visualizerParams = visualizerSet.VisualizeParams;
         // Creates the params on first use and stores them back into the shared visualizer set, so
         // later reads of ParamsRef get the same instance.
         if (visualizerParams.ParamsRef == null)
         {
            visualizerParams.ParamsRef = PlateVisualizerParams.Create();
         }

         this._visualizerParams = visualizerParams.ParamsRef as PlateVisualizerParams;

         InitMenuItems();

         base.DrawPanel.AddVisual(this._drawingVisual);
         base.DrawPanel.SelectionChanged += DrawPanelOnSelectionChanged;

         //если не указать, то в показывается растянутый
         Canvas.SetBottom(_slotsContainer, 0);

         this._userControlsContainer = visualizerSet.ControlsContrainer;
         this._userControlsContainer.SizeChanged += UserControlsContainerSizeChanged;
         this._userControlsContainer.Children.Add(_slotsContainer);

         // This DispatcherTimer constructor starts the timer at once, which is why Stop is called
         // right after it.
         _removeTimer = new DispatcherTimer(TimeSpan.FromSeconds(2), SDKCommon.DefaultPluginDispatcherPriority, (snd, args) =>
         {
            try
            {
               DispatcherTimer timer = snd as DispatcherTimer;

               if (timer != null)
               {
                  timer.Stop();
               }

               _slotsContainer.GrdMessage.Visibility = System.Windows.Visibility.Hidden;
               _slotsContainer.TxbMessage.Text = "";
            }
            catch (Exception e)
            {
               PlateRecognitionCommon.Logger.LogError($"hnytkik {e}");
            }
         }, Application.Current.Dispatcher);

         _removeTimer.Stop();

         _slotsContainer.OpenBtn.PreviewMouseDown += OpenBtnOnPreviewMouseDown;
         _slotsContainer.CloseBtn.PreviewMouseDown += CloseBtnOnPreviewMouseDown;

         // The thread is a background thread, so it does not keep the process running.
         this._workThread = new Thread(ProcessEventFunc) { IsBackground = true, Priority = SDKCommon.DefaultPluginThreadPriority };
         this._workThread.Start();
      }

      /// <summary>
      /// When the panel is not selected both buttons are hidden. When it is selected they are shown
      /// only if barrier control is switched on; otherwise they keep their current visibility.
      /// </summary>
      private void DrawPanelOnSelectionChanged( bool isSelected )
      {
         Canvas.SetBottom( _slotsContainer, isSelected ? SlotsContainerMargin : 0 );

         if( !isSelected )
         {
            _slotsContainer.OpenBtn.Visibility = Visibility.Hidden;
            _slotsContainer.CloseBtn.Visibility = Visibility.Hidden;
         }

         if (_showBarrier & isSelected)
         {
            _slotsContainer.OpenBtn.Visibility = Visibility.Visible;
            _slotsContainer.CloseBtn.Visibility = Visibility.Visible;
         }
      }

      /// <summary>
      /// Only three kinds of event are handled: plate recognitions, barrier-closed and
      /// barrier-opened. Any other event is ignored.
      /// </summary>
      public override void ProcessEvent(Guid chnId, RawEvent chEv, bool isAlarm)
      {
         if (!this._readyFlag)
         {
            return;
         }

         if (chEv is PlateRecognizedEvent)
         {
            PlateRecognizedEvent plateRecognizedEvent = (PlateRecognizedEvent)chEv;
            // An unrecognized plate gets a status message and no slot.
            if (plateRecognizedEvent.IsUnrecognizedPlateEvent)
            {
               Application.Current.Dispatcher.BeginInvoke(new Action(() =>
               {
                  _removeTimer.Stop();

                  _slotsContainer.TxbMessage.Text = Strings.AutoVPRSPlugin.PlateEvent.UnrecognizedPlateTextWithTransfer1
                     + "\n" + Strings.AutoVPRSPlugin.PlateEvent.UnrecognizedPlateTextWithTransfer2;
                  _slotsContainer.GrdMessage.Visibility = Visibility.Visible;

                  _removeTimer.Start();
               }), SDKCommon.DefaultPluginDispatcherPriority);

               return;
            }

            // All-plates mode queues every plate. Intercept mode queues only alarm plates, and
            // none mode queues nothing. For example, isAlarm false in intercept mode drops the
            // event.
            if (((isAlarm && _maShowInterceptPlates.IsChecked) || _maShowAllPlates.IsChecked))
            {
               PlateChannelEvent newEvent = new PlateChannelEvent(plateRecognizedEvent, isAlarm);
               this._eventsQueue.Enqueue(newEvent);
            }
         }
         else if (chEv is SignBarrierClosedEvent || chEv is SignBarrierOpenedEvent)
         {
            if (chEv is SignBarrierClosedEvent)
            {
               Application.Current.Dispatcher.BeginInvoke(new Action(() =>
               {
                  _removeTimer.Stop();

                  _slotsContainer.TxbMessage.Text = Strings.AutoVPRSPlugin.PlateInfoVisualizer.Close;
                  _slotsContainer.GrdMessage.Visibility = Visibility.Visible;

                  _removeTimer.Start();
               }), SDKCommon.DefaultPluginDispatcherPriority);
            }
            else
            {
               Application.Current.Dispatcher.BeginInvoke(new Action(() =>
               {
                  _removeTimer.Stop();

                  _slotsContainer.TxbMessage.Text = Strings.AutoVPRSPlugin.PlateInfoVisualizer.Open;
                  _slotsContainer.GrdMessage.Visibility = Visibility.Visible;

                  _removeTimer.Start();
               }), SDKCommon.DefaultPluginDispatcherPriority);
            }
         }
      }

      /// <summary>
      /// Opening and then closing a render context without drawing leaves the visual empty.
      /// </summary>
      public override void Clear()
      {
         DrawingContext context = this._drawingVisual.RenderOpen();
         context.Close();
      }

      /// <summary>
      /// Unhooks handlers, removes the slot container, clears and disposes the queue, empties the
      /// visual, and then sets _terminated so the worker loop exits. An exception is logged and not
      /// rethrown.
      /// </summary>
      public override void Release()
      {
         try
         {
            _slotsContainer.OpenBtn.PreviewMouseDown -= OpenBtnOnPreviewMouseDown;
            _slotsContainer.CloseBtn.PreviewMouseDown -= CloseBtnOnPreviewMouseDown;

            this.DrawPanel.SelectionChanged -= DrawPanelOnSelectionChanged;
            this._userControlsContainer.SizeChanged -= UserControlsContainerSizeChanged;
            this._userControlsContainer.Children.Remove(this._slotsContainer);

            this._eventsQueue.Clear();
            this._eventsQueue.Dispose();

            DrawingContext context = this._drawingVisual.RenderOpen();
            context.Close();

            this._terminated = true;
            base.Release();
         }
         catch (Exception e)
         {
            PlateRecognitionCommon.Logger.LogException(e, "Не удалось закрыть PlateInfoVisualizer.");
         }
      }

      ~PlateInfoVisualizer()
      {
         this._terminated = true;
      }

      /// <summary>
      /// Builds the plugin menu from the channel settings. The plate-mode submenu is visible when
      /// plate analysis is enabled, or when a toolset exists but its settings are not
      /// ChannelSettings. The barrier item needs both barrier control and manual barrier control
      /// enabled.
      /// </summary>
      private void InitMenuItems()
      {
         bool isPluginSettingsEnabled = false;
         if( this._toolSet != null )
         {
            ChannelSettings channelSettings = _toolSet.GetPluginSettings( _channelId, base.PluginId ).channelSpecificSettings as ChannelSettings;
            if( channelSettings != null )
            {
               if( channelSettings.PluginPlateAnaliseEnabled )
               {
                  isPluginSettingsEnabled = true;
               }
            }
            else
            {
               isPluginSettingsEnabled = true;
            }
         }

         this._maShowAllPlates = new MenuAction( null )
         {
            IsCheckable = true,
            Header = Strings.AutoVPRSPlugin.PlateInfoVisualizer.ViewAllPlates,
            IsChecked = _visualizerParams.ViewMode == PlateClientViewModes.PCViewAllPlates,
            Command = new RelayCommand( ShowPlateOnValueChanged ),
            CommandParameter = PlateClientViewModes.PCViewAllPlates
         };

         this._maShowInterceptPlates = new MenuAction( null )
         {
            IsCheckable = true,
            Header = Strings.AutoVPRSPlugin.PlateInfoVisualizer.ViewInterceptPlates,
            IsChecked = _visualizerParams.ViewMode == PlateClientViewModes.PCViewInterceptPlates,
            Command = new RelayCommand( ShowPlateOnValueChanged ),
            CommandParameter = PlateClientViewModes.PCViewInterceptPlates
         };

         this._maShowNonePlates = new MenuAction( null )
         {
            IsCheckable = true,
            Header = Strings.AutoVPRSPlugin.PlateInfoVisualizer.ShowNonePlates,
            IsChecked = _visualizerParams.ViewMode == PlateClientViewModes.PCViewNonePlates,
            Command = new RelayCommand( ShowPlateOnValueChanged ),
            CommandParameter = PlateClientViewModes.PCViewNonePlates
         };

         MenuAction vprsMenuAction = new MenuAction( 3, int.MaxValue - 1, null )
         {
            Header = Strings.AutoVPRSPlugin.PlateInfoVisualizer.MenuItem,
            IsPlugin = true
         };

         MenuAction plateVisualizerMenuAction = new MenuAction( null ) 
         { 
            Header = Strings.AutoVPRSPlugin.PlateInfoVisualizer.Header,
            Visibility = isPluginSettingsEnabled ? Visibility.Visible : Visibility.Collapsed
         };

         plateVisualizerMenuAction.Items.Add( _maShowAllPlates );
         plateVisualizerMenuAction.Items.Add( _maShowInterceptPlates );
         plateVisualizerMenuAction.Items.Add( _maShowNonePlates );

         vprsMenuAction.Items.Add( plateVisualizerMenuAction );

         bool isShowBarrierControlAvailable = false;
         if( this._toolSet != null )
         {
            ChannelSettings channelSettings = _toolSet.GetPluginSettings( _channelId, base.PluginId ).channelSpecificSettings as ChannelSettings;
            if( channelSettings != null )
            {
               if( channelSettings.PluginBarrierControlEnabled && channelSettings.PluginBarrierManualControlEnabled )
               {
                  isShowBarrierControlAvailable = true;
               }
            }
         }

         this._maShowBarrier = new MenuAction( null )
         {
            IsCheckable = true,
            Header = Strings.AutoVPRSPlugin.PlateEvent.BarrierControl,
            IsChecked = this._visualizerParams.IsShowBarrier,
            Command = new RelayCommand( ShowBarrierOnValueChanged ),
            Visibility = isShowBarrierControlAvailable ? Visibility.Visible : Visibility.Collapsed
         };
         // Applies the stored barrier choice to the buttons; the call that follows then hides
         // them, treating the panel as unselected.
         ShowBarrierOnValueChanged( null );
         DrawPanelOnSelectionChanged( false );

         vprsMenuAction.Items.Add( this._maShowBarrier );

         // The top menu is registered only when at least one of its items is visible.
         bool needToradeInMenu = isShowBarrierControlAvailable || isPluginSettingsEnabled;
         if ( needToradeInMenu )
         {
            RegisterPluginMenuAction( vprsMenuAction );
         }
      }

      /// <summary>
      /// The parameter is the clicked item's CommandParameter mode. All three check states are set,
      /// so exactly one mode item stays checked and matches the stored ViewMode.
      /// </summary>
      private void ShowPlateOnValueChanged( object o )
      {
          PlateClientViewModes plateClientViewMode = (PlateClientViewModes)o;

          _visualizerParams.ViewMode = plateClientViewMode;
          _maShowAllPlates.IsChecked = plateClientViewMode == PlateClientViewModes.PCViewAllPlates;
          _maShowInterceptPlates.IsChecked = plateClientViewMode == PlateClientViewModes.PCViewInterceptPlates;
          _maShowNonePlates.IsChecked = plateClientViewMode == PlateClientViewModes.PCViewNonePlates;
      }

      /// <summary>
      /// Reads the menu item's check state rather than the command parameter, which is null when
      /// called from InitMenuItems. It stores the state and sets button visibility at once, whether
      /// or not the panel is selected.
      /// </summary>
      private void ShowBarrierOnValueChanged( object o )
      {
         this._visualizerParams.IsShowBarrier = _maShowBarrier.IsChecked;
         this._showBarrier = _maShowBarrier.IsChecked;
         if( _visualizerParams.IsShowBarrier  )
         {
            _slotsContainer.OpenBtn.Visibility = Visibility.Visible;
            _slotsContainer.CloseBtn.Visibility = Visibility.Visible;
         }
         else
         {
            _slotsContainer.OpenBtn.Visibility = Visibility.Hidden;
            _slotsContainer.CloseBtn.Visibility = Visibility.Hidden;
         }
      }

      /// <summary>
      /// Marking the event handled keeps the click from reaching the panel beneath. A click while
      /// an earlier open is still being sent returns at once.
      /// </summary>
      private void OpenBtnOnPreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
      {
         e.Handled = true;

         if (_barrierOpenCommandHandled == true)
         {
            _barrierOpenCommandHandled = false;
         }
         else
         {
            return;
         }

         List<Guid> cchnIds = new List<Guid>() { this._channelId };
         // The command is sent on the thread pool so the UI thread is not blocked. The "Opening"
         // message appears only if sending returned without an exception.
         ThreadPool.QueueUserWorkItem(new WaitCallback((a) =>
         {
            try
            {
               if (_toolSet != null)
               {
                  _toolSet.SendChannelsCommand(PluginId, cchnIds, new RaiseBarrierCmd());

                  Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                  {
                     _removeTimer.Stop();

                     _slotsContainer.TxbMessage.Text = Strings.AutoVPRSPlugin.PlateInfoVisualizer.Opening;
                     _slotsContainer.GrdMessage.Visibility = Visibility.Visible;

                     _removeTimer.Start();
                  }), SDKCommon.DefaultPluginDispatcherPriority);
               }

            }
            catch (Exception exception)
            {
               PlateRecognitionCommon.Logger.LogException(exception, "Ошибка при попытке открыть шлагбаум");
            }
            finally
            {
               // Set again whether or not sending succeeded, so later clicks are accepted.
               _barrierOpenCommandHandled = true;
            }

         }));
      }

      /// <summary>
      /// Works the same way as the open handler, with its own in-flight flag, so open and close can
      /// be in flight at the same time.
      /// </summary>
      private void CloseBtnOnPreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
      {
         e.Handled = true;

         if (_barrierCloseCommandHandled == true)
         {
            _barrierCloseCommandHandled = false;
         }
         else
         {
            return;
         }

         List<Guid> cchnIds = new List<Guid>() { this._channelId };
         ThreadPool.QueueUserWorkItem(new WaitCallback((a) =>
         {
            try
            {
               if (_toolSet != null)
               {
                  _toolSet.SendChannelsCommand(PluginId, cchnIds, new LowerBarrierCmd());

                  Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                  {
                     _removeTimer.Stop();
                     _slotsContainer.TxbMessage.Text = Strings.AutoVPRSPlugin.PlateInfoVisualizer.Closing;
                     _slotsContainer.GrdMessage.Visibility = Visibility.Visible;

                     _removeTimer.Start();
                  }), SDKCommon.DefaultPluginDispatcherPriority);
               }

            }
            catch (Exception exception)
            {
               PlateRecognitionCommon.Logger.LogException(exception, "Ошибка при попытке закрыть шлагбаум");
            }
            finally
            {
               // Set again whether or not sending succeeded, so later clicks are accepted.
               _barrierCloseCommandHandled = true;
            }
         }));
      }


      #endregion

      #region PrivateMethods

      /// <summary>
      /// Matches by substring: each database group whose name occurs anywhere in the event's Groups
      /// string adds its colour. For example, "A,B" with groups A and B gives two colours, and a
      /// group named "A" also matches "AB". An empty string, or no match, gives a single Black.
      /// </summary>
      private List<Color> GetGroupsColorForEvent( PlateChannelEvent ev )
      {
         List<Color> groupsColors = new List<Color>();

         string groups = ev.RawEvent.Groups;
         if (groups.Length > 0)
         {
            List<DBGroup> dbGroups = DbClient.GetGroups();
            bool groupResult = false;
            foreach (DBGroup group in dbGroups)
            {
               if (groups.Contains(group.Name))
               {
                  groupResult = true;
                  groupsColors.Add(group.GetColor());
               }
            }

            if (groupResult == false)
            {
               groupsColors.Add(Colors.Black);
            }
         }
         else
         {
            groupsColors.Add(Colors.Black);
         }

         return groupsColors;
      }

      /// <summary>
      /// Alarm plates get a red border and stay until clicked; other plates get a dark grey border
      /// and are auto-removed. Only identified cars are clickable. With editing access, a click
      /// reloads the caches and opens the car in the catalog if it still exists. Either way, the
      /// click removes the slot.
      /// </summary>
      private InterceptSlotRecord CreateInterceptSlotRecord(PlateChannelEvent ev, List<Color> groupsColors)
      {
         InterceptSlotRecord isr = new InterceptSlotRecord() { SourcePlateString = ev.RawEvent.PlateText, CarId = ev.RawEvent.CatalogId };

         if (ev.IsAlarm)
         {
            isr.AutoRemove = false;
            isr.BorderBrush = new SolidColorBrush(Colors.Red);
         }
         else
         {
            isr.AutoRemove = true;
            isr.BorderBrush = new SolidColorBrush(Colors.DarkGray);
         }

         isr.Colors = groupsColors;

         if (ev.RawEvent.IsIdentified)
         {
            isr.IsClickable = true;

            if (PlateRecognitionMenuItem.Instance.CanAccessEditingAnalystPluginsInClient)
               isr.SlotClicked += (snd, args) =>
               {
                  DbClient.GroupsReInitialize();
                  DbClient.CarsReInitialize(null, 0, 0);

                  if (isr.CarId.HasValue && DbClient.GetCar(isr.CarId.Value) != null)
                  {
                     PlateRecognitionMenuItem.Instance.OnClicked();
                     PlateRecognitionMenuItem.Instance.MainWindow.ShowInCatalog(isr.CarId, isr.SourcePlateString);
                  }

                  _slotsContainer.RemoveSlot(isr);
               };
            else
               isr.SlotClicked += (snd, args) =>
               {
                  _slotsContainer.RemoveSlot(isr);
               };
         }

         return isr;
      }

      /// <summary>
      /// The database reload and colour lookup run on this thread. The slot record is built and
      /// added on the UI thread because it creates brushes and changes the container.
      /// </summary>
      private void ProcessEventFunc()
      {
         try
         {
            while (true)
            {
               if (_terminated)
               {
                  break;
               }

               // Dequeue may return null, which is skipped; the loop then checks _terminated
               // again.
               PlateChannelEvent ev = this._eventsQueue.Dequeue(500);
               if (ev != null)
               {
                  DbClient.GroupsReInitialize();
                  DbClient.CarsReInitialize(null, 0, 0);

                  List<Color> groupsColors = this.GetGroupsColorForEvent(ev);

                  Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                  {
                     var slot = this.CreateInterceptSlotRecord(ev, groupsColors);
                     _slotsContainer.AddSlot(slot);
                  }), SDKCommon.DefaultPluginDispatcherPriority);
               }
            }
         }
         catch (ThreadAbortException)
         {
         }
         catch (Exception e)
         {
            PlateRecognitionCommon.Logger.LogException(e, string.Empty);
         }
      }

      /// <summary>
      /// Slot size is a quarter of the container's smaller side, but at least 80. For example,
      /// 600×400 gives min 400, slot 100, MaxSlots 6 and a bar height of max(25, 35) = 35. A
      /// 200×200 container gives slot 80 and MaxSlots 2.
      /// </summary>
      private void UserControlsContainerSizeChanged(object sender, SizeChangedEventArgs e)
      {
         Panel userControlsContainer = (Panel)sender;
         if (userControlsContainer == null)
         {
            return;
         }

         double min = Math.Min(userControlsContainer.ActualWidth, userControlsContainer.ActualHeight);

         double slotSize = 0;

         if (min / 4 > 80)
         {
            slotSize = min / 4;
         }
         else
         {
            slotSize = 80;
         }

         if (Math.Abs(slotSize) < 0.01)
         {
            _readyFlag = false;
         }
         else
         {
            _slotsContainer.SlotSize = slotSize;
            _slotsContainer.MaxSlots = (int)(userControlsContainer.ActualWidth / slotSize);

            _slotsContainer.Width = userControlsContainer.ActualWidth;
            _slotsContainer.SpContainer.Height = Math.Max(slotSize / 4, 35);
            _slotsContainer.SpContainer.Width = userControlsContainer.ActualWidth;
            _readyFlag = true;
         }

         // Leaves 28 units at the top of the container, and never goes below 0 for small
         // containers.
         _slotsContainer.Height = Math.Max(0, userControlsContainer.ActualHeight - 28);
      }

      #endregion
   }
}
