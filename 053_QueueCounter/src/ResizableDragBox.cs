/*
 * Turns a WPF Rectangle on a Canvas into a region that the mouse can move or resize, with four
 * edge handles and a person icon drawn at its top-left corner. The constructor adds the handles,
 * the rectangle and the icon to the canvas. A mouse press on the rectangle or on a handle records
 * the press point, picks a drag mode and starts a WPF drag-and-drop that carries the rectangle.
 * UpdateDrag then turns pointer positions into new geometry, clamps it to dragBounds and moves the
 * rectangle, icon and handles. Move offsets are added to the Start fields, so SaveStartState must
 * run after each drag for the next one to start from the new place.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using QueueCounter;

public class ResizableDragBox
{
    public Rectangle DragBox;
    public Rectangle[] Handles;

    /// <summary>
    /// Each handle's centre as a fraction of Width and Height: left-middle, right-middle,
    /// top-middle, bottom-middle.
    /// </summary>
    private Point[] handles;
    /// <summary>
    /// Geometry as of the last SaveStartState (or construction); UpdateDrag adds Move offsets to
    /// these and redraws only when the current values differ from them.
    /// </summary>
    public double StartLeft;
    public double StartTop;
    public double StartWidth;
    public double StartHeight;
    public double Left;
    public double Top;
    public double Width;
    public double Height;
    /// <summary>
    /// Press point in the coordinates of the rectangle's parent panel, which is also where
    /// UpdateDrag's Move offsets are measured from.
    /// </summary>
    private Point mousePosMouseDown;

    private DragMode dragMode;

    /// <summary>
    /// Limits that CheckBounds and the bottom and right resize cases keep the box inside.
    /// </summary>
    private Rect dragBounds;

    public const int HandleSize = 9;
    public Shape Icon;
    /// <summary>
    /// Number of elements this instance added to the canvas: four handles, the rectangle and the
    /// icon, so 6 after construction.
    /// </summary>
    public int ElementCount=0;

    private StreamGeometry geometryEvacuatedPerson = GeometryLoader.ReadVectorObject(System.IO.Path.Combine(PluginContext.AppInfo.AppPath, "Resources\\vectorpicts.dat"), "FilledHuman");

    /// <summary>
    /// True while the pointer is over a handle; DetermineDragDirection picks a resize mode only
    /// when it is set.
    /// </summary>
    bool mouseEnterTgr = false;

    public ResizableDragBox(Rectangle rect, Rect InitRectF, Canvas canvasArea, Rect dragBounds)
    {
        
        Canvas.SetLeft(rect, InitRectF.Left);
        Canvas.SetTop(rect, InitRectF.Top);
        rect.Width = InitRectF.Width;
        rect.Height = InitRectF.Height;
        rect.InvalidateVisual();
        this.Left = InitRectF.X;
        this.Top = InitRectF.Y;
        this.Width = InitRectF.Width;
        this.Height = InitRectF.Height;
        this.StartLeft = InitRectF.X;
        this.StartTop = InitRectF.Y;
        this.StartWidth = InitRectF.Width;
        this.StartHeight = InitRectF.Height;
        this.DragBox = rect;
        this.DragBox.AllowDrop = true;
        this.DragBox.MouseDown +=
            new System.Windows.Input.MouseButtonEventHandler(DragMouseDownHandle);

        this.dragBounds = dragBounds;
        handles = new Point[4];
        handles[0] = new Point(0, 0.5);
        handles[1] = new Point(1, 0.5);
        handles[2] = new Point(0.5, 0);
        handles[3] = new Point(0.5, 1);

        this.ElementCount = 0;

        this.Handles = new Rectangle[4];

        for (int i = 0; i < 4; i++)
        {
            Rectangle r = new Rectangle();
            r.StrokeThickness = 1;
            r.Stroke = new SolidColorBrush(Colors.YellowGreen);
            r.Fill = new SolidColorBrush() { Color = Colors.YellowGreen };
            // Handles 0 and 1 sit on the vertical edges and get a west-east cursor; 2 and 3 get a
            // north-south cursor.
            if (i < 2)
                r.Cursor = System.Windows.Input.Cursors.SizeWE;
            else
                r.Cursor = System.Windows.Input.Cursors.SizeNS;
            r.AllowDrop = true;
            r.MouseDown += new MouseButtonEventHandler(DragMouseDownHandle);
            r.MouseEnter += new MouseEventHandler(redObjEnter);
            r.MouseLeave += new MouseEventHandler(redObjLeave);
            this.Handles[i] = r;
            canvasArea.Children.Add(r);
            this.ElementCount++;
            Panel.SetZIndex(r, 1);
        }
        canvasArea.Children.Add(rect);
        this.ElementCount++;
        Panel.SetZIndex(rect, 1);

        // Scales the icon to 30 units tall: a shape 60 units high gets factor 0.5. Combining the
        // geometry with itself applies the transform and yields a PathGeometry, which is frozen
        // before use.
        StreamGeometry geometry = geometryEvacuatedPerson;
        Double H = geometry.Bounds.Height;
        H = 30 / H;
        ScaleTransform transform = new ScaleTransform(H, H);
        PathGeometry geo1 = Geometry.Combine(geometry, geometry, GeometryCombineMode.Union, transform);
        Double left = geo1.Bounds.Left;
        Double top = geo1.Bounds.Top;
        Double width = geo1.Bounds.Width;

        geo1.Freeze();
        this.Icon = new System.Windows.Shapes.Path() { Data = geo1 };
        this.Icon.Stretch = Stretch.Fill;
        this.Icon.Fill = Brushes.Chartreuse;
        canvasArea.Children.Add(this.Icon);
        this.ElementCount++;

        // The icon sits 2 units in from the box's top-left corner; UpdateDrag keeps this offset.
        Canvas.SetLeft(this.Icon, this.Left + 2);
        Canvas.SetTop(this.Icon, this.Top + 2);
        this.Icon.InvalidateVisual();

    }

    public DragMode CurrentDragMode
    {
        get { return dragMode; }
        set { dragMode = value; }
    }
    //Bounds calculate and show the handles for the selected shape
    public void UpdateHandles(bool selected, int z)
    {
        for (int i = 0; i < 4; i++)
        {
            Rectangle r = Handles[i];
            // Fractions above zero are pulled in by 1 so the handle sits on the last pixel. With
            // Width 100, handle 1 gets X = 99, and HandleSize / 2 is integer division (4), so the
            // handle spans Left+95 to Left+104.
            Double X = handles[i].X > 0 ? Width * handles[i].X - 1 : Width * handles[i].X;
            Double Y = handles[i].Y > 0 ? Height * handles[i].Y - 1 : Height * handles[i].Y;

            Canvas.SetLeft(r, Left + X - HandleSize / 2);
            Canvas.SetTop(r, Top + Y - HandleSize / 2);
            r.Width = HandleSize;
            r.Height = HandleSize;
            if (selected)
            {
                r.Stroke = new SolidColorBrush(Colors.YellowGreen);
                r.Fill = new SolidColorBrush(Colors.YellowGreen);
                // A negative z leaves the handle's z-index unchanged.
                if (z >= 0)
                    Panel.SetZIndex(r, z);
            }
            else
            {
                // Unselected handles keep their size and position but are drawn with fully
                // transparent brushes.
                r.Stroke = new SolidColorBrush() { Color = Colors.Red, Opacity = 0 };
                r.Fill = new SolidColorBrush() { Color = Colors.Red, Opacity = 0 };
            }
        }
        
    }

    private void redObjEnter(object sender, MouseEventArgs e)
    {
        mouseEnterTgr = true;
    }
    

    private void redObjLeave(object sender, MouseEventArgs e)
    {
        mouseEnterTgr = false;
    }
    

    private void DragMouseDownHandle(object sender, MouseButtonEventArgs e)
    {
        // Without a Panel parent there is no coordinate space for the press point, so the press is
        // ignored.
        Panel panel = DragBox.Parent as Panel;
        if (panel == null) return;
        mousePosMouseDown = e.GetPosition(panel); 
        dragMode = DetermineDragDirection(mousePosMouseDown);

        // The drop effect tells a drop target whether the box is being moved (Move) or resized
        // (Link).
        DragDropEffects de;
        if (dragMode == DragMode.Move)
        {
            de = DragDropEffects.Move;
        }
        else
        {
            de = DragDropEffects.Link;
        }
        DragDrop.DoDragDrop(this.DragBox, this.DragBox, de);


    }

    //define drag direction
    private DragMode DetermineDragDirection(Point pt)
    {
        // Right is tested first, then left, bottom, top, each within 6 units of that edge. With
        // Left 50, Width 100 and pt.X 148, diffX is 98 and |98 - 100| = 2, so the mode is
        // ResizeRight.
        double diffX = pt.X - Left;
        double diffY = pt.Y - Top;

        if (Math.Abs(diffX - Width) < 6 && mouseEnterTgr == true)
            return DragMode.ResizeRight;
        else if (Math.Abs(diffX) < 6 && mouseEnterTgr == true)
            return DragMode.ResizeLeft;
        else if (Math.Abs(diffY - Height) < 6 && mouseEnterTgr == true)
            return DragMode.ResizeBottom;
        else if (Math.Abs(diffY) < 6 && mouseEnterTgr == true)
            return DragMode.ResizeTop;
        else
            return DragMode.Move;
    }
    
    public void SaveStartState()
    {
        StartLeft = Left;
        StartTop = Top;
        StartWidth = Width;
        StartHeight = Height;
        // Clears the mode so no case in UpdateDrag's switch matches until the next press.
        dragMode = DragMode.None;
    }
    public void UpdateDrag(Point pt)
    {

        switch (dragMode)
        {
            case DragMode.Move:
                {
                    // Move example: a press at (100, 100) and a pointer at (130, 90) move the box
                    // 30 right and 10 up from its start position.
                    double offsetX = pt.X - mousePosMouseDown.X;
                    double offsetY = pt.Y - mousePosMouseDown.Y;
                    Left = StartLeft + offsetX;
                    Top = StartTop + offsetY;
                    break;
                }
            case DragMode.ResizeBottom:
                if (pt.Y > dragBounds.Bottom) pt.Y = dragBounds.Bottom;
                // The height never drops below HandleSize + 1, which is 10.
                Height = Math.Max(pt.Y - Top, HandleSize + 1);
                break;
            case DragMode.ResizeTop:
                // The top edge is clamped to 0 rather than to dragBounds.Top. With Top 50 and
                // Height 40, pt.Y 60 gives Height 30 and Top 60, but pt.Y 85 gives 10, which is
                // not above 10, so the box stays as it is.
                if (pt.Y < 0) pt.Y = 0;
                double calHeight = Math.Max(Top + Height - pt.Y, HandleSize + 1);
                if (calHeight > HandleSize + 1)
                {
                    Height = calHeight;
                    Top = pt.Y;
                }
                break;
            case DragMode.ResizeRight:
                if (pt.X > dragBounds.Right) pt.X = dragBounds.Right;
                Width = Math.Max(pt.X - Left, HandleSize + 1);
                break;
            case DragMode.ResizeLeft:
                if (pt.X < 0) pt.X = 0;
                double calWidth = Math.Max(Width + Left - pt.X, HandleSize + 1);
                if (calWidth > HandleSize + 1)
                {
                    Width = calWidth;
                    Left = pt.X;
                }
                break;
        }
        // CheckBounds shifts the box back inside the bounds without changing its size.
        CheckBounds();
        if (Left != StartLeft || Top != StartTop || Width != StartWidth || Height != StartHeight)
        {
            Canvas.SetLeft(this.DragBox, Left);
            Canvas.SetTop(this.DragBox, Top);
            this.DragBox.Width = Width;
            this.DragBox.Height = Height;
            this.DragBox.InvalidateVisual();
            Canvas.SetLeft(this.Icon, this.Left + 2);
            Canvas.SetTop(this.Icon, this.Top + 2);
            this.Icon.InvalidateVisual();
        }
        // Handles get z-index 31, one above the box's 30 set in SetSelected, so they stay
        // clickable over it.
        UpdateHandles(true, 31);
        
    }

    private void CheckBounds()
    {
        if (Left < dragBounds.Left) Left = dragBounds.Left;
        // When Width is larger than the bounds, this rule runs after the left check and can leave
        // Left below dragBounds.Left.
        if (Left + Width > dragBounds.Right) Left = dragBounds.Right - Width;
        if (Top < dragBounds.Top) Top = dragBounds.Top;
        if (Top + Height > dragBounds.Bottom) Top = dragBounds.Bottom - Height;
    }

    /// <summary>
    /// Selected shows a 1-unit outline, a 40% fill and the icon. Unselected hides all three but
    /// keeps the box in place with a hand cursor.
    /// </summary>
    public void SetSelected(bool sts)
    {
        if (sts == true)
        {
            this.DragBox.StrokeThickness = 1;
            this.DragBox.Stroke = new SolidColorBrush(Colors.YellowGreen);
            this.DragBox.Fill = new SolidColorBrush()
            { Color = Colors.YellowGreen, Opacity = 0.4 };
            this.Icon.Opacity = 1;
        }
        else
        {
            this.DragBox.StrokeThickness = 0;
            this.DragBox.Stroke = new SolidColorBrush(Colors.YellowGreen);
            this.DragBox.Fill = new SolidColorBrush()
            { Color = Colors.YellowGreen,Opacity=0};
            this.Icon.Opacity = 0;
        }
        this.DragBox.Cursor = System.Windows.Input.Cursors.Hand;
        UpdateHandles(sts, 31);
        Panel.SetZIndex(this.DragBox, 30);
        
    }
}
