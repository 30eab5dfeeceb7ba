/*
 * Places an editable rectangle on a WPF canvas, with four mid-edge handles, that the user can move
 * or resize inside a fixed bounding rectangle. A mouse press on the body or a handle picks a drag
 * mode from where the pointer is and whether it is over a handle, then starts a WPF drag-drop
 * carrying the body rectangle. DragTo applies each new pointer position to the shared
 * Left/Top/Width/Height state, clamps it and redraws the body and handles. CaptureOrigin then
 * stores the result as the base for the next move and clears the mode, so DragTo does nothing
 * until the next press. A small immutable descriptor pairs a channel name, id and index.
 */
using System;
using Gardalor;
using CrowdCounter.Client;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;
using Gardalor;
using CrowdCounter.Client;
using CrowdCounter;
using CrowdCounter.Common;

public class DraggableRegion
{
    /// <summary>
    /// Handle centres as fractions of width and height, in the order left-middle, right-middle,
    /// top-middle, bottom-middle; the first two get the horizontal resize cursor.
    /// </summary>
    private readonly Point[] _handleOffsets = new[]{ new Point(0, .5), new Point(1, .5), new Point(.5, 0), new Point(.5, 1) };
    public Rectangle BodyRectangle;
    public Rectangle[] Handles;
    /// <summary>
    /// Bounds that resizing and FixInBounds keep the region inside.
    /// </summary>
    private Rect _container;
    public double Left;
    public double Top;
    public double Width;
    public double Height;
    /// <summary>
    /// Geometry when the current drag began; Move offsets from these rather than from the live
    /// values.
    /// </summary>
    public double dragStartLeft;
    public double dragStartTop;
    public double dragStartHeight;
    public double dragStartWidth;
    /// <summary>
    /// Pointer position at mouse-down, in the parent panel's coordinates, which are the same space
    /// as Left and Top.
    /// </summary>
    private Point PreviousPosition;

    public const int HandleSize = 9;
    public int Order;

    private DragMode _dragMode;
    private double _canvasWidth;
    /// <summary>
    /// True while the pointer is over any handle; resizing is only chosen when this is set.
    /// </summary>
    private bool inside = false;

    public DraggableRegion(Rectangle item, Rect newArea, Canvas c, Rect area)
    {
        Canvas.SetLeft(item, newArea.Left);
        Canvas.SetTop(item, newArea.Top);
        item.Width = newArea.Width;
        item.Height = newArea.Height;
        item.InvalidateVisual();
        Left = newArea.X;
        Top = newArea.Y;
        Width = newArea.Width;
        Height = newArea.Height;

        dragStartLeft = newArea.X;
        dragStartTop = newArea.Y;
        dragStartWidth = newArea.Width;
        dragStartHeight = newArea.Height;

        BodyRectangle = item;
        BodyRectangle.AllowDrop = true;

        BodyRectangle.MouseDown += OnMouseDown;

        c.Children.Add(BodyRectangle);

        Panel.SetZIndex(BodyRectangle, 1);

        // The body is laid out immediately, but the handles below are not positioned until
        // UpdateHandles runs.
        _container = area;

        Handles = new Rectangle[4];
        for (int i = 0; i < 4; ++i)
        {
            var c1 = new Rectangle
            {
                StrokeThickness = 1,
                Stroke = new SolidColorBrush(Colors.Red),
                Fill = new SolidColorBrush
                {
                    Color = Colors.Red,
                },
                Cursor = i < 2 ? Cursors.SizeWE : Cursors.SizeNS,
                AllowDrop = true,
                Width = HandleSize,
                Height = HandleSize
            };
            Handles[i] = c1;

            // Handles share the body's press handler, so a drag from a handle also carries
            // BodyRectangle as its data.
            c1.MouseDown += OnMouseDown;
            c1.MouseEnter += OnHandleMouseEnter;
            c1.MouseLeave += OnHandleMouseLeave;

            c.Children.Add(c1);
            Panel.SetZIndex(c1, 1);
        }

        _canvasWidth = c.ActualWidth;
    }

