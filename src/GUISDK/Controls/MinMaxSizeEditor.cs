using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace GUISDK.Controls
{
    /// <summary>
    /// The smallest and the largest object a detector takes, set over the channel's video: dragging draws the smallest
    /// object's rectangle, dragging with Shift the largest's. The rectangles are kept in fractions of the picture.
    /// </summary>
    public class MinMaxSizeEditor : UserControl
    {
        private readonly Guid _channelId;
        private readonly Canvas _canvas;
        private readonly Rectangle _minShape = new Rectangle { Stroke = Brushes.LimeGreen, StrokeThickness = 2 };
        private readonly Rectangle _maxShape = new Rectangle { Stroke = Brushes.OrangeRed, StrokeThickness = 2 };
        private readonly PluginRtVideoViewer _viewer = new PluginRtVideoViewer();
        private Point? _dragStart;
        private bool _draggingMax;

        public MinMaxSizeEditor(Guid channelId, int width, int height, Rect relativeRectMin, Rect relativeRectMax)
        {
            _channelId = channelId;
            RelativeRectMin = relativeRectMin;
            RelativeRectMax = relativeRectMax;

            _canvas = new Canvas { Width = width, Height = height, Background = Brushes.Transparent };
            _canvas.Children.Add(_minShape);
            _canvas.Children.Add(_maxShape);
            _canvas.MouseLeftButtonDown += OnMouseDown;
            _canvas.MouseMove += OnMouseMove;
            _canvas.MouseLeftButtonUp += OnMouseUp;

            var grid = new Grid { Width = width, Height = height };
            grid.Children.Add(_viewer);
            grid.Children.Add(_canvas);
            Content = grid;
            Loaded += (s, e) => _viewer.Play(_channelId);
            Unloaded += (s, e) => _viewer.Dispose();
            Place(_minShape, RelativeRectMin);
            Place(_maxShape, RelativeRectMax);
        }

        /// <summary>The archive's pictures may be shown where the channel has no live video.</summary>
        public bool NeedShowArchive { get; set; }

        public Rect RelativeRectMin { get; private set; }

        public Rect RelativeRectMax { get; private set; }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            _dragStart = e.GetPosition(_canvas);
            _draggingMax = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
            _canvas.CaptureMouse();
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (_dragStart == null)
                return;

            var rect = new Rect(_dragStart.Value, e.GetPosition(_canvas));
            rect.Intersect(new Rect(0, 0, _canvas.Width, _canvas.Height));
            if (rect.IsEmpty)
                return;

            var relative = new Rect(rect.X / _canvas.Width, rect.Y / _canvas.Height, rect.Width / _canvas.Width, rect.Height / _canvas.Height);
            if (_draggingMax)
                RelativeRectMax = relative;
            else
                RelativeRectMin = relative;
            Place(_draggingMax ? _maxShape : _minShape, relative);
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            _dragStart = null;
            _canvas.ReleaseMouseCapture();
        }

        private void Place(Rectangle shape, Rect relative)
        {
            Canvas.SetLeft(shape, relative.X * _canvas.Width);
            Canvas.SetTop(shape, relative.Y * _canvas.Height);
            shape.Width = relative.Width * _canvas.Width;
            shape.Height = relative.Height * _canvas.Height;
        }
    }
}
