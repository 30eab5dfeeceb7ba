/*
 * Draws face-recognition results for one video channel. Initialize picks one of two modes: an
 * archive draw panel gets a FaceViewerPhizController, and any other panel gets a
 * FaceViewerPanelController plus its menu actions and settings editor. ProcessEvent then sends
 * each incoming event by type. Face rectangles and debug tracks are painted onto a single
 * DrawingVisual shared with Clear. Server status and cache-loaded events go to the panel
 * controller, and face detection or high-temperature alarms go to whichever controllers exist.
 * Initialize has to run first, because ProcessEvent, Clear and the drawing helpers use the fields
 * it sets, and Release disposes both controllers.
 */
namespace FaceRecognition.Client.Visualizing
{
    using Strings = Localization.Strings;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;
    using Gardalor;
    using Gardalor.GUI;
    using Gardalor.RealTimeFrameProviding;
    using FaceRecognition.Client.Common;
    using FaceRecognition.Common;
    using FaceRecognition.Events;
    using GUISDK;
    using GUISDK.Controls;
    using GUISDK.Helpers;
    using GUISDK.Themes;
    using Localization;

    /// <summary>
    /// Визуализатор лиц.
    /// </summary>
    internal class FaceVisualizer : PluginVisualiser
    {
        /// <summary>
        /// Панель лиц.
        /// </summary>
        private FaceViewerPanelController _faceViewerPanelController;

        /// <summary>
        /// Визуализатор лиц для фиса.
        /// </summary>
        private FaceViewerPhizController _faceViewerPhizController;

        /// <summary>
        /// Меню - Параметры.
        /// </summary>
        private MenuAction _editSettingsMenuAction;

        /// <summary>
        /// Меню - Показать/скрыть область лица.
        /// </summary>
        private MenuAction _showFaceRectsMenuAction;

        /// <summary>
        /// Набор вспомогательных программных модулей.
        /// </summary>
        private IPluginClientToolSet _pluginToolSet;

        /// <summary>
        /// Визуальная область для рисования прямоугольников.
        /// </summary>
        private DrawingVisual _drawingVisual;

        /// <summary>
        /// Отладочные треки.
        /// </summary>
        private List<FaceDebugData> _lastEvents;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="analystPluginId">Идентификатор плагина.</param>
        public FaceVisualizer(Guid analystPluginId)
            : base(analystPluginId)
        {
        }

        /// <inheritdoc />
        public override DrawingVisual RenderVisual
        {
            get
            {
                // This is null when Initialize has not created the archive-mode controller, for
                // example on a live panel.
                return _faceViewerPhizController?.DrawingVisual;
            }
        }

        /// <inheritdoc />
        public override void Initialize(Guid channelId, IPluginClientToolSet pluginToolSet, IPluginVisualizerSet pluginVisualizerSet)
        {
            // The tool set is stored first; ProcessEvent checks it for null and ignores face
            // events that arrive before initialization.
            _pluginToolSet = pluginToolSet;
            base.Initialize(channelId, pluginToolSet, pluginVisualizerSet);

            // An archive viewer only needs rectangles drawn over its frames, so it gets the phiz
            // controller; every other panel gets the face panel controller with its menu items.
            if (DrawPanel is IPluginArchiveViewer)
            {
                // Calling Initialize again disposes the previous controller before replacing it,
                // so the old one does not stay alive beside the new one.
                _faceViewerPhizController?.Dispose();
                _faceViewerPhizController = new FaceViewerPhizController(DrawPanel, ControlsContrainer);
            }
            else
            {
                // The face context is built for this channel from the analyst plugin id and the
                // stored tool set, and only the panel controller receives it.
                var faceContext = FaceContext.Create(AnalystPluginId, _pluginToolSet, channelId);

                _faceViewerPanelController?.Dispose();
                _faceViewerPanelController = new FaceViewerPanelController(channelId, faceContext, ControlsContrainer, DrawPanel, pluginVisualizerSet.VisualizeParams);

                // The menu actions read the controller's current parameters, so they can only be
                // built after the controller exists.
                InitMenuActions();

                // This handler is removed in Release before the controller is disposed.
                _faceViewerPanelController.SettingsEditorShowing += ShowSettingsEditor;
            }

            // The visual is created and added to the draw panel only once; on a repeated
            // Initialize, opening and closing an empty render erases its old content instead of
            // adding a second visual.
            if (_drawingVisual == null)
            {
                _drawingVisual = new DrawingVisual();
                DrawPanel.AddVisual(_drawingVisual);
            }
            else
            {
                _drawingVisual.RenderOpen().Close();
            }

            // The debug track history starts empty on each initialization and holds about ten
            // tracks (see DrawDebugEvent).
            _lastEvents = new List<FaceDebugData>(10);
        }

