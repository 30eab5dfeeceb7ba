/*
 * Shows abandoned-object detections over a video panel. Warning and alert events become
 * TrackedObject entries, each with a near-invisible clickable Rectangle on ControlsContrainer, and
 * Redraw paints every listed object as an orange or red frame with a zone label into one
 * DrawingVisual. Clicking a frame drops an alert or turns a warning idle, and a delete event
 * removes the matching object and its rectangle. Initialize must run before OnActivated and the
 * handlers, because it creates the list, settings, parameters and menu action they use. Release
 * empties the drawing, the list and the click rectangles.
 */
using Gardalor;
using Gardalor.GUI;
using System.Windows.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.RealTimeFrameProviding;
using System.Windows.Shapes;
using System.Windows;
using AbandonedObjectDetection;
using System.Windows.Input;
using System.Windows.Controls;
using GUISDK.Themes;
using AbandonedObject.Common;
using Strings = Localization.Strings;
using Gardalor.Analysis.AbandonedObjectDetector;
using Gardalor.GUI.Resources;
using VisualiserParams = AbandonedObjectDetection.VisualiserParams;
using AbandonedObjectWarningEvent = Gardalor.Analysis.AbandonedObjectDetector.AbandonedObjectWarningEvent;
using AbandonedObjectAlertEvent = Gardalor.Analysis.AbandonedObjectDetector.AbandonedObjectAlertEvent;
using AbandonedObjectDeleteEvent = Gardalor.Analysis.AbandonedObjectDetector.AbandonedObjectDeleteEvent;
using GUISDK.Controls;

class AbandonedObjectDetectorVisualiser : PluginVisualiser
{
    //Переменные View
    protected IDrawingPanel Panel;
    /// <summary>
    /// Objects currently shown; a click or delete event finds an entry by comparing its Id with the
    /// alert id stored in a rectangle's Tag.
    /// </summary>
    private List<TrackedObject> _trackedObjects;
    /// <summary>
    /// Panel size cached from Panel each time a click or Redraw runs, used to scale the normalised
    /// rectangles into pixels.
    /// </summary>
    private double _panelHeight = 0;
    private double _panelWidth = 0;
    /// <summary>
    /// Single visual added to the panel in Initialize; every Redraw replaces its whole content.
    /// </summary>
    readonly DrawingVisual _drawingVisual = new DrawingVisual();
    readonly TextLayoutHelper _textLayoutHelper = new TextLayoutHelper();
    private AnalystSettings _settings;
    private VisualiserParams _visualiserParams;
    private MenuAction _showResultsMenuAction;
    private bool _isClearRequested = false;

    public AbandonedObjectDetectorVisualiser(Guid pluginId) : base(pluginId)
    {
    }

    /// <summary>
    /// Forces the show-results item on and applies it, so this relies on Initialize having created
    /// _showResultsMenuAction.
    /// </summary>
    public override void OnActivated()
    {
        _showResultsMenuAction.IsChecked = true;
        OnShowResultsToggled(null);
    }

    public override DrawingVisual RenderVisual
    {
        get { return _drawingVisual; }
    }

    public override void Initialize(Guid channelId, IPluginClientToolSet toolSet, IPluginVisualizerSet visualizerSet)
    {
        // Panel and ParamsRef are read from visualizerSet here, so this must come before anything
        // that draws or reads _visualiserParams.
        base.Initialize(channelId, toolSet, visualizerSet);
        Panel = visualizerSet.DrawingPanel;
        Panel.AddVisual(_drawingVisual);
        _trackedObjects = new List<TrackedObject>();
        // Channel-specific settings are cast to AnalystSettings; if there are none, defaults are
        // used so GetZoneName always has a settings object.
        _settings = (AnalystSettings)toolSet.ConfigReader.GetFullPluginSettingsForChannel(AnalystPluginId, channelId).channelSpecificSettings ?? AnalystSettings.DefaultSettings();
        var param = visualizerSet.VisualizeParams;
        // Creates the parameters on first use and stores them on the shared params object, so
        // later reads of ParamsRef get the same instance.
        if (param.ParamsRef == null)
            param.ParamsRef = VisualiserParams.Create();
        _visualiserParams = (VisualiserParams)param.ParamsRef;
        // Called last because the menu item's initial IsChecked is read from _visualiserParams.
        CreateMenuAction();
    }

    private void CreateMenuAction()
    {
        _showResultsMenuAction = new MenuAction(3, int.MaxValue - 1, null)
        {
            IsPlugin = true,
            IsCheckable = true,
            IsChecked = _visualiserParams.IsShowAnalystResult,
            Header = Strings.Plugins.AbandonedObjectDetector.ShowAbanObjects,
            Command = new RelayCommand(ee => OnShowResultsToggled(ee))
        };

        RegisterPluginMenuAction(_showResultsMenuAction);
    }