    public DragMode Mode {
        get { return _dragMode; }
        set { _dragMode = value; }
    }

    /// <summary>
    /// Each handle is centred on its edge point. For Left 10, Top 20, Width 100, Height 40, the
    /// right handle gets left 10+99-4=105 and top 20+19-4=35. HandleSize/2 is integer 4, and a
    /// nonzero fraction takes 1 off so the handle sits on the last pixel.
    /// </summary>
    public void UpdateHandles(bool show, int zIndex)
    {
        for (int i = 0; i < 4; ++i)
        {
            var c1 = Handles[i];
            var left = _handleOffsets[i].X > 0 ? Width * _handleOffsets[i].X - 1 : Width * _handleOffsets[i].X;
            var top = _handleOffsets[i].Y > 0 ? Height * _handleOffsets[i].Y - 1 : Height * _handleOffsets[i].Y;


            Canvas.SetLeft(c1, this.Left + left - HandleSize/2);
            Canvas.SetTop(c1, this.Top + top - HandleSize/2);
            c1.Width = HandleSize;
            c1.Height = HandleSize;
            if (show)
            {
                c1.Stroke = new SolidColorBrush(Colors.YellowGreen);
                c1.Fill = new SolidColorBrush(Colors.YellowGreen);
                // A negative zIndex leaves the handles' current stacking unchanged, as DragTo
                // does.
                if (zIndex >= 0)
                {
                    Panel.SetZIndex(c1, zIndex);
                }
            }
            else
            {
                // Hiding uses zero-opacity brushes instead of removing the handles, so they stay
                // on the canvas at their positions.
                c1.Stroke = new SolidColorBrush { Color = Colors.Red, Opacity = 0 };
                c1.Fill = new SolidColorBrush { Color = Colors.Red, Opacity = 0 };
            }
        }
    }

    private void OnHandleMouseEnter(object sender, MouseEventArgs e)
    {
        inside = true;
    }
    private void OnHandleMouseLeave(object sender, MouseEventArgs e)
    {
        inside = false;
    }

    void OnMouseDown(object sender, MouseButtonEventArgs args)
    {
        var panel = BodyRectangle.Parent as Panel;
        if (panel == null) return;
        PreviousPosition = args.GetPosition(panel);
        _dragMode = GetDragMode(PreviousPosition);
        // Move for a move and Link for any resize, so the drop side can tell the two apart.
        var e = _dragMode == DragMode.Move ? DragDropEffects.Move : DragDropEffects.Link;
        DragDrop.DoDragDrop(BodyRectangle, BodyRectangle, e);
    }


    private DragMode GetDragMode(Point newposition)
    {
        double x = newposition.X - this.Left;
        double y = newposition.Y - this.Top;
        // Within 6 pixels of an edge while over a handle. Right is checked before left, so a
        // region under 12 pixels wide resolves to ResizeRight.
        if (Math.Abs(x - this.Width) < 6 && inside) return DragMode.ResizeRight;
        if (Math.Abs(x) < 6 && inside) return DragMode.ResizeLeft;
        if (Math.Abs(y - this.Height) < 6 && inside) return DragMode.ResizeBottom;
        if (Math.Abs(y) < 6 && inside) return DragMode.ResizeTop;
        return DragMode.Move;
    }

    /// <summary>
    /// Call after a drag ends: the next Move then starts from the current geometry, and the None
    /// mode stops stray DragTo calls.
    /// </summary>
    public void CaptureOrigin()
    {
        dragStartLeft = Left;
        dragStartTop = Top;
        dragStartWidth = Width;
        dragStartHeight = Height;
        _dragMode = DragMode.None;
    }

