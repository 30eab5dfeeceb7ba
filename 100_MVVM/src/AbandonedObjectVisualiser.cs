/*
 * Draws abandoned-object detections for one channel over the video panel and lets the user dismiss
 * them by clicking. ProcessEvent is the entry point. Warning events add a tracked position plus a
 * transparent clickable Rectangle, alert events add or promote an entry, and delete events remove
 * one entry or blank the drawing. The list is then drawn through the renderer. The position list
 * and the Rectangle children of ControlsContrainer are matched through the object Guid kept in
 * each Rectangle's Tag. Initialize must run before ProcessEvent, which reads _paramsLocal without
 * a null check.
 */
using Gardalor;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using AbandonedObject.Common;
using Localization;
using GUISDK.Controls;
using Strings = Localization.Strings;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using Pen = System.Windows.Media.Pen;
using Rectangle = System.Windows.Shapes.Rectangle;

internal class AbandonedObjectVisualiser : PluginVisualiser
{
    #region Поля

    /// <summary>
    /// Added to the panel in Initialize and handed to the renderer; ClearLocalization empties it.
    /// </summary>
    readonly DrawingVisual visual;
    MenuAction _viewMenu;
    /// <summary>
    /// Each entry's Id is matched against the Tag of a clickable Rectangle in ControlsContrainer.
    /// </summary>
    readonly List<AbandonedObjectPositionData> _localizationsRealTime;
    /// <summary>
    /// Filled from StaticObjectEvent only while FeatureGate allows it.
    /// </summary>
    readonly List<Rect> _staticObjectPositions;
    readonly AbandonedObjectRenderer _mapperObj = new AbandonedObjectRenderer();
    /// <summary>
    /// Set by Clear and reset once the visual is blanked or redrawn, so clearing happens later
    /// rather than inside Clear.
    /// </summary>
    bool _needClearVisualisation = false;
    protected IDrawingPanel drawingPanel;
    /// <summary>
    /// Stored in VisualizeParams.ParamsRef, so ShowResult lives with that shared object rather than
    /// with this visualiser.
    /// </summary>
    VisualiserParams _paramsLocal;

    #endregion

    #region Конструкторы

    public AbandonedObjectVisualiser(Guid aggregateChannelId) : base(aggregateChannelId)
    {
        _localizationsRealTime = new List<AbandonedObjectPositionData>();
        _staticObjectPositions = new List<Rect>();
        visual = new DrawingVisual();
    }

    #endregion

    #region Методы
    public override DrawingVisual RenderVisual
    {
        get { return visual; }
    }

    public override void Initialize(Guid channelId, IPluginClientToolSet pluginClientToolSet, IPluginVisualizerSet pluginVisualizerSet)
    {
        base.Initialize(channelId, pluginClientToolSet, pluginVisualizerSet);
        drawingPanel = pluginVisualizerSet.DrawingPanel;
        drawingPanel.AddVisual(visual);
        _mapperObj.Initialize(visual, drawingPanel, ArchiveMode, ControlsContrainer);
        var data = pluginVisualizerSet.VisualizeParams;
        // Parameters are created only when none are stored yet; otherwise the existing object and
        // its ShowResult are reused.
        if (data.ParamsRef == null)
            data.ParamsRef = VisualiserParams.Create();
        _paramsLocal = (VisualiserParams) data.ParamsRef;
        // AddMenu reads _paramsLocal.ShowResult, so it must follow the assignment above.
        AddMenu();
        this.ControlsContrainer.SizeChanged += OnControlsContrainerSizeChanged;
    }

    void AddMenu()
    {
        _viewMenu = new MenuAction(3, int.MaxValue - 1)
        {
            IsPlugin = true,
            IsCheckable = true,
            IsChecked = _paramsLocal.ShowResult,
            Header = Strings.Plugins.AbandonedObject.ShowAbandonedObjects,
            Command = new RelayCommand(MenuClick)
        };
        RegisterPluginMenuAction(_viewMenu);
    }

    void MenuClick(object obj)
    {
        // The cast throws unless _viewMenu is a MenuItem.
        _paramsLocal.ShowResult = ((MenuItem)_viewMenu).IsChecked;
        // Outside archive mode the ClearRectList call then does nothing, since ShowResult is now
        // false. The Rectangles stay in the container.
        if (!_paramsLocal.ShowResult)
        {
            ClearLocalization();
            ClearRectList((int) drawingPanel.PanelWidth, (int) drawingPanel.PanelHeight);
        }
    }

