/*
 * Wraps a WPF Rectangle on a Canvas as an item that can be moved or resized with the mouse. The
 * constructor places the rectangle, creates four handle rectangles at the midpoints of its edges
 * and adds all five to the canvas. A mouse press on the rectangle or any handle picks a DragMode
 * from where the press landed and whether the pointer is over a handle, then starts a WPF
 * drag-drop carrying the rectangle. ApplyDrag turns a pointer position into new Item geometry,
 * clamps it to the stored bounds and redraws the rectangle and handles. BeginDrag copies that
 * geometry into the Start fields and resets the mode to None.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;
using QueueCounter;

public class ResizableDragItem
{
    public Rectangle ItemRectangle; // rect
    public Rectangle[] ResizeHandles; // resizers

    /// <summary>
    /// Each anchor is a fraction of width and height: index 0 is the left edge middle, 1 the right,
    /// 2 the top and 3 the bottom. The constructor gives indexes 0 and 1 the horizontal cursor.
    /// </summary>
    private Point[] handleAnchors; // resizers position

    // current position and size
    public double ItemX;
    public double ItemY;
    public double ItemWidth;
    public double ItemHeight;
    // position and size at drag start
    public double StartX;
    /// <summary>
    /// The Start fields are the baseline for Move offsets and for the change test at the end of
    /// ApplyDrag.
    /// </summary>
    public double StartY;
    public double StartHeight;
    public double StartWidth;

    private Point dragStartPoint;
    private DragMode dragMode;
    private Rect bounds;

    public const int HandleSize = 9;
    /// <summary>
    /// Counts the canvas children this item added: four handles plus the rectangle, so it is 5
    /// after construction.
    /// </summary>
    public int ElementCount;

    /// <summary>
    /// Set only by the handles' MouseEnter and MouseLeave. GetDragMode needs it for every resize
    /// mode, so a press near an edge but off a handle becomes a move.
    /// </summary>
    private bool isOverHandle = false;

    // init
    public ResizableDragItem(Rectangle rectangle, Rect area, Canvas canvas, Rect limits)
    {
        // The rectangle takes area's geometry as given. limits is only stored as bounds, and area
        // is not clamped to it here.
        Canvas.SetLeft(rectangle, area.Left);
        Canvas.SetTop(rectangle, area.Top);
        rectangle.Width = area.Width;
        rectangle.Height = area.Height;
        rectangle.InvalidateVisual();

        ItemX = area.X;
        ItemY = area.Y;
        ItemWidth = area.Width;
        ItemHeight = area.Height;

        // Start equals current, so an ApplyDrag before any BeginDrag measures from the initial
        // placement.
        StartX = area.X;
        StartY = area.Y;
        StartWidth = area.Width;
        StartHeight = area.Height;

        ItemRectangle = rectangle;
        ItemRectangle.AllowDrop = true;
        // Both the rectangle and the handles route presses here, so the mode comes from position
        // and isOverHandle, not from the sender.
        ItemRectangle.MouseDown += OnMouseDown;

        bounds = limits;
        handleAnchors = new Point[4];
        Point point = new Point(0, 0.5);
        handleAnchors[0] = point;
        point = new Point(1, 0.5);
        handleAnchors[1] = point;
        point = new Point(0.5, 0);
        handleAnchors[2] = point;
        point = new Point(0.5, 1);
        handleAnchors[3] = point;
        ElementCount = 0;
        // resizer
        ResizeHandles = new Rectangle[4];
        for (int i = 0; i < 4; i++)
        {
            var resizer = new Rectangle();

            resizer.StrokeThickness = 1;
            resizer.Stroke = new SolidColorBrush(Colors.Red);
            resizer.Fill = new SolidColorBrush { Color = Colors.Red };
            if (i < 2)
                resizer.Cursor = Cursors.SizeWE;
            else
                resizer.Cursor = Cursors.SizeNS;

            resizer.AllowDrop = true;
            resizer.MouseDown += OnMouseDown;
            resizer.MouseEnter += OnHandleMouseEnter;
            resizer.MouseLeave += OnHandleMouseLeave;
            ResizeHandles[i] = resizer;
            canvas.Children.Add(resizer);
            ElementCount++;
            // Handles and rectangle all start at z 1. ApplyHighlight later puts the handles one
            // level above the rectangle.
            Panel.SetZIndex(resizer, 1);
        }

        canvas.Children.Add(rectangle);
        ElementCount++;
        Panel.SetZIndex(rectangle, 1);
    }

    // mouse events =========================================================================================
    private void OnHandleMouseEnter(object sender, MouseEventArgs args)
    {
        isOverHandle = true;
    }

    private void OnHandleMouseLeave(object sender, MouseEventArgs args)
    {
        isOverHandle = false;
    }

    // end mouse events =======================================================================================

    public DragMode ActiveDragMode // drag mode switch
    {
        get { return dragMode; }
        set { dragMode = value; }
    }

    public void UpdateHandles(bool visible, int zIndex) // change resizers position and/or visualization
    {
        for (int i = 0; i < 4; i++)
        {
            var resizer = ResizeHandles[i];
            // A 0 anchor gives offset 0, and 0.5 or 1 subtracts one pixel. The -4 below then
            // centers the 9-pixel handle. Example: width 100 and anchor 1 give x 99, so the
            // handle's left is ItemX+95.
            var x = handleAnchors[i].X > 0 ? ItemWidth * (handleAnchors[i].X) - 1 : ItemWidth * (handleAnchors[i].X);
            var y = handleAnchors[i].Y > 0 ? ItemHeight * (handleAnchors[i].Y) - 1 : ItemHeight * (handleAnchors[i].Y);

            Canvas.SetLeft(resizer, ItemX + x - 4);
            Canvas.SetTop(resizer, ItemY + y - 4);
            resizer.Width = HandleSize;
            resizer.Height = HandleSize;
            if (visible == true)
            {
                resizer.Stroke = new SolidColorBrush(Colors.Red);
                resizer.Fill = new SolidColorBrush(Colors.Red);
                // A negative zIndex keeps the handles' current z order. ApplyDrag passes -1.
                if(zIndex >= 0)
                    Panel.SetZIndex(resizer, zIndex);
            }
            else
            {
                // Hidden handles get a zero-opacity brush rather than being removed, so they still
                // hit-test and raise enter and leave events.
                resizer.Stroke = new SolidColorBrush { Color = Colors.Red, Opacity = 0 };
                resizer.Fill = new SolidColorBrush { Color = Colors.Red, Opacity = 0 };
            }
        }
    }

    private void OnMouseDown(object sender, MouseButtonEventArgs args) // start dragging
    {
        // The position is taken relative to the rectangle's parent panel, the same space as the
        // Canvas.SetLeft values. The method returns with no mode change if there is no Panel
        // parent.
        var panel = ItemRectangle.Parent as Panel;
        if (panel == null)
            return;

        dragStartPoint = args.GetPosition(panel);
        // determine what drag mode to go into based on the current position
        dragMode = GetDragMode(dragStartPoint);
        // start the drag drop operation.
        var effects = dragMode == DragMode.Move ? DragDropEffects.Move : DragDropEffects.Link;
        // Move is offered for moves and Link for any resize, so a drop handler can tell them
        // apart. DoDragDrop runs until the drag-drop ends.
        DragDrop.DoDragDrop(ItemRectangle, ItemRectangle, effects);
    }

    private DragMode GetDragMode(Point position)
    {
        var dx = position.X - ItemX;
        var dy = position.Y - ItemY;
        // The tolerance is 6 pixels, and the edges are tested right, left, bottom, then top; the
        // first match wins. Example: X 50, width 100, press at 148 over a handle gives dx 98, and
        // |98-100| = 2, so ResizeRight.
        if (Math.Abs(dx - ItemWidth) < 6 && isOverHandle == true)
            return DragMode.ResizeRight;
        else if (Math.Abs(dx) < 6 && isOverHandle == true)
            return DragMode.ResizeLeft;
        else if (Math.Abs(dy - ItemHeight) < 6 && isOverHandle == true)
            return DragMode.ResizeBottom;
        else if (Math.Abs(dy) < 6 && isOverHandle == true)
            return DragMode.ResizeTop;
        else
            return DragMode.Move;
    }

    /// <summary>
    /// After this, ApplyDrag does nothing until a mouse press sets a mode again.
    /// </summary>
    public void BeginDrag() // end dragging
    {
        StartX = ItemX;
        StartY = ItemY;
        StartWidth = ItemWidth;
        StartHeight = ItemHeight;
        dragMode = DragMode.None;
    }

    public void ApplyDrag(Point position) // perform dragging
    {
        var size = 0d;
        switch (dragMode)
        {
            case DragMode.None:
                break;

            case DragMode.Move:
                // perform a move operation by changing the rectangle's offset by however 
                // much the user has moved the mouse.
                var offsetX = position.X - dragStartPoint.X;
                var offsetY = position.Y - dragStartPoint.Y;
                // The position is the Start position plus the total offset since the press, not an
                // incremental delta, so repeating the same point gives the same result.
                ItemX = StartX + offsetX;
                ItemY = StartY + offsetY;
                break;

            case DragMode.ResizeBottom:
                // The pointer is clamped to bounds.Bottom, and the height never drops below 10.
                if (position.Y > bounds.Bottom)
                    position.Y = bounds.Bottom;
                ItemHeight = Math.Max(position.Y - ItemY, 10);
                break;

            case DragMode.ResizeTop:
                // For top and left resizes the pointer is clamped at 0 rather than at the bounds
                // edge.
                if (position.Y < 0)
                    position.Y = 0;
                // size is the distance from the pointer to the fixed bottom edge. The top edge
                // moves only when size exceeds 10, so at the minimum the item stays put instead of
                // sliding. Example: ItemY 20, height 50, pointer 65 gives 70-65 = 5, so size is 10
                // and nothing changes.
                size = Math.Max(ItemY + ItemHeight - position.Y, 10);
                if (size > 10d)
                {
                    ItemHeight = size;
                    ItemY = position.Y;
                }
                break;

            case DragMode.ResizeRight:
                if (position.X > bounds.Right)
                    position.X = bounds.Right;
                ItemWidth = Math.Max(position.X - ItemX, 10);
                break;

            case DragMode.ResizeLeft:
                if (position.X < 0)
                    position.X = 0;
                size = Math.Max(ItemWidth + ItemX - position.X, 10);
                if (size > 10d)
                {
                    ItemWidth = size;
                    ItemX = position.X;
                }
                break;
        }
        // This runs after every mode, so a move past an edge shifts the item back inside.
        KeepInBounds();

        // update the rectangle only if its position or size has changed
        if (Math.Abs(ItemX - StartX) > 0.001 ||
            Math.Abs(ItemY - StartY) > 0.001 ||
            Math.Abs(ItemWidth - StartWidth) > 0.001 ||
            Math.Abs(ItemHeight - StartHeight) > 0.001)
        {
            // The rectangle is redrawn only when some value differs from its Start value by more
            // than 0.001.
            Canvas.SetLeft(ItemRectangle, ItemX);
            Canvas.SetTop(ItemRectangle, ItemY);
            ItemRectangle.Width = ItemWidth;
            ItemRectangle.Height = ItemHeight;
            ItemRectangle.InvalidateVisual();
        }

        // The handles are repositioned on every call with their z order unchanged.
        UpdateHandles(true, -1);
    }

    /// <summary>
    /// Only the position is shifted, never the size. If the item is wider than bounds, the right
    /// check runs after the left one and wins, leaving X left of bounds.Left.
    /// </summary>
    private void KeepInBounds() // Keep the rectangle bounded by the canvas.
    {
        // Left
        if (ItemX < bounds.Left)
            ItemX = bounds.Left;

        // Right
        if (ItemX + ItemWidth > bounds.Right)
            ItemX = bounds.Right - ItemWidth;

        // Top
        if (ItemY < bounds.Top)
            ItemY = bounds.Top;

        // Bottom
        if (ItemY + ItemHeight > bounds.Bottom)
            ItemY = bounds.Bottom - ItemHeight;
    }

    /// <summary>
    /// The stroke gets the full color and the fill 40% opacity. The handles go to zIndex+1, above
    /// the rectangle.
    /// </summary>
    public void ApplyHighlight( // set color to the selection
        Color color, int zIndex, bool showHandles)
    {
        ItemRectangle.StrokeThickness = 1;
        ItemRectangle.Stroke = new SolidColorBrush(color);
        ItemRectangle.Fill = new SolidColorBrush { Color = color, Opacity = 0.4 };
        ItemRectangle.Cursor = Cursors.Hand;

        UpdateHandles(showHandles, zIndex + 1);
        Panel.SetZIndex(ItemRectangle, zIndex);
    }
}
