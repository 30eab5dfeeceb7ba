/*
 * Lets the user move and resize one rectangular zone on a WPF canvas. The constructor places the
 * zone shape and four handles at the midpoints of its left, right, top and bottom edges. A mouse
 * press on the zone or a handle records the start point, picks a drag mode and starts a WPF
 * drag-and-drop. DragTo then applies each pointer position against the geometry saved at the last
 * EndDrag, clamps the zone to a limit rectangle and repositions the shape and handles. EndDrag
 * commits the result as the new starting geometry.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CrowdCounter.Client
{
    public class ZoneResizer
    {
        public Rectangle zoneShape;
        public Rectangle[] handles;

        //resize ellipses coordinates
        private readonly Point[] _resizeEllipseCoordinates;

        //current zone coordinates
        public double left;
        public double top;
        public double width;
        public double height;

        //default zone coordinates for comparsion
        public double startLeft;
        public double startTop;
        public double startHeight;
        public double startWidth;
        /// <summary>
        /// Canvas position of the mouse press, in the same coordinates as left and top; Move
        /// offsets are measured from it.
        /// </summary>
        private Point DragStartPoint;
        private DragMode _dragMode;
        //max screen zone coordinates
        Rect _maxZoneForLimit;

        /// <summary>
        /// Handle width and height in pixels; UpdateHandles shifts each handle by 4 to center it on
        /// its anchor.
        /// </summary>
        public const int HandleSize = 9;
        public int layer;
        private double _lastPanelWidth;

        /// <summary>
        /// True while the pointer is over any handle; GetDragMode picks a resize mode only while
        /// this is set.
        /// </summary>
        bool _mouseOverEleptic = false;

        /// <summary>
        /// zoneRect is in canvas pixels and becomes both the current and the starting geometry. The
        /// shape and the handles join the canvas at z-index 1, and the handles start as filled red
        /// squares until UpdateHandles or Highlight restyles them.
        /// </summary>
        public ZoneResizer(Rectangle zone, Rect zoneRect, Canvas canvas,
            Rect maxZoneForLimit)
        {
            Canvas.SetLeft(zone, zoneRect.Left);
            Canvas.SetTop(zone, zoneRect.Top);
            zone.Width = zoneRect.Width;
            zone.Height = zoneRect.Height;
            zone.InvalidateVisual();

            //initialize current position variables
            left = zoneRect.X;
            top = zoneRect.Y;
            width = zoneRect.Width;
            height = zoneRect.Height;
            //initialize default position variables
            startLeft = zoneRect.X;
            startTop = zoneRect.Y;
            startWidth = zoneRect.Width;
            startHeight = zoneRect.Height;

            zoneShape = zone;
            zoneShape.AllowDrop = true;
            zoneShape.MouseDown += onMouseDown;

            canvas.Children.Add(zoneShape);
            Panel.SetZIndex(zoneShape, 1);

            _maxZoneForLimit = maxZoneForLimit;

            _resizeEllipseCoordinates = new Point[4];
            // Anchors as fractions of width and height: index 0 is the left edge middle, 1 the
            // right, 2 the top, 3 the bottom. The cursor choice below relies on this order.
            _resizeEllipseCoordinates[0] = new Point(0.0, 0.5);
            _resizeEllipseCoordinates[1] = new Point(1.0, 0.5);
            _resizeEllipseCoordinates[2] = new Point(0.5, 0.0);
            _resizeEllipseCoordinates[3] = new Point(0.5, 1.0);

            handles = new Rectangle[4];
            //generate resize ellipses
            for (int i = 0; i < 4; i++)
            {
                Rectangle ellipse = new Rectangle()
                {
                    StrokeThickness = 1,
                    Stroke = new SolidColorBrush(Colors.Red),
                    Fill =
                        new SolidColorBrush {Color = Colors.Red},
                    Cursor = (i == 0 || i == 1) ? Cursors.SizeWE : Cursors.SizeNS,
                    AllowDrop = true,
                    Width = HandleSize,
                    Height = HandleSize
                };
                ellipse.MouseDown += onMouseDown;
                ellipse.MouseEnter += ellipseMouseEnter;
                ellipse.MouseLeave += ellipseMouseLeave;
                handles[i] = ellipse;
                canvas.Children.Add(ellipse);
                Panel.SetZIndex(ellipse, 1);
            }
            _lastPanelWidth = canvas.ActualWidth;
        }

        public DragMode CurrentDragMode
        {
            get { return _dragMode; }
            set { _dragMode = value; }
        }

        /// <summary>
        /// Anchors above 0 are pulled in by 1 px, and every handle is shifted 4 px left and up; for
        /// left 50 and width 100, the right handle goes to x 50 + 99 - 4 = 145. A negative
        /// zindexValue keeps each handle's z-index. Hidden handles keep their position but get
        /// fully transparent brushes.
        /// </summary>
        public void UpdateHandles(bool show, int zindexValue)
        {
            for (int i = 0; i < 4; i++)
            {
                Rectangle ellipse = handles[i];

                double leftEllipseCatOfset = _resizeEllipseCoordinates[i].X > 0 ? (width * _resizeEllipseCoordinates[i].X) - 1.0 : (width * _resizeEllipseCoordinates[i].X);
                double topEllipseCatOfset = _resizeEllipseCoordinates[i].Y > 0 ? (height * _resizeEllipseCoordinates[i].Y) - 1.0 : (height * _resizeEllipseCoordinates[i].Y);
                Canvas.SetLeft(ellipse, left + leftEllipseCatOfset - 4);
                Canvas.SetTop(ellipse, top + topEllipseCatOfset - 4);

                ellipse.Width = HandleSize;
                ellipse.Height = HandleSize;
                if (show)
                {
                    Color eColor = (Color)System.Windows.Media.ColorConverter.ConvertFromString("YellowGreen");
                    ellipse.Stroke = new SolidColorBrush(eColor);
                    ellipse.Fill = new SolidColorBrush(eColor);
                    if (zindexValue >= 0)
                        Panel.SetZIndex(ellipse, zindexValue);
                }
                else
                {
                    ellipse.Stroke = new SolidColorBrush { Color = Colors.Red, Opacity = 0 };
                    ellipse.Fill = new SolidColorBrush { Color = Colors.Red, Opacity = 0 };
                }
            }
        }

        void ellipseMouseEnter(object sender, MouseEventArgs e)
        {
            _mouseOverEleptic = true;
        }

        void ellipseMouseLeave(object sender, MouseEventArgs e)
        {
            _mouseOverEleptic = false;
        }

        void onMouseDown(object sender, MouseButtonEventArgs e)
        {
            // No drag starts when the zone is not inside a Panel; the press point is taken in that
            // panel's coordinates.
            var canvas = zoneShape.Parent as Panel;
            if (canvas == null) return;
            DragStartPoint = e.GetPosition(canvas);
            _dragMode = GetDragMode(DragStartPoint);
            // A plain move passes Move and every resize mode passes Link. The zone shape is the
            // drag data either way, even when a handle was pressed. DoDragDrop returns only when
            // the drag ends.
            DragDropEffects dde = _dragMode == DragMode.Move ?
                DragDropEffects.Move : DragDropEffects.Link;
            DragDrop.DoDragDrop(zoneShape, zoneShape, dde);
        }

        /// <summary>
        /// Определяет текущий режим перетягивания (левый край, правый и т. д.)
        /// </summary>
        private DragMode GetDragMode(Point startPoint)
        {
            // A press within 6 px of an edge on one axis, with the pointer over a handle, gives a
            // resize. The checks run right, left, bottom, top, so on a zone narrower than 12 px a
            // press on the top or bottom handle is also near the right edge and becomes
            // ResizeRight. Anywhere else gives a move.
            double diffX = startPoint.X - left;
            double diffY = startPoint.Y - top;
            if (Math.Abs(diffX - width) < 6 && _mouseOverEleptic)
                return DragMode.ResizeRight;
            if (Math.Abs(diffX) < 6 && _mouseOverEleptic)
                return DragMode.ResizeLeft;
            if (Math.Abs(diffY - height) < 6 && _mouseOverEleptic)
                return DragMode.ResizeBottom;
            if (Math.Abs(diffY) < 6 && _mouseOverEleptic)
                return DragMode.ResizeTop;
            return DragMode.Move;
        }

        /// <summary>
        /// Commits the current geometry as the base for the next drag. It also sets mode None,
        /// under which DragTo changes nothing before clamping.
        /// </summary>
        public void EndDrag()
        {
            startLeft = left;
            startTop = top;
            startWidth = width;
            startHeight = height;
            _dragMode = DragMode.None;
        }

        /// <summary>
        /// For Move, the offset from DragStartPoint is added to the start position, so repeated
        /// calls during one drag do not accumulate.
        /// </summary>
        public void DragTo(Point movePoint)
        {
            //корректировка координат
            switch (_dragMode)
            {
                case DragMode.Move:
                    {
                        var diff = movePoint - DragStartPoint;
                        left = startLeft + diff.X;
                        top = startTop + diff.Y;
                        break;
                    }
                case DragMode.ResizeBottom:
                    {
                        // Resize edges are clamped to the limit first; bottom and right resizing
                        // never makes the size smaller than 10.
                        if (movePoint.Y > _maxZoneForLimit.Bottom)
                            movePoint.Y = _maxZoneForLimit.Bottom;
                        height = Math.Max(movePoint.Y - top, 10);
                        break;
                    }
                case DragMode.ResizeTop:
                    {
                        if (movePoint.Y < _maxZoneForLimit.Top)
                            movePoint.Y = _maxZoneForLimit.Top;
                        // The top and left edges move only if the new size stays above 10. With
                        // top 100 and height 50, y 130 gives top 130 and height 20. A pointer at y
                        // 145 gives 5, raised to 10, which is not above 10, so nothing changes.
                        double dHeight = Math.Max(top + height - movePoint.Y, 10);
                        if (dHeight > 10)
                        {
                            height = dHeight;
                            top = movePoint.Y;
                        }
                        break;
                    }
                case DragMode.ResizeRight:
                    {
                        if (movePoint.X > _maxZoneForLimit.Right)
                            movePoint.X = _maxZoneForLimit.Right;
                        width = Math.Max(movePoint.X - left, 10);
                        break;
                    }
                case DragMode.ResizeLeft:
                    {
                        if (movePoint.X < _maxZoneForLimit.Left)
                            movePoint.X = _maxZoneForLimit.Left;
                        double dWidth = Math.Max(width + left - movePoint.X, 10);
                        if (dWidth > 10)
                        {
                            width = dWidth;
                            left = movePoint.X;
                        }
                        break;
                    }
            }

            // Clamping after every mode also keeps a moved zone inside the limit.
            BoundPosition();

            // The shape is updated only when a value differs from the starting geometry by more
            // than 0.001. Handles are always repositioned and shown, and -1 leaves their z-index
            // alone.
            if (Math.Abs(left - startLeft) > 0.001 ||
                Math.Abs(top - startTop) > 0.001 ||
                Math.Abs(width - startWidth) > 0.001 ||
                Math.Abs(height - startHeight) > 0.001)
            {
                Canvas.SetLeft(zoneShape, left);
                Canvas.SetTop(zoneShape, top);
                zoneShape.Width = width;
                zoneShape.Height = height;
                zoneShape.InvalidateVisual();
            }
            UpdateHandles(true, -1);
        }

        /// <summary>
        /// Only shifts the zone, never shrinks it. The right and bottom checks run last, so a zone
        /// wider or taller than the limit ends with left or top before the limit's Left or Top.
        /// </summary>
        private void BoundPosition()
        {
            if (left < _maxZoneForLimit.Left)
                left = _maxZoneForLimit.Left;
            if (left + width > _maxZoneForLimit.Right)
                left = _maxZoneForLimit.Right - width;
            if (top < _maxZoneForLimit.Top)
                top = _maxZoneForLimit.Top;
            if (top + height > _maxZoneForLimit.Bottom)
                top = _maxZoneForLimit.Bottom - height;
        }

        /// <summary>
        /// Outlines the zone in the given color with a 40% opacity fill of that color. The handles
        /// go one z-index above the zone, shown in yellow-green or made transparent as showHandles
        /// says.
        /// </summary>
        public void Highlight(Color color, int zIndex, bool showHandles)
        {
            zoneShape.StrokeThickness = 1;
            zoneShape.Stroke = new SolidColorBrush(color);
            zoneShape.Fill = new SolidColorBrush { Color = color, Opacity = 0.4 };
            zoneShape.Cursor = Cursors.Hand;
            UpdateHandles(showHandles, zIndex + 1);
            Panel.SetZIndex(zoneShape, zIndex);
        }
    }
}