    public override void ProcessEvent(Guid channelId, RawEvent chEv, bool isAlarm)
    {
        // First remaps stored positions and click targets if the container size no longer matches
        // the panel.
        if (drawingPanel != null)
            ClearRectList((int)drawingPanel.PanelWidth, (int)drawingPanel.PanelHeight);
        
        // Carries out a Clear requested earlier.
        if (_needClearVisualisation == true)
            ClearLocalization();
        if (chEv is AbandonedObjectWarningEvent)
        {
            var warningEvent = (AbandonedObjectWarningEvent) chEv;
            AddRectObject(warningEvent);
                   
        }
            
        if (chEv is AbandonedObjectAlertEvent)
        {
            var alertEvent = (AbandonedObjectAlertEvent) chEv;
            // An alert for an unseen id creates a new Alert entry. For a known id, CheckRectObject
            // promotes the entry in place, or ignores the alert if the user already dismissed it
            // (Untracked).
            if(CheckRectObject(alertEvent.Id, _localizationsRealTime))
                MoveRectObjectToAlarmState(alertEvent);
        }

        if (chEv is AbandonedObjectDeleteEvent)
        {
            var deleteEvent = (AbandonedObjectDeleteEvent) chEv;
            // An empty object id only blanks the visual; the position list and Rectangles are not
            // touched.
            if (deleteEvent.ObjectId == Guid.Empty)
                ClearLocalization();
            else
                DeleteRectObject(deleteEvent);
        }

        // In archive mode the list is drawn even when ShowResult is off.
        if (_paramsLocal.ShowResult || ArchiveMode)
        {
            _mapperObj.DrawObjects(_localizationsRealTime);
        }

        // When the gate is off, static-object events are dropped without effect.
        if (!FeatureGate.ShowUnmovableObjects())
            return;
        
        if (chEv is StaticObjectEvent)
        {
            var deleteEvent = (StaticObjectEvent)chEv;
            // An empty id resets the static list; any other id appends its rectangle with no
            // duplicate check.
            if (deleteEvent.Id == Guid.Empty) _staticObjectPositions.Clear();
            else _staticObjectPositions.Add(deleteEvent.Rect);
            _mapperObj.DrawDetections(_staticObjectPositions);
        }
    }

    /// <summary>
    /// Alpha 0 makes the fill invisible, but a non-null brush keeps the Rectangle hit-testable, so
    /// it still receives clicks while the renderer does the visible drawing.
    /// </summary>
    void AddRectObjectAsAlarm(Rect rect, Guid eventId)
    {
        // Uses the same ClampToPanel call as ReDrawAlarm, so the click target lines up with later
        // resizes.
        var mappedRect = _mapperObj.ClampToPanel(rect);
        var rectangle = new Rectangle
        {
            Visibility = Visibility.Visible,
            Fill = new SolidColorBrush(Color.FromArgb(0, 0, 255, 0)),
            Width = mappedRect.Width,
            Height = mappedRect.Height,
            Tag = eventId,
         };
        Canvas.SetLeft(rectangle, mappedRect.X);
        Canvas.SetTop(rectangle, mappedRect.Y);
        ControlsContrainer.Children.Add(rectangle);
        rectangle.MouseDown += Rect_MouseDown;
    }

    /// <summary>
    /// Refreshes each position's Rectangle after a resize; the break stops at the first Rectangle
    /// whose Tag matches. Any Rectangle in the container whose Tag is not a Guid makes the unboxing
    /// throw.
    /// </summary>
    void ReDrawAlarm()
    {
        foreach (var position in _localizationsRealTime)
        foreach (var control in ControlsContrainer.Children)
        {
            var rectangle = control as Rectangle;
            if (rectangle == null || (Guid) rectangle.Tag != position.Id) continue;
            var mappedRect = _mapperObj.ClampToPanel(position.Position);
            rectangle.Width = mappedRect.Width;
            rectangle.Height = mappedRect.Height;
            Canvas.SetLeft(rectangle, mappedRect.X);
            Canvas.SetTop(rectangle, mappedRect.Y);
            break;
        }
    }

    /// <summary>
    /// Clicking an Alert entry removes it, redraws and removes its Rectangle. A Warning entry
    /// becomes Untracked, which makes CheckRectObject ignore later alerts for that id.
    /// </summary>
    void Rect_MouseDown(object sender, MouseButtonEventArgs e)
    {
        var rect = (Rectangle) sender;
        foreach (var pos in _localizationsRealTime.Where(pos => pos.Id.Equals(rect.Tag)))
        {
            if (pos.State == AbandonedObjectState.Alert) _localizationsRealTime.Remove(pos);
            if (pos.State == AbandonedObjectState.Warning) pos.State = AbandonedObjectState.Untracked;
            if (pos.State != AbandonedObjectState.Alert &&
                pos.State != AbandonedObjectState.Warning) continue;
            _mapperObj.DrawObjects(_localizationsRealTime);
            e.Handled = true;
            RemoveRect(rect);
            // Leaving the loop right after Remove keeps the Where enumeration from advancing over
            // the modified list, which would throw.
            break;
        }

        e.Handled = false;
    }

    /// <summary>
    /// Unsubscribes before removal so the detached Rectangle keeps no handler pointing at this
    /// visualiser.
    /// </summary>
    void RemoveRect(UIElement rect)
    {
        rect.MouseDown -= Rect_MouseDown;
        ControlsContrainer.Children.Remove(rect);
    }

