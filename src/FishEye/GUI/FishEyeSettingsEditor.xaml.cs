/*
 * An editor for placing the fisheye circle over a live video view. Dragging the marker moves the
 * circle centre, clicking the backdrop sets the radius and angle from the clicked point, and the
 * wheel grows or shrinks the radius. Every change goes straight into the FishEyeSettings object
 * passed in, stored as fractions of the canvas size and as degrees, and the spokes are then
 * redrawn from those settings. GetSettings returns that same object.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace FishEye.GUI
{
    public partial class FishEyeSettingsEditor : IDisposable
    {
        private readonly CirclesForMouseControl _circles;
        private readonly FishEyeSettings _settings;
        private const double RectMouseDivider = 20;
        /// <summary>
        /// This is false only while the marker is being dragged. A mouse down on the marker sets it
        /// false and the window mouse up sets it back to true, so GridMouseMove moves the centre
        /// only in between.
        /// </summary>
        private bool _isControlledByUser;

        public FishEyeSettingsEditor(Guid sessionGuid, FishEyeSettings settings)
        {
            InitializeComponent();
            _settings = settings;
            Viewer.Play(sessionGuid);
            _isControlledByUser = true;
            _circles = new CirclesForMouseControl(viewCanvas, ViewCenter);
            _circles.Marker.MouseDown += ActiveCircleMouseDown;
            _circles.Backdrop.MouseDown += OuterCircleMouseDown;
            _circles.DrawSpokes(ViewCenter, OuterCirclePoint, RectMouseBorderWidth, RectMouseLineWidth);
        }

        public FishEyeSettings GetSettings()
        {
            return _settings;
        }

        private void ControlWindow1MouseUp(object sender, MouseButtonEventArgs e)
        {
            _isControlledByUser = true;
        }

        private void ActiveCircleMouseDown(object sender, MouseButtonEventArgs e)
        {
            _isControlledByUser = false;
            e.Handled = true;
        }

        private void GridMouseMove(object sender, MouseEventArgs e)
        {
            if (!_isControlledByUser)
            {
                var p = e.GetPosition(viewCanvas);
                // A new centre is accepted only if a square of the current radius around it stays
                // inside the canvas; otherwise the move is ignored and the centre stays put.
                if (CheckPoint(p))
                {
                    ViewCenter = e.GetPosition(viewCanvas);
                    _circles.DrawSpokes(ViewCenter, OuterCirclePoint, RectMouseBorderWidth, RectMouseLineWidth);
                }
            }
        }

        private void OuterCircleMouseDown(object sender, MouseButtonEventArgs e)
        {
            OuterCirclePoint = e.GetPosition(viewCanvas);
            _circles.DrawSpokes(ViewCenter, OuterCirclePoint, RectMouseBorderWidth, RectMouseLineWidth);
        }

        private bool CheckPoint(Point p)
        {
            // With a canvas 400 wide and a radius of 50, X must lie between 50 and 350 inclusive.
            if (p.X + RectMouseBorderWidth <= viewCanvas.Width &&
                p.Y + RectMouseBorderWidth <= viewCanvas.Height &&
                p.X - RectMouseBorderWidth >= 0 &&
                p.Y - RectMouseBorderWidth >= 0) return true;
            return false;
        }

        private void GridMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Only growth beyond half the canvas width is refused here. A shrink that would make
            // the radius zero or negative is dropped by the RectMouseBorderWidth setter. A wheel
            // delta of 120 changes the radius by 6 pixels.
            if (RectMouseBorderWidth + e.Delta / RectMouseDivider > viewCanvas.Width / 2)
            {
                return;
            }
            RectMouseBorderWidth += e.Delta / RectMouseDivider;
            _circles.DrawSpokes(ViewCenter, OuterCirclePoint, RectMouseBorderWidth, RectMouseLineWidth);
        }

        private double RectMouseBorderWidth
        {
            // The radius is stored as a fraction of canvas width: FishEyeRadius 0.25 on a canvas
            // 400 wide gives 100 pixels.
            get { return _settings.FishEyeRadius * viewCanvas.Width; }
            set
            {
                if (value <= 0) return;
                _settings.FishEyeRadius = value / viewCanvas.Width;
            }
        }

        private double RectMouseLineWidth
        {
            get { return _settings.Angle0; }
            set { _settings.Angle0 = value; }
        }

        private Point ViewCenter
        {
            // The centre is stored as fractions of canvas width and height, so it follows the
            // canvas when its size changes.
            get { return new Point(_settings.ViewCenter.X * viewCanvas.Width, _settings.ViewCenter.Y * viewCanvas.Height); }
            set { _settings.ViewCenter = new Point(value.X / viewCanvas.Width, value.Y / viewCanvas.Height); }
        }

        private Point OuterCirclePoint
        {
            get
            {
                // Angle0 is in degrees from the positive X axis. Screen Y grows downward, so a
                // larger angle turns clockwise on screen.
                return new Point()
                {
                    X = ViewCenter.X + RectMouseBorderWidth * Math.Cos(RectMouseLineWidth * Math.PI / 180),
                    Y = ViewCenter.Y + RectMouseBorderWidth * Math.Sin(RectMouseLineWidth * Math.PI / 180),
                };
            }

            set
            {
                // Negating both offsets and adding 180 moves Atan2's range to 0..360. A point
                // straight below the centre gives Atan2(-d, 0) = -90, and adding 180 makes it 90,
                // which matches the Sin term in the getter.
                double dx = -value.X + ViewCenter.X;
                double dy = -value.Y + ViewCenter.Y;
                RectMouseLineWidth = (Math.Atan2(dy, dx) * 180 / Math.PI) + 180;
                // The radius is the distance from the centre to the clicked point. A click on the
                // centre itself gives 0, which the setter ignores, so the old radius is kept.
                RectMouseBorderWidth = Math.Sqrt((ViewCenter.X - value.X) * (ViewCenter.X - value.X) +
                                                           (ViewCenter.Y - value.Y) *
                                                           (ViewCenter.Y - value.Y));
            }
        }

        public void Dispose()
        {
            Viewer.Dispose();
        }
    }
}
