/*
 * Interactive overlay that draws a counting segment between two endpoints stored as fractions of
 * the render canvas, with a crossing arrow, entering and exiting labels and two draggable handle
 * ellipses. Any change to Point1 or Point2 runs UpdateVisuals, which scales the points to pixels,
 * gets the arrow geometry from ArcPointCalculator, places the labels and centres the handles.
 * Dragging a handle writes a new fractional point back, and ShowIn and ShowOut show or hide the
 * arrow heads and label of each direction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace PeopleCounting.Client.GUI.Configurator
{
    /// <summary>
    ///     Логика взаимодействия для LineSegmentSelector.xaml
    /// </summary>
    public sealed partial class LineSegmentSelector
    {
        /// <summary>
        /// Endpoints are canvas fractions, 0 to 1 on each axis; a change redraws everything.
        /// </summary>
        public static readonly DependencyProperty Point1Property = DependencyProperty.Register(
            "Point1", typeof(Point), typeof(LineSegmentSelector), new PropertyMetadata(default(Point),
                OnPointChange));

        public static readonly DependencyProperty Point2Property = DependencyProperty.Register(
            "Point2", typeof(Point), typeof(LineSegmentSelector), new PropertyMetadata(default(Point),
                OnPointChange));

        /// <summary>
        /// ShowIn drives arrow heads 1 and 2 and LbEntering, ShowOut drives heads 3 and 4 and
        /// LbExiting; both default to shown.
        /// </summary>
        public static readonly DependencyProperty ShowInProperty = DependencyProperty.Register(
            "ShowIn", typeof(bool), typeof(LineSegmentSelector), new PropertyMetadata(true, OnModeChange));

        public static readonly DependencyProperty ShowOutProperty = DependencyProperty.Register(
            "ShowOut", typeof(bool), typeof(LineSegmentSelector), new PropertyMetadata(true, OnModeChange));

        /// <summary>
        /// Angle between each arrow-head stroke and the arrow body, 22.5 degrees.
        /// </summary>
        private const double ArrowHeadToBodyAngle = Math.PI / 8.0;
        /// <summary>
        /// Handle being dragged; set on mouse enter and cleared on mouse up.
        /// </summary>
        private Ellipse _activeEllipse;

        public LineSegmentSelector()
        {
            InitializeComponent();
        }

        public Point Point1
        {
            get => (Point) GetValue(Point1Property);
            set => SetValue(Point1Property, value);
        }

        public Point Point2
        {
            get => (Point) GetValue(Point2Property);
            set => SetValue(Point2Property, value);
        }

        public bool ShowIn
        {
            get => (bool) GetValue(ShowInProperty);
            set => SetValue(ShowInProperty, value);
        }

        public bool ShowOut
        {
            get => (bool) GetValue(ShowOutProperty);
            set => SetValue(ShowOutProperty, value);
        }

        public void SetSegmentCoordinates(Point p1, Point p2)
        {
            Point1 = p1;
            Point2 = p2;
            // The explicit redraw covers unchanged values, for which the property callbacks do not
            // fire.
            UpdateVisuals();
        }

        public void SwapPoints()
        {
            var temp = Point1;
            var temp2 = Point2;

            Point1 = temp2;
            // Each assignment fires OnPointChange, so an intermediate redraw with both ends equal
            // happens before the final UpdateVisuals.
            Point2 = temp;
            UpdateVisuals();
        }

        private static void OnPointChange(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is LineSegmentSelector lineSelector)
                lineSelector.UpdateVisuals();
        }

        private static void OnModeChange(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is LineSegmentSelector lineSelector))
                return;
            var visibilityIn = lineSelector.ShowIn ? Visibility.Visible : Visibility.Collapsed;
            var visibilityOut = lineSelector.ShowOut ? Visibility.Visible : Visibility.Collapsed;

            lineSelector.LbEntering.Visibility = visibilityIn;
            lineSelector.LnArrowHead1.Visibility = visibilityIn;
            lineSelector.LnArrowHead1Bkg.Visibility = visibilityIn;
            lineSelector.LnArrowHead2.Visibility = visibilityIn;
            lineSelector.LnArrowHead2Bkg.Visibility = visibilityIn;

            lineSelector.LbExiting.Visibility = visibilityOut;
            lineSelector.LnArrowHead3.Visibility = visibilityOut;
            lineSelector.LnArrowHead3Bkg.Visibility = visibilityOut;
            lineSelector.LnArrowHead4.Visibility = visibilityOut;
            lineSelector.LnArrowHead4Bkg.Visibility = visibilityOut;
        }

        private void UpdateVisuals()
        {
            RenderVisuals();
            // Handles are centred on the pixel endpoints written by DrawLine, so RenderVisuals
            // must run first.
            Canvas.SetTop(El1, LnMainSegment.Y1 - El1.Height / 2);
            Canvas.SetLeft(El1, LnMainSegment.X1 - El1.Width / 2);
            Canvas.SetTop(El2, LnMainSegment.Y2 - El2.Height / 2);
            Canvas.SetLeft(El2, LnMainSegment.X2 - El2.Width / 2);
        }

        private void RenderVisuals()
        {
            // Order matters: DrawArrow reads LnMainSegment written by DrawLine, and
            // SetTextPosition reads LnArrowBody written by DrawArrow.
            DrawLine();
            DrawArrow(new Point(LnMainSegment.X1, LnMainSegment.Y1),
                new Point(LnMainSegment.X2, LnMainSegment.Y2));
            SetTextPosition();
        }

        private void DrawLine()
        {
            // Each line and its background twin get the same coordinates; fractions become pixels,
            // e.g. 0.5 on a 480-wide canvas is X 240.
            LnMainSegmentBkg.X1 = LnMainSegment.X1 = Point1.X * RenderCanvas.ActualWidth;
            LnMainSegmentBkg.X2 = LnMainSegment.X2 = Point2.X * RenderCanvas.ActualWidth;
            LnMainSegmentBkg.Y1 = LnMainSegment.Y1 = Point1.Y * RenderCanvas.ActualHeight;
            LnMainSegmentBkg.Y2 = LnMainSegment.Y2 = Point2.Y * RenderCanvas.ActualHeight;
        }

        private void DrawArrow(Point p1, Point p2)
        {
            var canvasSize = new Size(RenderCanvas.ActualWidth, RenderCanvas.ActualHeight);
            ArcPointCalculator.CalculateArrowPoints(ArrowHeadToBodyAngle, canvasSize, p1, p2,
                out Point arrowEnd, out Point middlePoint, out Point p3, out Point head2End,
                out Point p4, out Point head4End);
            // L1 - arrow body
            LnArrowBody.X1 = LnArrowBodyBkg.X1 = middlePoint.X;
            LnArrowBody.Y1 = LnArrowBodyBkg.Y1 = middlePoint.Y;
            LnArrowBody.X2 = LnArrowBodyBkg.X2 = arrowEnd.X;
            LnArrowBody.Y2 = LnArrowBodyBkg.Y2 = arrowEnd.Y;

            // L2 - left arrow head
            LnArrowHead1.X1 = LnArrowHead1Bkg.X1 = middlePoint.X;
            LnArrowHead1.Y1 = LnArrowHead1Bkg.Y1 = middlePoint.Y;
            LnArrowHead2.X1 = LnArrowHead2Bkg.X1 = middlePoint.X;
            LnArrowHead2.Y1 = LnArrowHead2Bkg.Y1 = middlePoint.Y;

            // right arrow head
            LnArrowHead3.X1 = LnArrowHead3Bkg.X1 = arrowEnd.X;
            LnArrowHead3.Y1 = LnArrowHead3Bkg.Y1 = arrowEnd.Y;
            LnArrowHead4.X1 = LnArrowHead4Bkg.X1 = arrowEnd.X;
            LnArrowHead4.Y1 = LnArrowHead4Bkg.Y1 = arrowEnd.Y;

            // Heads 1 and 2 fan out from the body's start to p3 and head2End, and heads 3 and 4
            // from its end to p4 and head4End.
            LnArrowHead1.X2 = LnArrowHead1Bkg.X2 = p3.X;
            LnArrowHead1.Y2 = LnArrowHead1Bkg.Y2 = p3.Y;
            LnArrowHead3.X2 = LnArrowHead3Bkg.X2 = p4.X;
            LnArrowHead3.Y2 = LnArrowHead3Bkg.Y2 = p4.Y;
            LnArrowHead2.X2 = LnArrowHead2Bkg.X2 = head2End.X;
            LnArrowHead2.Y2 = LnArrowHead2Bkg.Y2 = head2End.Y;
            LnArrowHead4.X2 = LnArrowHead4Bkg.X2 = head4End.X;
            LnArrowHead4.Y2 = LnArrowHead4Bkg.Y2 = head4End.Y;
        }

        private void SetTextPosition()
        {
            // Y1 >= Y2 shifts the entering label left by its width, otherwise the exiting label;
            // X1 >= X2 shifts the exiting label up by its height, otherwise the entering label.
            var shiftFlagX = LnMainSegment.X1 >= LnMainSegment.X2;
            var shiftFlagY = LnMainSegment.Y1 >= LnMainSegment.Y2;
            var x1 = Math.Max(LnArrowBody.X1 - (shiftFlagY ? LbEntering.ActualWidth : 0), 0);
            var y1 = Math.Max(LnArrowBody.Y1 - (shiftFlagX ? 0 : LbEntering.ActualHeight), 0);
            var x2 = Math.Max(LnArrowBody.X2 - (shiftFlagY ? 0 : LbExiting.ActualWidth), 0);
            var y2 = Math.Max(LnArrowBody.Y2 - (shiftFlagX ? LbExiting.ActualHeight : 0), 0);

            // Labels are kept inside the canvas, e.g. a 60-wide label at x 450 on a 480-wide
            // canvas lands at 420; a label larger than the canvas can still get a negative margin,
            // since this upper clamp runs after the zero floor.
            LbEntering.Margin = new Thickness(
                Math.Min(RenderCanvas.ActualWidth - LbEntering.ActualWidth, x1),
                Math.Min(RenderCanvas.ActualHeight - LbEntering.ActualHeight, y1),
                0, 0);
            LbExiting.Margin = new Thickness(
                Math.Min(RenderCanvas.ActualWidth - LbExiting.ActualWidth, x2),
                Math.Min(RenderCanvas.ActualHeight - LbExiting.ActualHeight, y2),
                0, 0);
        }

        private void RenderCanvas_OnMouseMove(object sender, MouseEventArgs e)
        {
            // Moves only act while the left button is down and a handle is active.
            if (e.LeftButton == MouseButtonState.Released || _activeEllipse == null) return;

            var mp = e.GetPosition(RenderCanvas);
            // Clamping keeps the whole handle on the canvas; e.g. with a 10x10 handle on 480x270,
            // a mouse at (500, -3) becomes (475, 5), stored as (475/480, 5/270).
            var mpx = Math.Min(mp.X, RenderCanvas.ActualWidth - _activeEllipse.Width / 2);
            var mpy = Math.Min(mp.Y, RenderCanvas.ActualHeight - _activeEllipse.Height / 2);
            mpx = Math.Max(_activeEllipse.Width / 2, mpx);
            mpy = Math.Max(_activeEllipse.Height / 2, mpy);

            if (_activeEllipse == El1)
                Point1 = new Point(mpx / RenderCanvas.ActualWidth, mpy / RenderCanvas.ActualHeight);
            else if (_activeEllipse == El2)
                Point2 = new Point(mpx / RenderCanvas.ActualWidth, mpy / RenderCanvas.ActualHeight);

            Canvas.SetLeft(_activeEllipse, mpx - _activeEllipse.Width / 2);
            Canvas.SetTop(_activeEllipse, mpy - _activeEllipse.Height / 2);
            RenderVisuals();
        }

        private void RenderCanvas_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            _activeEllipse = null;
            // A null background makes empty canvas areas stop receiving mouse input again.
            RenderCanvas.Background = null;
        }

        private void El_OnMouseEnter(object sender, MouseEventArgs e)
        {
            _activeEllipse = sender as Ellipse;

            // A transparent brush, unlike null, makes the empty canvas hit-testable, so mouse
            // moves keep arriving when the pointer leaves the handle during a drag.
            RenderCanvas.Background = new SolidColorBrush(Colors.Transparent);
        }

        private void RenderCanvas_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Pixel positions depend on the canvas's actual size, so each resize redraws from the
            // fractional points.
            UpdateVisuals();
        }
    }
}