    private void OnShowResultsToggled(Object parameter)
    {
        // Copies the checkbox state into the parameters; the command parameter is not used.
        _visualiserParams.IsShowAnalystResult = _showResultsMenuAction.IsChecked;
        if (!_visualiserParams.IsShowAnalystResult)
            Clear();
    }

    private void OnObjectMouseDown(object sender, MouseButtonEventArgs e)
    {
        _panelWidth = Panel.PanelWidth;
        _panelHeight = Panel.PanelHeight;

        var clickEl = (Rectangle)sender;

        foreach (var obj in _trackedObjects)
        {
            // Tag holds the alert id given to AddClickArea, so this matches the object that owns
            // the clicked rectangle.
            if (obj.Id.Equals(clickEl.Tag))
            {
                if (obj.State == AbanState.Alert)
                {
                    // Removing inside the foreach is followed at once by return, so the
                    // enumeration never continues over the changed list.
                    _trackedObjects.Remove(obj);
                    Redraw();
                    e.Handled = true;
                    RemoveClickArea(clickEl);
                    return;
                }

                if (obj.State == AbanState.Warning)
                {
                    // The warning object stays in the list as Idle; Redraw draws neither a frame
                    // nor label text for Idle, so it disappears from view.
                    obj.State = AbanState.Idle;
                    Redraw();
                    e.Handled = true;
                    RemoveClickArea(clickEl);
                    return;
                }
            }
        }

        // No matching warning or alert: the click is left unhandled so it reaches other handlers.
        e.Handled = false;
    }

    private void OnWarningEvent(AbandonedObjectWarningEvent warningEvent)
    {
        var tmpAbanObj = new TrackedObject(warningEvent.Rect, warningEvent.EventTime.ToBinary(), warningEvent.AlertId)
        {
            State = AbanState.Warning,
            ZoneId = warningEvent.ZoneId,
            ZoneName = GetZoneName(warningEvent.ZoneId)
        };
        // Warnings and alerts are appended without checking for an existing id, so repeated events
        // add further entries and rectangles.
        _trackedObjects.Add(tmpAbanObj);
        AddClickArea(warningEvent.Rect, warningEvent.AlertId);
    }

    private void OnAlertEvent(AbandonedObjectAlertEvent alertEvent)
    {
        var tmpAbanObj = new TrackedObject(alertEvent.Rect, alertEvent.EventTime.ToBinary(), alertEvent.AlertId)
        {
            State = AbanState.Alert,
            ZoneId = alertEvent.ZoneId,
            ZoneName = GetZoneName(alertEvent.ZoneId)
        };
        _trackedObjects.Add(tmpAbanObj);
        AddClickArea(alertEvent.Rect, alertEvent.AlertId);
    }

    private void OnDeleteEvent(AbandonedObjectDeleteEvent deleteEvent)
    {
        for (var i = 0; i < _trackedObjects.Count; i++)
        {
            if (_trackedObjects[i].Id.Equals(deleteEvent.AbanObjId))
            {
                // Removes only the first rectangle whose Tag equals the deleted id, then the
                // tracked entry itself.
                for (int d = 0; d < ControlsContrainer.Children.Count; d++)
                {
                    var el = ControlsContrainer.Children[d];

                    if (el is Rectangle && ((Rectangle)el).Tag.Equals(deleteEvent.AbanObjId))
                    {
                        ControlsContrainer.Children.RemoveAt(d);
                        break;
                    }
                }
                _trackedObjects.RemoveAt(i);
                break;
            }
        }
    }

    private void AddClickArea(Rect bounds, Guid alertId)
    {
        // Bounds are normalised to the container; negative origins clamp to 0. Example: X = 0.25
        // on an 800-pixel container gives left 200.
        var left = bounds.X * ControlsContrainer.ActualWidth > 0 ?
            bounds.X * ControlsContrainer.ActualWidth : 0;

        var top = bounds.Y * ControlsContrainer.ActualHeight > 0 ?
            bounds.Y * ControlsContrainer.ActualHeight : 0;

        // Width and height are capped at the container size. Example: Width 1.2 on an 800-pixel
        // container gives 960, which is capped to 800.
        var width = bounds.Width * ControlsContrainer.ActualWidth < ControlsContrainer.ActualWidth ?
            bounds.Width * ControlsContrainer.ActualWidth : ControlsContrainer.ActualWidth;

        var height = bounds.Height * ControlsContrainer.ActualHeight < ControlsContrainer.ActualHeight ?
            bounds.Height * ControlsContrainer.ActualHeight : ControlsContrainer.ActualHeight;

        var rect = new Rectangle()
        {
            Visibility = Visibility.Visible,
            Fill = new SolidColorBrush(Color.FromArgb(1, 1, 1, 1)),
            Width = width,
            Height = height,
            Tag = alertId,
        };
        Canvas.SetLeft(rect, left);
        Canvas.SetTop(rect, top);
        ControlsContrainer.Children.Add(rect);

        rect.MouseDown += OnObjectMouseDown;
    }

