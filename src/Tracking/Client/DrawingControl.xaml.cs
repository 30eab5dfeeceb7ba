/*
 * Shows a single editable shape on CanvasChannelVideo and keeps it in two-way sync with the Points
 * dependency property. Setting Points to a non-empty list rebuilds the shape: a line for
 * LineIntersection, otherwise a polyline. Edits made on the canvas are written back through
 * Points, and _isMyDrawing stops that write from rebuilding the shape. AlertType is read only when
 * the shape is rebuilt, so it must be set before Points to take effect.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using CommonTools.Algorithms.Tracking;
using GUISDK.Plugins.Tracking;
using Gardalor.Analysis.TrackerNS;

namespace Tracking.Client
{
    internal partial class DrawingControl : UserControl
    {
        public DrawingControl()
        {
            InitializeComponent();
        }

        #region Dependency propery Points
        public static readonly DependencyProperty PointsProperty = DependencyProperty.Register("Points", typeof(System.Collections.Generic.List<Point>), typeof(DrawingControl), new PropertyMetadata(null, (d, e) =>
        {
            var me = d as DrawingControl;
            var mePoints = e.NewValue as System.Collections.Generic.List<Point>;

            // A null or empty list leaves the current shape as it is.
            if (mePoints != null && mePoints.Any())
                me?.CreateDrawingObject(mePoints);
        }));

        public System.Collections.Generic.List<Point> Points
        {
            get { return (System.Collections.Generic.List<Point>)GetValue(PointsProperty); }
            set { SetValue(PointsProperty, value); }
        }
        #endregion

        #region Dependency propery AlertType
        public static readonly DependencyProperty AlertTypeProperty = DependencyProperty.Register("AlertType", typeof(AlertZoneType), typeof(DrawingControl), new PropertyMetadata(AlertZoneType.LineIntersection));

        public AlertZoneType AlertType
        {
            get { return (AlertZoneType)GetValue(AlertTypeProperty); }
            set { SetValue(AlertTypeProperty, value); }
        }
        #endregion

        /// <summary>
        /// Only a line shape takes a direction. With a polyline or no shape, the call has no
        /// effect.
        /// </summary>
        public void SetLineDirection(AlertZoneDirection direction, PeopleCountingVariant peopleCountingVariant)
        {
            if (_currentDrawingObject == null)
                return;

            var dl = _currentDrawingObject as DrawingLine;

            dl?.SetDirection(direction, peopleCountingVariant);
        }

        public void CreateDrawingObject(System.Collections.Generic.List<Point> points)
        {
            // Skips the rebuild while OnShapeChanged is writing the edited points back.
            if (_isMyDrawing)
                return;

            // Detaches and unloads the old shape so it stops raising events and leaves the canvas.
            if (_currentDrawingObject != null)
            {
                _currentDrawingObject.ShapeChanged -= OnShapeChanged;
                _currentDrawingObject.Unload();
            }

            if(AlertType == AlertZoneType.LineIntersection)
                _currentDrawingObject = new DrawingLine(CanvasChannelVideo, AlertZoneDirection.Both, PeopleCountingVariant.Default, false, false);
            else
                _currentDrawingObject = new DrawingPolyline(CanvasChannelVideo, false);

            // The handler is attached after the points are assigned, so any ShapeChanged raised by
            // this assignment is not handled.
            _currentDrawingObject.Points = points;
            _currentDrawingObject.ShapeChanged += OnShapeChanged;
        }

        private void OnShapeChanged(object sender, System.EventArgs e)
        {
            // Without the flag, setting Points would call CreateDrawingObject and replace the
            // shape the user is editing.
            _isMyDrawing = true;
            Points = _currentDrawingObject.Points;
            _isMyDrawing = false;
        }

        private DrawingFigure _currentDrawingObject;
        private bool _isMyDrawing;
    }
}
