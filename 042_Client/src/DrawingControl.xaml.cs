/*
 * Code-behind for an editor that shows an alert zone as a drawing figure on a canvas and keeps it
 * in step with the Points dependency property. Setting Points replaces the figure with a polyline
 * for MovingInZone or a line for other types. When the user reshapes the figure, its points are
 * written back to Points, and a flag stops that write from rebuilding the figure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CommonTools.Algorithms.Tracking;
using GUISDK.Plugins.Tracking;

/// <summary>
/// Interaction logic for DrawingControl.xaml
/// </summary>
partial class AlertZoneEditor
{
    public static readonly DependencyProperty PointsProperty = DependencyProperty.Register(
        "Points", typeof(List<Point>), typeof(AlertZoneEditor), new PropertyMetadata(default(List<Point>), OnPointsChanged));

    /// <summary>
    /// This property has no change callback, so a new type only takes effect the next time
    /// non-empty Points are set. It must be set before Points to get the matching figure.
    /// </summary>
    public static readonly DependencyProperty AlertZoneTypeProperty = DependencyProperty.Register(
        "AlertZoneType", typeof(AlertZoneType), typeof(AlertZoneEditor), new PropertyMetadata(default(AlertZoneType)));

    private DrawingFigure _currentDrawingObject;
    private bool _doPopulatePoints;

    public AlertZoneEditor()
    {
        InitializeComponent();
    }

    public List<Point> Points
    {
        get { return (List<Point>)GetValue(PointsProperty); }
        set { SetValue(PointsProperty, value); }
    }

    public AlertZoneType AlertZoneType
    {
        get { return (AlertZoneType)GetValue(AlertZoneTypeProperty); }
        set { SetValue(AlertZoneTypeProperty, value); }
    }

    /// <summary>
    /// Does nothing unless the current figure is a DrawingLine, so it has no effect on polylines or
    /// before any points are set.
    /// </summary>
    public void SetLineDirection(AlertZoneDirection direction, Gardalor.Analysis.TrackerNS.PeopleCountingVariant peopleCountingVariant)
    {
        if (_currentDrawingObject == null)
        {
            return;
        }
        var line = _currentDrawingObject as DrawingLine;
        line?.SetDirection(direction, peopleCountingVariant);
    }

    private static void OnPointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var sender = d as AlertZoneEditor;
        var points = e.NewValue as List<Point>;
        // Null or empty lists are ignored, and the current figure stays as it is.
        if (points != null && points.Any())
        {
            sender?.SetPoints(points);
        }
    }

    private void SetPoints(List<Point> points)
    {
        // True only while OnDrawingShapeChanged writes the figure's points back, so that write
        // does not replace the figure being edited.
        if (_doPopulatePoints)
        {
            return;
        }

        if (_currentDrawingObject != null)
        {
            // The old figure is detached before it is unloaded so it no longer raises ShapeChanged
            // into this control.
            _currentDrawingObject.ShapeChanged -= OnDrawingShapeChanged;
            _currentDrawingObject.Unload();
        }
        if (AlertZoneType == AlertZoneType.MovingInZone)
        {
            _currentDrawingObject = new DrawingPolyline(_drawingCanvas, false);
        }
        else
        {
            _currentDrawingObject = new DrawingLine(_drawingCanvas, AlertZoneDirection.DirectionOne, Gardalor.Analysis.TrackerNS.PeopleCountingVariant.Default, false, false);
        }
        _currentDrawingObject.Points = points;
        _currentDrawingObject.ShapeChanged += OnDrawingShapeChanged;
    }

    private void OnDrawingShapeChanged(object sender, EventArgs e)
    {
        _doPopulatePoints = true;
        Points = _currentDrawingObject.Points;
        _doPopulatePoints = false;
    }
}