    private void RemoveClickArea(UIElement el)
    {
        // Detaches the handler before removing the element so the removed rectangle does not keep
        // calling back.
        el.MouseDown -= OnObjectMouseDown;
        ControlsContrainer.Children.Remove(el);
    }

    private string GetZoneName(Guid zoneId)
    {
        string zoneName = Strings.BrirarelSDK.ZoneDefaultName;

        // First zone whose Base.Id matches wins; with no match the localised default zone name is
        // returned.
        foreach (AodZone zones in _settings.ZonesWithSettings.Where(m => m.Base.Id.Equals(zoneId)))
        {
            zoneName = zones.Base.Name;
            break;
        }

        return zoneName;
    }

    private void Redraw()
    {
        _panelWidth = Panel.PanelWidth;
        _panelHeight = Panel.PanelHeight;

        var fontSize = _textLayoutHelper.GetFontSize(_panelWidth);

        // RenderOpen discards the previous content, so every call repaints all tracked objects
        // from scratch.
        DrawingContext dc = _drawingVisual.RenderOpen();

        try
        {

            var orangeBrush = StyleDictionary.OrangeBrush;
            var orangePen = new Pen(orangeBrush, 1);

            var redBrush = new SolidColorBrush(Colors.Red);
            var redPen = new Pen(redBrush, 1);

            var tf = new Typeface(StyleDictionary.RegularFontFamily.Source);

            foreach (var obj in _trackedObjects)
            {
                // Objects with a negative origin or zero size are skipped rather than drawn
                // off-panel.
                if (obj.GetRect().X >= 0 && obj.GetRect().Y >= 0 && obj.GetRect().Width > 0 && obj.GetRect().Height > 0)
                {
                    var r = new Rect(obj.GetRect().X * _panelWidth, obj.GetRect().Y * _panelHeight, obj.GetRect().Width * _panelWidth, obj.GetRect().Height * _panelHeight);

                    // The label goes 2 pixels above the frame if it fits, otherwise at the frame's
                    // bottom. Example: top 10 with font 12 gives 10 - 12 - 2 = -4, so the label
                    // moves below.
                    var textOffseOnTop = new Point(r.Left, r.Top - fontSize - 2 > 0 ? r.Top - fontSize - 2 : r.Bottom);

                    // Empty default label, so objects in any other state draw no visible text.
                    var label = new FormattedText("", System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, tf, Math.Round(fontSize), orangeBrush);

                    if (obj.State == AbanState.Warning)
                    {
                        dc.DrawRectangle(null, orangePen, r);
                        label = new FormattedText(Strings.Plugins.AbandonedObjectDetector.TextWarning + ": " + obj.ZoneName + ": " + Strings.Plugins.AbandonedObjectDetector.AbandonedObjectString,
                            System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, tf, Math.Round(fontSize), orangeBrush);
                    }

                    if (obj.State == AbanState.Alert)
                    {
                        dc.DrawRectangle(null, redPen, r);
                        label = new FormattedText(Strings.Plugins.AbandonedObjectDetector.TextAlert + ": " + obj.ZoneName + ": " + Strings.Plugins.AbandonedObjectDetector.AbandonedObjectString,
                            System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, tf, Math.Round(fontSize), redBrush);
                    }

                    // Text is drawn only when the helper reports the panel is wide enough; frames
                    // are drawn regardless.
                    if (_textLayoutHelper.IsFitWidth(_panelWidth))
                    {
                        dc.DrawText(label, textOffseOnTop);
                    }
                }
            }
        }
        finally
        {
            // Closing in finally commits whatever was drawn and releases the context even if
            // drawing throws.
            dc.Close();
        }
    }

    public override void Clear()
    {
        _isClearRequested = true;
    }

    private void ClearAll()
    {
        // Opening and closing at once leaves the visual empty.
        _drawingVisual.RenderOpen().Close();
        _trackedObjects.Clear();

        var tmpColl = new List<UIElement>();

        // Non-rectangle children are copied aside, the collection is cleared and they are added
        // back, which strips every click rectangle without changing the collection while iterating
        // it.
        foreach (var el in ControlsContrainer.Children)
        {
            if (!(el is Rectangle))
            {
                tmpColl.Add(el as UIElement);
            }
        }
        ControlsContrainer.Children.Clear();

        foreach (var el in tmpColl)
        {
            ControlsContrainer.Children.Add(el);
        }

        _isClearRequested = false;
    }

    public override void Release()
    {
        // Clears drawing, list and rectangles before the base class releases its own resources.
        ClearAll();
        base.Release();
    }
}