    public void DragTo(Point newposition)
    {
        switch (_dragMode)
        {
            case DragMode.None:
                break;
            case DragMode.Move:
                {
                    // Offset from the press point, added to the start geometry. With a press at
                    // (50,50), dragStartLeft 10 and a move to (70,45), Left becomes 30 and Top
                    // becomes dragStartTop-5.
                    var dx = newposition.X - PreviousPosition.X;
                    var dy = newposition.Y - PreviousPosition.Y;
                    this.Left = dragStartLeft + dx;
                    this.Top = dragStartTop + dy;
                }
                break;
            case DragMode.ResizeBottom:
                {
                    // Resizes use the absolute pointer position, clamped to the container, and
                    // keep at least 10 pixels.
                    if (newposition.Y > _container.Bottom)
                        newposition.Y = _container.Bottom;
                    this.Height = Math.Max(newposition.Y - this.Top, 10);
                }
                break;
            case DragMode.ResizeTop:
                {
                    if (newposition.Y < _container.Top)
                        newposition.Y = _container.Top;
                    // The bottom edge stays fixed. With Top 20 and Height 40, pointer y 30 gives
                    // Height 30 and Top 30. Pointer y 55 gives max(5,10)=10, which is not above
                    // 10, so nothing changes instead of the region snapping to 10.
                    var h = Math.Max(this.Top + Height - newposition.Y, 10);
                    if (h > 10)
                    {
                        Height = h;
                        Top = newposition.Y;
                    }
                }
                break;
            case DragMode.ResizeRight:
                {
                    if (newposition.X > _container.Right)
                        newposition.X = _container.Right;
                    this.Width = Math.Max(newposition.X - this.Left, 10);
                }
                break;
            case DragMode.ResizeLeft:
                {
                    if (newposition.X < _container.Left)
                        newposition.X = _container.Left;
                    // Mirrors ResizeTop: the right edge stays fixed and the change is skipped once
                    // the width would reach the 10-pixel minimum.
                    var w = Math.Max(this.Width + this.Left - newposition.X, 10);
                    if (w > 10)
                    {
                        Width = w;
                        Left = newposition.X;
                    }
                }
	            break;
        }
        FixInBounds();

        // The rectangle is only re-laid out when geometry differs from its current layout by more
        // than 0.001.
        if (Math.Abs(Left - Canvas.GetLeft(BodyRectangle)) > 0.001 || Math.Abs(Top - Canvas.GetTop(BodyRectangle)) > 0.001 || Math.Abs(Width - BodyRectangle.Width) > 0.001 || Math.Abs(Height - BodyRectangle.Height) > 0.001)
        {
            Canvas.SetLeft(BodyRectangle, Left);
            Canvas.SetTop(BodyRectangle, Top);
            BodyRectangle.Width = Width;
            BodyRectangle.Height = Height;
            BodyRectangle.InvalidateVisual();
        }
        UpdateHandles(true, -1);
    }

    /// <summary>
    /// Shifts the region back inside the container without shrinking it; the right and bottom
    /// checks run last, so they win if both sides of an axis overflow.
    /// </summary>
    private void FixInBounds()
    {
        if (Left < _container.Left)
        {
            Left = _container.Left;
        }
        if (Left + Width > _container.Right)
        {
            Left = _container.Right - Width;
        }
        if (Top < _container.Top)
        {
            Top = _container.Top;
        }
        if (Top + Height > _container.Bottom)
        {
            Top = _container.Bottom - Height;
        }
    }

    public void Highlight(Color c, int z, bool show)
    {
        BodyRectangle.StrokeThickness = 1;
        BodyRectangle.Stroke = new SolidColorBrush(c);
        // The fill at 0.4 opacity keeps whatever lies beneath visible.
        BodyRectangle.Fill = new SolidColorBrush
        {
            Color = c,
            Opacity = 0.4
        };
        BodyRectangle.Cursor = Cursors.Hand;
        // Handles go one level above the body so they stay clickable over it.
        UpdateHandles(show, z + 1);
        Panel.SetZIndex(BodyRectangle, z);
    }
}

/// <summary>
/// Immutable after construction; all three values come only from the constructor.
/// </summary>
public class ChannelContentDescriptor : IChannelContentDescription, ISecObjectOrChanelDescription
{
    public int Index { get; private set; }
    public string Name { get; private set; }
    public Guid Id { get; private set; }
    public ChannelContentDescriptor(string name, Guid id, int index)
    {
        Name = name;
        Id = id;
        Index = index;
    }
}
