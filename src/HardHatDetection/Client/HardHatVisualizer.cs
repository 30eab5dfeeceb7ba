/*
 * Draws hard-hat detection results over a channel's video: alert zones from the channel settings,
 * a box for each tracked person, and text labels for a missing hard hat, vest or workwear.
 * Initialize must run first. It attaches the drawing visual to the host panel, loads the shared
 * VisualizerParams and the zones, and builds the plugin menu. ProcessEvent then fills
 * _localAlarmObjects, either from the tracker's state list in real time or from one state rebuilt
 * from an alert event in archive mode. Each update calls Redraw, which repaints the whole visual
 * from that list. Menu toggles flip VisualizerParams flags and repaint, and status events go to
 * WarningViewModel for the notification panel.
 */
using Gardalor;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using CommonTools.Algorithms.Tracking;
using GUISDK;
using RelayCommand = GUISDK.Controls.RelayCommand;
using GUISDK.Plugins.Tracking;
using GUISDK.Themes;
using HardHatDetection.Common;
using HardHatDetection.Common.Events;
using HardHatDetection.Common.TrajectoryStates;
using Localization;
using Strings = Localization.Strings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace HardHatDetection.Client
{
    class HardHatVisualizer : PluginVisualiser
    {
        private readonly DrawingVisual _drawingVisual;

        /// <summary>
        /// Current objects to draw, each a tracked state paired with its alert zone, where the zone
        /// may be null. The event handlers replace its contents, and every Redraw reads it.
        /// </summary>
        private readonly List<Tuple<TrajectoryState, AlertZone>> _localAlarmObjects;
        private List<AlertZone> _alertZones;

        private IDrawingPanel _infoPanel;
        /// <summary>
        /// The instance is held on visSet.VisualizeParams, so menu changes to these flags are made
        /// on that host-held object rather than on a private copy.
        /// </summary>
        private VisualizerParams _params;
        private readonly NotificationPanel _controlsView;
        private readonly WarningViewModel _componentsViewModel;
        private MenuAction _showWarningAction;

        public override DrawingVisual RenderVisual => _drawingVisual;

        public HardHatVisualizer(Guid channelId) : base(channelId)
        {
            // Stays null when the channel settings are not ChannelSpecificSettings. Drawing zones
            // and the archive lookup then skip it.
            _alertZones = null;
            _localAlarmObjects = new List<Tuple<TrajectoryState, AlertZone>>();
            _drawingVisual = new DrawingVisual();

            _controlsView = new NotificationPanel();
            _componentsViewModel = new WarningViewModel();
            // The panel shows WarningText through this data context; it is only added to
            // ControlsContrainer in Initialize.
            _controlsView.DataContext = _componentsViewModel;
        }


        public override void Initialize(Guid channelId, IPluginClientToolSet toolSet, IPluginVisualizerSet visSet)
        {
            base.Initialize(channelId, toolSet, visSet);
            _infoPanel = visSet.DrawingPanel;
            _infoPanel.AddVisual(_drawingVisual);

            ControlsContrainer.Children.Add(_controlsView);


            var paramsRef = visSet.VisualizeParams;
            // If the host holds no params yet, a default VisualizerParams is stored there. The
            // cast below expects any existing object to be of that type.
            if (paramsRef.ParamsRef == null)
                paramsRef.ParamsRef = new VisualizerParams();

            _params = (VisualizerParams)paramsRef.ParamsRef;

            var supportPluginGuid = Guid.Parse("AC4507D5-3F91-43B2-BD43-7832E7A984AD");
            // Zones come from the settings registered under the same GUID as in
            // HardHatDetectionPlugin. Any other settings type leaves _alertZones null, so no
            // static zones are drawn and archive events get no zone.
            if (PluginClientToolset.ConfigReader.GetFullPluginSettingsForChannel(supportPluginGuid, channelId).channelSpecificSettings is ChannelSpecificSettings coreChannelSettings)
            {
                _alertZones = coreChannelSettings.AlertInfos.Select(info => info.AlertZone).ToList();
            }

            // Must follow the _params assignment, because every menu item reads its initial check
            // state from _params.
            PopulateControls();
            // Unsubscribed in Release.
            ControlsContrainer.SizeChanged += ControlsContrainer_SizeChanged;
        }

        public override void ProcessEvent(Guid channelId, RawEvent channelEvent, bool isAlarm)
        {
            // Archive mode rebuilds one object from an alert event, while live mode takes the
            // tracker's full state list.
            if (ArchiveMode)
                DrawAlarmObjectInArchive(channelEvent);
            else
            {
                DrawAlarmObjectsRealTime(channelEvent);
            }

            // Warnings are forwarded only while the menu switch is on; while it is off, status
            // events never reach the view model.
            if ((channelEvent is StatusEvent) && (_params.ShowWarningMessages))
                _componentsViewModel.UpdateWarnings((StatusEvent)channelEvent);
        }

        public override void Clear()
        {
            // Opening and closing a drawing context with nothing drawn empties the visual.
            // _localAlarmObjects keeps its entries, so the next Redraw, such as one from a menu
            // toggle or a resize, paints them again.
            _drawingVisual.RenderOpen().Close();
        }

        public override void Release()
        {
            ControlsContrainer.SizeChanged -= ControlsContrainer_SizeChanged;
            base.Release();
        }

        private void ControlsContrainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var contrainer = (Panel)sender;
            if (contrainer == null)
                return;


            // Below 370 units wide the panel is collapsed and no repaint happens. Otherwise it
            // takes the container height and is 30 narrower: an 800 by 450 container gives a 770
            // by 450 panel.
            if (contrainer.ActualWidth < 370)
            {
                _controlsView.Visibility = Visibility.Collapsed; //не содержит элементов, которые нужно отображать
            }
            else
            {
                _controlsView.Visibility = Visibility.Visible;
                _controlsView.Height = contrainer.ActualHeight;
                _controlsView.Width = contrainer.ActualWidth - 30; // каменты что находятся на одной линии с кнопкой меню
                Redraw();
            }
        }

        private void Redraw()
        {
            // Repaints from scratch, because opening the visual discards its old content. Every
            // stored coordinate is a fraction of the frame, so the drawing panel's current size is
            // used.
            Size panelSize = new Size(_infoPanel.PanelWidth, _infoPanel.PanelHeight);
            using (DrawingContext dc = _drawingVisual.RenderOpen())
            {
                Draw(dc, panelSize, _localAlarmObjects);
            }
        }

        /// <summary>
        /// Closes the outline by starting from the last point, so N points give N segments, the
        /// final one joining the last point back to the first. The line is gray normally and red
        /// when inAlarm.
        /// </summary>
        private static void DrawPolygonZone(DrawingContext context, AlertZone zone, Size panelSize, bool inAlarm = false)
        {
            var pen = new Pen(new SolidColorBrush(inAlarm ? Colors.Red : Colors.Gray), 3);
            Point prevPointAbs = GetPointNormalized(zone.Points.Last(), panelSize);
            foreach (var point in zone.Points)
            {
                Point currentPointAbs = GetPointNormalized(point, panelSize);
                context.DrawLine(pen, prevPointAbs, currentPointAbs);
                prevPointAbs = currentPointAbs;
            }
        }

        private static void DrawAreaGuarded(DrawingContext context, AlertZone line, Size panelSize, bool inAlarm = false)
        {
            // Draws a two-point zone as one line plus direction arrows, using only the first two
            // points. A zone with no point list or fewer than two points draws nothing.
            if (line?.Points == null || line.Points.Count <= 1)
                return;
            var pen = new Pen(new SolidColorBrush(inAlarm ? Colors.Red : Colors.Gray), 3);
            Point p1 = GetPointNormalized(line.Points[0], panelSize);
            Point p2 = GetPointNormalized(line.Points[1], panelSize);

            context.DrawLine(pen, p1, p2);
            Point arrowLine1P1 = default(Point), arrowLine1P2 = default(Point), arrowLine2P1 = default(Point),
                arrowLine2P2 = default(Point), arrowLine3P1 = default(Point), arrowLine3P2 = default(Point);
            // Arrow choice by Direction: DirectionOne draws only the arrow computed with true,
            // DirectionSecond draws only the one computed with false, and any other value draws
            // both. The same six ref points are reused for each arrow.
            if (line.Direction != AlertZoneDirection.DirectionOne)
            {
                DrawArrowHelper.GetArrowCrd(false, p1.X, p1.Y, p2.X, p2.Y, ref arrowLine1P1, ref arrowLine1P2,
                    ref arrowLine2P1, ref arrowLine2P2, ref arrowLine3P1, ref arrowLine3P2);
                context.DrawLine(pen, arrowLine1P1, arrowLine1P2);
                context.DrawLine(pen, arrowLine2P1, arrowLine2P2);
                context.DrawLine(pen, arrowLine3P1, arrowLine3P2);
            }

            if (line.Direction != AlertZoneDirection.DirectionSecond)
            {
                DrawArrowHelper.GetArrowCrd(true, p1.X, p1.Y, p2.X, p2.Y, ref arrowLine1P1, ref arrowLine1P2,
                    ref arrowLine2P1, ref arrowLine2P2, ref arrowLine3P1, ref arrowLine3P2);
                context.DrawLine(pen, arrowLine1P1, arrowLine1P2);
                context.DrawLine(pen, arrowLine2P1, arrowLine2P2);
                context.DrawLine(pen, arrowLine3P1, arrowLine3P2);
            }
        }

        private static void DrawAlertZone(DrawingContext context, AlertZone alertZone, Size panelSize,
            bool inAlarm = false)
        {
            if (alertZone == null)
                return;
            // Picks the shape by point count: exactly two points gives a guarded line with arrows,
            // and any other count is drawn as a closed polygon.
            if (alertZone.Points.Count != 2)
            {
                DrawPolygonZone(context, alertZone, panelSize, inAlarm);
                return;
            }

            DrawAreaGuarded(context, alertZone, panelSize, inAlarm);
        }

        /// <summary>
        /// Stacks the labels upward from the box's top-left corner, 25 units apart at font size 20.
        /// For a box with Y 0.5 on a 1000-high panel, the first label sits at 475 and the second at
        /// 450.
        /// </summary>
        private static void DrawNoSafetyGearAlert(TrajectoryState trajectoryState, List<string> alarms, DrawingContext context, Size panelSize)
        {
            var brush2 = new SolidColorBrush(Colors.Red);

            var typeface = new Typeface(StyleDictionary.RegularFontFamily.Source);

            for (int i = 0; i < alarms.Count; i++)
            {
                var formattedText = new FormattedText(alarms[i], System.Globalization.CultureInfo.CurrentCulture,
                    System.Windows.FlowDirection.LeftToRight, typeface, 20, brush2);

                var point = new Point(
                    (trajectoryState.LastNodeRect.X) * panelSize.Width,
                    (trajectoryState.LastNodeRect.Y) * panelSize.Height - 25 * (i+1)
                );

                context.DrawText(formattedText, point);
            }
        }

        /// <summary>
        /// Layering order: static gray zones first, then for each object its box, its labels and
        /// its own zone coloured by alarm state. An object's zone therefore overdraws the static
        /// one.
        /// </summary>
        private void Draw(DrawingContext context, Size panelSize, IEnumerable<Tuple<TrajectoryState, AlertZone>> alarmStatesInfo)
        {
            Brush brushRed = new SolidColorBrush(Colors.Red);
            Brush brushViolet = new SolidColorBrush(Colors.Chartreuse);
            var penRed = new Pen(brushRed, 6);
            var penViolet = new Pen(brushViolet, 6);

            var typeface = new Typeface(StyleDictionary.RegularFontFamily.Source);



            if (_params.ShowAlertZones && _alertZones != null)
            {
                foreach (AlertZone alertZone in _alertZones)
                {
                    DrawAlertZone(context, alertZone, panelSize);
                }
            }

            foreach (var alarmStateInfo in alarmStatesInfo)
            {
                var trajectoryState = alarmStateInfo.Item1;
                var alertZone = alarmStateInfo.Item2;
                var alarmStrings = new List<string>();
                // Each state is cast to SafetyGearTrajectoryState, so every state in the list must
                // be of that type or the cast throws. Up to three labels can result, in this
                // order.
                if (((SafetyGearTrajectoryState)trajectoryState).HeadDetectionResult == HeadDetectionResultType.HumanWithoutHardHat)
                    alarmStrings.Add(Strings.Plugins.HardHatDetection.NoHardhat);
                if (((SafetyGearTrajectoryState)trajectoryState).SafetyVestResult == SafetyVestResultType.WithoutVest)
                    alarmStrings.Add(Strings.Plugins.HardHatDetection.NoSafetyVest);
                if (((SafetyGearTrajectoryState)trajectoryState).ClothesColorResult == ClothesColorResultType.NoMatchColor)
                    alarmStrings.Add(Strings.Plugins.HardHatDetection.WorkwearMissing);
                // An object counts as alarming while its Alarm flag is set or while
                // AlarmFrameCount is still above zero.
                var isAlarm = trajectoryState.Alarm || trajectoryState.AlarmFrameCount > 0;

                Pen pen = isAlarm ? penRed : penViolet;

                Rect rect = new Rect(
                    trajectoryState.LastNodeRect.X * panelSize.Width,
                    trajectoryState.LastNodeRect.Y * panelSize.Height,
                    trajectoryState.LastNodeRect.Width * panelSize.Width,
                    trajectoryState.LastNodeRect.Height * panelSize.Height);

                if (_params.ShowObjRects)
                {
                    context.DrawRectangle(null, pen, rect);
                    // Labels appear only in live mode, and only when boxes are shown.
                    if (!ArchiveMode)
                        DrawNoSafetyGearAlert(trajectoryState, alarmStrings, context, panelSize);
                }

                if (_params.ShowAlertZones)
                    DrawAlertZone(context, alertZone, panelSize, isAlarm);

                // In archive mode an alarming object's zone is drawn red even when zones are
                // switched off; when they are on, it is simply drawn red twice.
                if (ArchiveMode)
                {
                    if (isAlarm)
                    {
                        DrawAlertZone(context, alertZone, panelSize, true);
                    }
                }
            }
        }

        #region Menu
        /// <summary>
        /// Builds the detector submenu with three checkable items. The warning item is kept in a
        /// field because its handler reads that item's check state.
        /// </summary>
        private void PopulateControls()
        {
            var menu = new MenuAction(3, 0x7ffffffe, null)
            {
                Header = Strings.Plugins.HardHatDetection.DetectorTitle,
                IsPlugin = true
            };

            menu.Items.Add(_getShowRectsMenuItem());
            menu.Items.Add(_getShowAlertZonesMenuItem());
            _showWarningAction = _getShowWarningAction();
            menu.Items.Add(_showWarningAction);

            RegisterPluginMenuAction(menu);
        }

        /// <summary>
        /// Unlike the other two handlers, this reads the item's IsChecked instead of flipping the
        /// flag. Turning warnings off clears the shown text, but WarningViewModel keeps its
        /// accumulated event types. The first status event after turning warnings back on shows
        /// those types again.
        /// </summary>
        private void OnShowWarningChanged(object a)
        {
            var action = ((MenuItem)_showWarningAction);

            _params.ShowWarningMessages = action.IsChecked;
            if (!action.IsChecked)
                _componentsViewModel.ClearWarning();
        }

        private MenuAction _getShowWarningAction()
        {
            return new MenuAction()
            {
                IsCheckable = true,
                Header = Strings.Tracker.Visualisator.ShowWarningMessages,
                IsChecked = _params.ShowWarningMessages,
                Command = new RelayCommand(OnShowWarningChanged),
            };
        }

        private MenuAction _getShowRectsMenuItem()
        {
            return new MenuAction()
            {
                IsCheckable = true,
                Header = Strings.Plugins.HardHatDetection.ShowObjRects,
                IsChecked = _params.ShowObjRects,
                Command = new RelayCommand(OnToggleShowObjRects)
            };
        }

        private MenuAction _getShowAlertZonesMenuItem()
        {
            return new MenuAction()
            {
                IsCheckable = true,
                Header = Strings.Plugins.HardHatDetection.ShowAlertZones,
                IsChecked = _params.ShowAlertZones,
                Command = new RelayCommand(OnToggleShowAlertZones)
            };
        }

        /// <summary>
        /// Flips the flag instead of reading IsChecked, which relies on the item's check state and
        /// _params staying in step. The repaint applies the change at once.
        /// </summary>
        private void OnToggleShowObjRects(object parameter)
        {
            _params.ShowObjRects = !_params.ShowObjRects;
            Redraw();
        }
        private void OnToggleShowAlertZones(object parameter)
        {
            _params.ShowAlertZones = !_params.ShowAlertZones;
            Redraw();
        }
        #endregion

        #region Events

        private void DrawAlarmObjectInArchive(RawEvent channelEvent)
        {
            // Only a HardHatDetectionAlertEvent is used. Any other event returns before the list
            // is touched, so the last drawn object stays on screen.
            var baseAlarmEvent = channelEvent as HardHatDetectionAlertEvent;
            TrajectoryState alarmState = null;
            AlertZone alertZone = null;
            if (baseAlarmEvent != null)
            {
                // Each violation type sets only its own result and leaves the other two Undefined,
                // so an archived alert shows at most one kind of violation.
                var headDetectionResult = baseAlarmEvent.ViolationType == (int)ViolationType.NoHardHat ? HeadDetectionResultType.HumanWithoutHardHat : HeadDetectionResultType.Undefined;
                var safetyVestResult = baseAlarmEvent.ViolationType == (int)ViolationType.NoSafetyVest ? SafetyVestResultType.WithoutVest : SafetyVestResultType.Undefined;
                var clothesColorResult = baseAlarmEvent.ViolationType == (int)ViolationType.UniformColorMismatch ? ClothesColorResultType.NoMatchColor : ClothesColorResultType.Undefined;

                alarmState = new SafetyGearTrajectoryState(headDetectionResult, safetyVestResult, clothesColorResult, baseAlarmEvent.Rect, true, 1, true, false, false, 0, 0, 0);
                // The zone stays null if none matches the event's AlertZoneId.
                alertZone = _alertZones?.FirstOrDefault(a => a.ZoneId == baseAlarmEvent.AlertZoneId);
            }


            if (alarmState == null) return;

            // The archive display holds a single object, the latest alert.
            _localAlarmObjects.Clear();
            _localAlarmObjects.Add(new Tuple<TrajectoryState, AlertZone>(alarmState, alertZone));
            Redraw();
        }

        private void DrawAlarmObjectsRealTime(RawEvent channelEvent)
        {
            // Events other than TrajectoryStateVisualizationEvent leave the current objects as
            // they are.
            if (!(channelEvent is TrajectoryStateVisualizationEvent trackingVisualEvent))
                return;
            _localAlarmObjects.Clear();
            // States and AlertZones are paired by index, so AlertZones must have at least as many
            // entries as States. A null States list leaves the list empty, and the repaint then
            // shows only the static zones.
            if (trackingVisualEvent.States != null)
                for (int i = 0; i < trackingVisualEvent.States.Count; i++)
                    _localAlarmObjects.Add(new Tuple<TrajectoryState, AlertZone>(
                        trackingVisualEvent.States[i],
                        trackingVisualEvent.AlertZones[i]));

            Redraw();
        }

        /// <summary>
        /// Turns a point given as fractions of the frame into panel units; for example, (0.5, 0.25)
        /// on a 1920 by 1080 panel becomes (960, 270).
        /// </summary>
        private static Point GetPointNormalized(Point p, Size panelSize)
        {
            return new Point
            {
                X = p.X * panelSize.Width,
                Y = p.Y * panelSize.Height
            };
        }
        #endregion
    }
}
