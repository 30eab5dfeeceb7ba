using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Basic.Utils.Events;
using Gardalor.GUI;

namespace GUISDK.Controls
{
    /// <summary>
    /// The SDK's on-screen PTZ joystick: a knob dragged from the middle of a round pad gives the pan (X) and tilt
    /// (Y, up positive) speeds, -100 to 100, as the knob's offset over the pad's radius (JoystickMove); letting go
    /// brings it back and gives 0, 0. Either axis can be held at 0 (SetIsOnlyPan, SetIsOnlyUpDown).
    /// </summary>
    public class PTZJoystick : UserControl
    {
        private const double Size = 90;
        private const double KnobSize = 30;
        private readonly Canvas _pad = new Canvas { Width = Size, Height = Size };
        private readonly Ellipse _knob = new Ellipse { Width = KnobSize, Height = KnobSize, Fill = Brushes.Gray };
        private bool _isOnlyPan;
        private bool _isOnlyUpDown;

        public PTZJoystick()
        {
            _pad.Children.Add(new Ellipse { Width = Size, Height = Size, Stroke = Brushes.Gray, Fill = Brushes.Transparent });
            _pad.Children.Add(_knob);
            Content = _pad;
            PlaceKnob(0, 0);
            _pad.MouseLeftButtonDown += (s, e) => { _pad.CaptureMouse(); Move(e.GetPosition(_pad)); };
            _pad.MouseMove += (s, e) => { if (_pad.IsMouseCaptured) Move(e.GetPosition(_pad)); };
            _pad.MouseLeftButtonUp += (s, e) => { _pad.ReleaseMouseCapture(); PlaceKnob(0, 0); Raise(0, 0); };
        }

        public event EventHandler<EventArg<JoystickPosition>> JoystickMove;

        /// <summary>The zoom buttons beside the pad (the fisheye view shows its own).</summary>
        public bool IsZoomPanelVisible { get; set; }

        public void SetIsOnlyPan(bool value)
        {
            _isOnlyPan = value;
        }

        public void SetIsOnlyUpDown(bool value)
        {
            _isOnlyUpDown = value;
        }

        private void Move(Point point)
        {
            var radius = (Size - KnobSize) / 2;
            var dx = _isOnlyUpDown ? 0 : point.X - Size / 2;
            var dy = _isOnlyPan ? 0 : point.Y - Size / 2;
            var length = Math.Sqrt(dx * dx + dy * dy);
            if (length > radius)
            {
                dx *= radius / length;
                dy *= radius / length;
            }
            PlaceKnob(dx, dy);
            Raise((int)Math.Round(dx / radius * 100), (int)Math.Round(-dy / radius * 100));
        }

        private void PlaceKnob(double dx, double dy)
        {
            Canvas.SetLeft(_knob, (Size - KnobSize) / 2 + dx);
            Canvas.SetTop(_knob, (Size - KnobSize) / 2 + dy);
        }

        private void Raise(int x, int y)
        {
            JoystickMove?.Invoke(this, new EventArg<JoystickPosition>(new JoystickPosition(x, y)));
        }
    }
}

namespace Gardalor.GUI
{
    /// <summary>A joystick's pan (X) and tilt (Y) speeds, -100 to 100.</summary>
    public struct JoystickPosition
    {
        public JoystickPosition(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; private set; }

        public int Y { get; private set; }
    }
}