        /// <inheritdoc />
        public override async void ProcessEvent(Guid chId, RawEvent chEv, bool isAlarm)
        {
            // Each type test below is independent; rectangle updates are drawn only while the
            // ShowFaceRects parameter is on, and each draw replaces the previous rectangles.
            FaceRectsUpdatedEvent rectangleEv = chEv as FaceRectsUpdatedEvent;
            if (rectangleEv != null && _faceViewerPanelController.GetFaceVisualizerParams().ShowFaceRects)
            {
                DrawFaceRects(rectangleEv.FaceRects);
            }

            DebugTrajEvent debugEv = chEv as DebugTrajEvent;
            if (debugEv != null)
            {
                DrawDebugEvent(debugEv);
            }

            ServerStatusEvent statusEvent = chEv as ServerStatusEvent;
            if (statusEvent != null)
            {
                ProcessStatusEvent(statusEvent);
            }

            if (chEv is CacheLoadedEvent)
            {
                UpdateClientCache();
            }

            FaceDetectedNotifyEvent faceDetectedNotifyEvent = chEv as FaceDetectedNotifyEvent;
            FaceHighTemperatureAlarm faceHighTemperatureAlarm = chEv as FaceHighTemperatureAlarm;

            // Only face detections and high-temperature alarms go on to the face drawing below;
            // every other event type ends here.
            if (faceDetectedNotifyEvent == null && faceHighTemperatureAlarm == null)
            {
                return;
            }

            if (_pluginToolSet == null)
            {
                return;
            }

            try
            {
                _faceViewerPhizController?.DrawFaceRectangle(faceDetectedNotifyEvent);

                if (faceHighTemperatureAlarm != null)
                {
                    // The alarm is wrapped in a FaceDetectedNotifyEvent so that alarms use the
                    // same rectangle drawing path as ordinary detections.
                    var faceDetectedNotifyEvent2 = new FaceDetectedNotifyEvent(faceHighTemperatureAlarm);
                    _faceViewerPhizController?.DrawFaceRectangle(faceDetectedNotifyEvent2);
                }

                if (_faceViewerPanelController != null)
                {
                    // The panel gets the detection event if there is one; otherwise it gets an
                    // event built from the alarm.
                    await _faceViewerPanelController.DrawFaceEvent(faceDetectedNotifyEvent ?? new FaceDetectedNotifyEvent(faceHighTemperatureAlarm), isAlarm);
                }
            }
            catch (ArgumentException)
            {
                // An ArgumentException here is taken to mean a face rectangle outside the frame
                // and is logged only at debug level. Catching everything in this async void method
                // keeps exceptions from escaping to the dispatcher.
                LogManager.LogDebug("Ошибка. Лицо выходит за границы кадра.");
            }
            catch (Exception exception)
            {
                LogManager.LogException(exception, "Ошибка при визуализации события");
            }
        }

        /// <summary>
        /// Обработка события статуса сервера.
        /// </summary>
        /// <param name="statusEvent">Событие статуса сервера.</param>
        private void ProcessStatusEvent(ServerStatusEvent statusEvent)
        {
            _faceViewerPanelController.ShowServerStatus(statusEvent);
        }