    /// <summary>
    /// Returns true only when no entry has this id, and the first match decides the outcome.
    /// Example: a Warning entry with the id is set to Alert and false comes back, so the caller
    /// adds no second entry. An Untracked entry also returns false but keeps its state.
    /// </summary>
    static bool CheckRectObject(Guid id, IEnumerable<AbandonedObjectPositionData> localizationsRealTime)
    {
        var result = true;

        foreach (var pos in localizationsRealTime.Where(pos => id.Equals(pos.Id)))
        {
            if (pos.State == AbandonedObjectState.Untracked) //Трекинг потерян
            {
                result = false;
                break;
            }
            
            pos.State = AbandonedObjectState.Alert;
            result = false;
            break;
        }

        return result;
    }

    /// <summary>
    /// Each warning appends a Warning-state entry and its click target; existing ids are not
    /// checked.
    /// </summary>
    void AddRectObject(AbandonedObjectWarningEvent eventObj)
    {
        var newObj = new AbandonedObjectPositionData
            (
                eventObj.Rect,
                eventObj.Id,
                eventObj.ZoneId,
                eventObj.AppearanceTime
            )
        { State = AbandonedObjectState.Warning };
        _localizationsRealTime.Add(newObj);
        AddRectObjectAsAlarm(eventObj.Rect, eventObj.Id);
    }

    /// <summary>
    /// Called only when CheckRectObject found no entry, so the object starts directly in Alert
    /// state.
    /// </summary>
    void MoveRectObjectToAlarmState(AbandonedObjectAlertEvent eventObj)
    {
        var newObj = new AbandonedObjectPositionData
            (
                eventObj.Rect,
                eventObj.Id,
                eventObj.ZoneId,
                eventObj.AppearanceTime
            )
        { State = AbandonedObjectState.Alert };
        _localizationsRealTime.Add(newObj);
        AddRectObjectAsAlarm(eventObj.Rect, eventObj.Id);
    }

    /// <summary>
    /// The two loops run independently, so the list entry is still removed when no Rectangle with
    /// that Tag exists. Each loop removes at most one item.
    /// </summary>
    void DeleteRectObject(AbandonedObjectDeleteEvent eventObj)
    {
        for (var i = 0; i < ControlsContrainer.Children.Count; i++)
        {
            var control = ControlsContrainer.Children[i];
            if (!(control is Rectangle)) continue;
            if (!((Rectangle)control).Tag.Equals(eventObj.ObjectId)) continue;
            ControlsContrainer.Children.RemoveAt(i);
            break;
        }

        for (var i = 0; i < _localizationsRealTime.Count; i++)
        {
            if (!_localizationsRealTime[i].Id.Equals(eventObj.ObjectId)) continue;
            _localizationsRealTime.RemoveAt(i);
            return;
        }
    }

    /// <summary>
    /// Redraws the list and repositions click targets when the container has no explicit size (NaN)
    /// or differs from the given size by more than 0.1. Example: a 640x480 container with a 641x480
    /// panel triggers a refresh.
    /// </summary>
    void ClearRectList(int panelActualWidth, int panelActuralHeight)
    {
        // Outside archive mode a redraw is allowed only while ShowResult is on, or when no
        // parameters exist yet. Archive mode always allows it.
        var valueCanBeResized = !ArchiveMode ? _paramsLocal?.ShowResult ?? true : true;
        if (drawingPanel != null && valueCanBeResized)
        {
            var needResize = double.IsNaN(ControlsContrainer.Width) || double.IsNaN(ControlsContrainer.Height);
            
            var needRefresh = Math.Abs(ControlsContrainer.Height - panelActuralHeight) > 0.1 ||
                              Math.Abs(ControlsContrainer.Width - panelActualWidth) > 0.1;
            if (needResize || needRefresh)
            {
                _mapperObj.DrawObjects(_localizationsRealTime);
                ReDrawAlarm();
                // A redraw here also discards any pending Clear request.
                _needClearVisualisation = false;
            }
        }
    }

    /// <summary>
    /// Only sets the flag; the visual is blanked on the next ProcessEvent.
    /// </summary>
    public override void Clear()
    {
        _needClearVisualisation = true;
    }

    void ClearLocalization()
    {
        // Opening and closing a DrawingContext at once replaces the visual's content with nothing.
        visual.RenderOpen().Close();
        _needClearVisualisation = false;
    }

    public override void Release()
    {
        // Removes the size handler added in Initialize before clearing and releasing the base.
        this.ControlsContrainer.SizeChanged -= OnControlsContrainerSizeChanged;
        ClearLocalization();
        base.Release();
    }

    /// <summary>
    /// Activation forces the display on and runs the same path as a menu click.
    /// </summary>
    public override void OnActivated()
    {
        ((MenuItem)_viewMenu).IsChecked = true;
        MenuClick(null);
    }

    /// <summary>
    /// The container's own new rendered size serves as the panel size, so a redraw follows only
    /// when its Width or Height is unset or differs from that size.
    /// </summary>
    void OnControlsContrainerSizeChanged(object sender, SizeChangedEventArgs e)
    {
        ClearRectList((int)e.NewSize.Width, (int)e.NewSize.Height);
    }

    #endregion
}
