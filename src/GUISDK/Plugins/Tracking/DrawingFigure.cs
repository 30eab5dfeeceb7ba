using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using CommonTools.Algorithms.Tracking;
using Gardalor.Analysis.TrackerNS;

namespace GUISDK.Plugins.Tracking
{
    /// <summary>
    /// An alert zone's figure drawn over the video on a canvas: its points are fractions of the picture (0..1); unless
    /// read-only, each point has a handle the user drags, and ShapeChanged tells of the new points.
    /// </summary>
    public abstract class DrawingFigure
    {
        private const double HandleSize = 10;

        private readonly Canvas _canvas;
        private readonly bool _isReadOnly;
        private readonly List<Ellipse> _handles = new List<Ellipse>();
        private List<Point> _points = new List<Point>();
        private int _draggedPoint = -1;

        protected DrawingFigure(Canvas canvas, Shape shape, bool isReadOnly)
        {
            _canvas = canvas;
            _isReadOnly = isReadOnly;
            Shape = shape;
            Shape.Stroke = Brushes.Yellow;
            Shape.StrokeThickness = 2;
            _canvas.Children.Add(Shape);
            _canvas.SizeChanged += OnCanvasSizeChanged;
            _canvas.MouseMove += OnCanvasMouseMove;
            _canvas.MouseLeftButtonUp += OnCanvasMouseUp;
        }

        public event EventHandler ShapeChanged;

        protected Shape Shape { get; private set; }

        protected Canvas Canvas
        {
            get { return _canvas; }
        }

        /// <summary>The figure's points, fractions of the picture.</summary>
        public List<Point> Points
        {
            get { return new List<Point>(_points); }
            set
            {
                _points = value == null ? new List<Point>() : new List<Point>(value);
                CreateHandles();
                Redraw();
            }
        }

        /// <summary>Takes the figure off its canvas.</summary>
        public void Unload()
        {
            _canvas.SizeChanged -= OnCanvasSizeChanged;
            _canvas.MouseMove -= OnCanvasMouseMove;
            _canvas.MouseLeftButtonUp -= OnCanvasMouseUp;
            _canvas.Children.Remove(Shape);
            foreach (var handle in _handles)
                _canvas.Children.Remove(handle);
            _handles.Clear();
            RemoveDecorations();
        }

        /// <summary>The points in the canvas' own units.</summary>
        protected PointCollection CanvasPoints()
        {
            return new PointCollection(_points.Select(p => new Point(p.X * _canvas.ActualWidth, p.Y * _canvas.ActualHeight)));
        }

        /// <summary>Draws the figure's shape for the canvas points.</summary>
        protected abstract void DrawShape(PointCollection canvasPoints);

        protected virtual void RemoveDecorations()
        {
        }

        protected void Redraw()
        {
            var canvasPoints = CanvasPoints();
            DrawShape(canvasPoints);
            for (int i = 0; i < _handles.Count && i < canvasPoints.Count; i++)
            {
                System.Windows.Controls.Canvas.SetLeft(_handles[i], canvasPoints[i].X - HandleSize / 2);
                System.Windows.Controls.Canvas.SetTop(_handles[i], canvasPoints[i].Y - HandleSize / 2);
            }
        }

        private void CreateHandles()
        {
            foreach (var handle in _handles)
                _canvas.Children.Remove(handle);
            _handles.Clear();
            if (_isReadOnly)
                return;

            for (int i = 0; i < _points.Count; i++)
            {
                int index = i;
                var handle = new Ellipse { Width = HandleSize, Height = HandleSize, Fill = Brushes.White, Stroke = Brushes.Black, Cursor = Cursors.Hand };
                handle.MouseLeftButtonDown += (s, e) =>
                {
                    _draggedPoint = index;
                    _canvas.CaptureMouse();
                    e.Handled = true;
                };
                _handles.Add(handle);
                _canvas.Children.Add(handle);
            }
        }

        private void OnCanvasMouseMove(object sender, MouseEventArgs e)
        {
            if (_draggedPoint < 0 || _draggedPoint >= _points.Count || _canvas.ActualWidth <= 0 || _canvas.ActualHeight <= 0)
                return;

            var position = e.GetPosition(_canvas);
            _points[_draggedPoint] = new Point(Math.Min(1, Math.Max(0, position.X / _canvas.ActualWidth)),
                Math.Min(1, Math.Max(0, position.Y / _canvas.ActualHeight)));
            Redraw();
        }

        private void OnCanvasMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_draggedPoint < 0)
                return;

            _draggedPoint = -1;
            _canvas.ReleaseMouseCapture();
            ShapeChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnCanvasSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Redraw();
        }
    }

    /// <summary>A closed zone (an area alert's polygon).</summary>
    public class DrawingPolyline : DrawingFigure
    {
        public DrawingPolyline(Canvas canvas, bool isReadOnly)
            : base(canvas, new Polygon { Fill = new SolidColorBrush(Color.FromArgb(40, 255, 255, 0)) }, isReadOnly)
        {
        }

        protected override void DrawShape(PointCollection canvasPoints)
        {
            ((Polygon)Shape).Points = canvasPoints;
        }
    }

    /// <summary>
    /// A line to cross, with arrows across its middle showing the direction that counts (Both: an arrow to each side).
    /// </summary>
    public class DrawingLine : DrawingFigure
    {
        private const double ArrowLength = 25;

        private readonly bool _hideArrows;
        private readonly Path _arrows = new Path { Stroke = Brushes.Red, StrokeThickness = 2 };
        private AlertZoneDirection _direction;

        public DrawingLine(Canvas canvas, AlertZoneDirection direction, PeopleCountingVariant variant, bool isReadOnly, bool hideArrows)
            : base(canvas, new Polyline(), isReadOnly)
        {
            _direction = direction;
            Variant = variant;
            _hideArrows = hideArrows;
            canvas.Children.Add(_arrows);
        }

        public PeopleCountingVariant Variant { get; private set; }

        public AlertZoneDirection Direction
        {
            get { return _direction; }
        }

        public void SetDirection(AlertZoneDirection direction, PeopleCountingVariant variant)
        {
            _direction = direction;
            Variant = variant;
            Redraw();
        }

        protected override void DrawShape(PointCollection canvasPoints)
        {
            ((Polyline)Shape).Points = canvasPoints;
            var geometry = new GeometryGroup();
            if (!_hideArrows && canvasPoints.Count >= 2)
            {
                var a = canvasPoints[0];
                var b = canvasPoints[canvasPoints.Count - 1];
                var middle = new Point((a.X + b.X) / 2, (a.Y + b.Y) / 2);
                var along = b - a;
                if (along.Length > 0)
                {
                    along.Normalize();
                    // The first direction goes to the left of the line drawn from its first point to its last.
                    var normal = new Vector(along.Y, -along.X);
                    if (_direction != AlertZoneDirection.DirectionSecond)
                        AddArrow(geometry, middle, normal, along);
                    if (_direction != AlertZoneDirection.DirectionOne)
                        AddArrow(geometry, middle, -normal, along);
                }
            }
            _arrows.Data = geometry;
        }

        protected override void RemoveDecorations()
        {
            Canvas.Children.Remove(_arrows);
        }

        private static void AddArrow(GeometryGroup geometry, Point from, Vector direction, Vector along)
        {
            var tip = from + direction * ArrowLength;
            geometry.Children.Add(new LineGeometry(from, tip));
            geometry.Children.Add(new LineGeometry(tip, tip - direction * 8 + along * 6));
            geometry.Children.Add(new LineGeometry(tip, tip - direction * 8 - along * 6));
        }
    }
}