        /// <summary>
        /// Отобразить отладочные данные.
        /// </summary>
        /// <param name="ev">Сообщение с отладочной информацией.</param>
        private void DrawDebugEvent(DebugTrajEvent ev)
        {
            // RenderOpen replaces everything the visual held, so each debug event redraws the
            // whole stored history plus the new tracks from scratch.
            using (var dc = _drawingVisual.RenderOpen())
            {
               // History is walked from the newest entry (end of list) to the oldest, fading red
               // by 20 alpha per step: with three stored tracks the alphas are 200, 180 and 160,
               // and a tenth track gets 20.
               var alpha = 200;
               for (int i = _lastEvents.Count - 1; i >= 0; i--)
               {
                    FaceDebugData e = _lastEvents[i];
                    Color color = Color.FromArgb((byte)alpha, 255, 0, 0);
                    DrawTrajectory(dc, e, color);
                    alpha -= 20;
               }

                // Current tracks are drawn in blue and then merged into the history. A track whose
                // Id is already stored replaces the old entry and moves to the end as the newest.
                foreach (FaceDebugData debugData in ev.DebugDatas)
                {
                    DrawTrajectory(dc, debugData, Colors.Blue);
                    if (_lastEvents.Exists(elem => elem.Id == debugData.Id))
                    {
                        _lastEvents.RemoveAll(elem => elem.Id == debugData.Id);
                        _lastEvents.Add(debugData);
                    }
                    else
                    {
                        _lastEvents.Add(debugData);
                        // The cap is applied only when a new Id is appended, by dropping the
                        // oldest entry; replacing a known Id leaves the count unchanged.
                        if (_lastEvents.Count > 10)
                        {
                            _lastEvents.RemoveAt(0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Отобразить трек лица.
        /// </summary>
        /// <param name="drawingContext">Поверхность, на которой будет размещено изображение.</param>
        /// <param name="trajectory">Данные трека.</param>
        /// <param name="color">Цвет визуализации.</param>
        private void DrawTrajectory(DrawingContext drawingContext, FaceDebugData trajectory, Color color)
        {
            // Trajectory points are fractions of the frame and are scaled by the panel size; for
            // example X = 0.5 on an 800-pixel-wide panel is drawn at 400.
            double panelWidth = DrawPanel.PanelWidth;
            double panelHeight = DrawPanel.PanelHeight;

            SolidColorBrush brush = new SolidColorBrush(color);
            Pen pen = new Pen(brush, 2);
            List<Point> trajectoryPoints = trajectory.Trajectory;

            for (int i = 0; i < trajectory.Trajectory.Count; i++)
            {
                Point point = new Point(trajectoryPoints[i].X * panelWidth, trajectoryPoints[i].Y * panelHeight);

                // TrajectoryStatus is indexed in step with Trajectory, so it needs at least one
                // status string per point; each label is drawn at its point.
                FormattedText formattedText = new FormattedText(trajectory.TrajectoryStatus[i], System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Verdana"), 10, brush);
                drawingContext.DrawText(formattedText, point);
                drawingContext.DrawEllipse(brush, pen, point, 2, 2);

                // From the second point on, a line joins each point to the one before it, so the
                // points form a connected path.
                if (i != 0)
                {
                    Point prevPoint = new Point(trajectoryPoints[i - 1].X * panelWidth, trajectoryPoints[i - 1].Y * panelHeight);
                    drawingContext.DrawLine(pen, point, prevPoint);
                }
            }
        }

        /// <summary>
        /// Освободить ресурсы.
        /// </summary>
        public override void Release()
        {
            // Disposal errors are logged and swallowed so that base.Release is still reached.
            try
            {
                if (_faceViewerPanelController != null)
                {
                    _faceViewerPanelController.SettingsEditorShowing -= ShowSettingsEditor;

                    _faceViewerPanelController?.Dispose();
                }

                _faceViewerPhizController?.Dispose();
            }
            catch (Exception e)
            {
                LogManager.LogException(e, "FaceVisualizer->Release");
            }

            base.Release();
        }

        /// <inheritdoc />
        public override void Clear()
        {
            // In archive mode the phiz controller is replaced with a fresh one, which drops
            // whatever it had drawn.
            if (DrawPanel is IPluginArchiveViewer)
            {
                _faceViewerPhizController?.Dispose();
                _faceViewerPhizController = new FaceViewerPhizController(DrawPanel, ControlsContrainer);
            }

            // Rendering one zero-length line overwrites the shared visual, which erases face
            // rectangles and debug tracks.
            using (DrawingContext dc = _drawingVisual.RenderOpen())
            {
                Pen pen = new Pen();
                dc.DrawLine(pen, default(Point), default(Point));
            }
        }

        /// <summary>
        /// Инициализация пунктов меню.
        /// </summary>
        private void InitMenuActions()
        {
            var filterParams = _faceViewerPanelController.GetFaceVisualizerParams();

            // Icon-only menu item whose command shows or hides the face panel.
            _editSettingsMenuAction = new MenuAction(3, int.MaxValue - 1)
            {
                Header = Strings.FaceRecognitionPlugin.Visualiser.PanelEnabled,
                IsPlugin = true,
                IconIndex = -1,
                IsImage = true,
                IsOnlyImage = true,
                PathImage = PathIconDictionary.GetTemplateByName("Face24Px"),
                Command = new RelayCommand(ShowFaceViewerPanel)
            };

            // The icon colour is set from the current view mode before the item is first
            // registered.
            ChangeFacePanelIconColor(filterParams.ViewMode);
            RegisterPluginMenuAction(_editSettingsMenuAction);

            _showFaceRectsMenuAction = CreateShowFaceRectsMenuAction(filterParams);
            RegisterPluginMenuAction(_showFaceRectsMenuAction);
        }

        /// <summary>
        /// Поменять цвет иконки панели лиц.
        /// </summary>
        /// <param name="faceVisualizerParamsViewMode">Режим лиц.</param>
        private void ChangeFacePanelIconColor(FacePanelViewModes faceVisualizerParamsViewMode)
        {
            // Blue marks the ShowAll mode; every other mode gets the light brush.
            _editSettingsMenuAction.PathBrush = faceVisualizerParamsViewMode == FacePanelViewModes.ShowAll ? 
                StyleDictionary.BlueBrush : StyleDictionary.LightBrush;
        }

        /// <summary>
        /// Событие для открытия или скрытия панели отфильтрованных лиц.
        /// </summary>
        /// <param name="o">Объект.</param>
        private void ShowFaceViewerPanel(object o)
        {
            var filterParams = _faceViewerPanelController.GetFaceVisualizerParams();
            // ShowAll switches to ShowNone, and any other mode switches to ShowAll.
            filterParams.ViewMode = filterParams.ViewMode == FacePanelViewModes.ShowAll ? FacePanelViewModes.ShowNone : FacePanelViewModes.ShowAll;

            ChangeFacePanelIconColor(filterParams.ViewMode);
            // The item is registered again after its brush changes; the other handlers here do the
            // same after each change to a menu item.
            RegisterPluginMenuAction(_editSettingsMenuAction);

            _faceViewerPanelController.ApplyFaceVisualizerParams(filterParams);
        }

        /// <summary>
        /// Сохранить изменения.
        /// </summary>
        /// <param name="newSettings">Новые параметры.</param>
        private void OnSettingsSaved(FaceVisualizerParams newSettings)
        {
            var filterParams = _faceViewerPanelController.GetFaceVisualizerParams();
            // The saved values are merged into the controller's current parameter object, and that
            // object is then applied.
            filterParams.UpdateParams(newSettings);

            _faceViewerPanelController.ApplyFaceVisualizerParams(filterParams);
        }

        /// <summary>
        /// Показать отдельное окно с параметрами панели лиц.
        /// </summary>
        private void ShowSettingsEditor()
        {
            bool isAgeAvailable = _faceViewerPanelController.IsAgeAvailable;
            bool isGenderAvailable = _faceViewerPanelController.IsGenderAvailable;
            bool isEmotionAvailable = _faceViewerPanelController.IsEmotionAvailable;

            // The editor receives the current parameters together with whether age, gender and
            // emotion are available from the controller.
            FaceViewerSettings filterSettingsControl = new FaceViewerSettings(_faceViewerPanelController.GetFaceVisualizerParams(),
                isAgeAvailable, isGenderAvailable, isEmotionAvailable);
            // Saving in the editor goes through OnSettingsSaved, which applies the new values to
            // the controller.
            filterSettingsControl.SettingsSaved += OnSettingsSaved;

            McStyledWindow filterSettingsWindow = new McStyledWindow
            {
                Content = filterSettingsControl,
                SizeToContent = SizeToContent.WidthAndHeight,
                Title = Strings.FaceRecognitionPlugin.Visualiser.Header,
                Owner = AncestorHelper.FindActiveWindow(),
                ResizeMode = ResizeMode.NoResize
            };

            // Closing the window unchecks the settings menu item.
            filterSettingsWindow.Closed += (sender, args) =>
            {
                _editSettingsMenuAction.IsChecked = false;
            };

            // ShowDialog is modal and does not return until the settings window closes.
            filterSettingsWindow.ShowDialog();
        }

        /// <inheritdoc cref="FaceViewerPanelController.UpdateClientCache()"/>
        private void UpdateClientCache()
        {
            _faceViewerPanelController.UpdateClientCache();
        }

        /// <summary>
        /// Создать пункт меню для отображения прямоугольников на лице.
        /// </summary>
        /// <param name="faceVisualizerParams">Параметры фильтра лиц</param>
        /// <returns>Пункт меню для отображения прямоугольников на лице.</returns>
        private MenuAction CreateShowFaceRectsMenuAction(FaceVisualizerParams faceVisualizerParams)
        {
            // A checkable item whose starting state comes from the saved ShowFaceRects value.
            return new MenuAction(3, int.MaxValue - 1)
            {
                Header = Strings.FaceRecognitionPlugin.Visualiser.ShowFaceRects,
                IsPlugin = true,
                IsCheckable = true,
                Command = new RelayCommand(ShowFaceRects),
                IsChecked = faceVisualizerParams.ShowFaceRects
            };
        }

        /// <summary>
        /// Событие нажатия клавиши в пункте меню "Показать область лиц".
        /// </summary>
        /// <param name="obj">Объект.</param>
        private void ShowFaceRects(object obj)
        {
            var faceVisParams = _faceViewerPanelController.GetFaceVisualizerParams();
            // The item's checked state is copied into the parameters, and Clear removes the
            // rectangles already on screen so that switching them off takes effect at once.
            faceVisParams.ShowFaceRects = _showFaceRectsMenuAction.IsChecked;
            Clear();

            RegisterPluginMenuAction(_showFaceRectsMenuAction);

            _faceViewerPanelController.ApplyFaceVisualizerParams(faceVisParams);
        }

        /// <summary>
        /// Нарисовать прямоугольники вокруг лиц.
        /// </summary>
        /// <param name="faceRects">Прямоугольники лиц.</param>
        private void DrawFaceRects(IEnumerable<Rect> faceRects)
        {
            // Each call replaces the visual's content. Rectangles come in frame fractions: on an
            // 800 by 600 panel, (0.25, 0.1, 0.2, 0.3) becomes (200, 60, 160, 180) and is outlined
            // with a red 6-pixel pen.
            using (DrawingContext dc = _drawingVisual.RenderOpen())
            {
                double panelWidth = DrawPanel.PanelWidth;
                double panelHeight = DrawPanel.PanelHeight;

                Pen facePen = new Pen(new SolidColorBrush(Colors.Red), 6);
                foreach (Rect rect in faceRects)
                {
                    Rect faceRect = new Rect(rect.X * panelWidth, rect.Y * panelHeight, rect.Width * panelWidth, rect.Height * panelHeight);
                    dc.DrawRectangle(null, facePen, faceRect);
                }
            }
        }
    }
}
