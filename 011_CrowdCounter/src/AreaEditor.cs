/*
 * Lets a user move and resize a rectangular area on a WPF canvas. The area is drawn with four edge
 * handles and a person icon pinned to its top-left corner. A mouse-down on the area or on a handle
 * records the press point, picks a drag mode and starts a WPF drag. ApplyDrag then recomputes the
 * geometry from each pointer position, keeps it inside fixed bounds and redraws. EndDrag commits
 * the result, and SetSelected switches between visible and hidden styling.
 */
using Gardalor;
using CrowdCounter;
using CrowdCounter.Common;
using CrowdCounter.Client;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

public class AreaEditor
{
    public Rectangle AreaRectangle;

    public Rectangle[] Handles;
    /// <summary>
    /// Handle anchors as fractions of width and height: left-middle, right-middle, top-middle,
    /// bottom-middle. Indices 0 and 1 get the horizontal-resize cursor in the constructor, so this
    /// order must match it.
    /// </summary>
    private readonly Point[] PtPos = new Point[] { new Point(0, 0.5), new Point(1, 0.5), new Point(0.5, 0), new Point(0.5, 1) };

    public double Left;
    public double Top;
    public double Width;
    public double Height;

    /// <summary>
    /// Geometry at the start of the current drag. Move offsets are added to these; ApplyDrag
    /// redraws only when the current values differ from the drawn ones.
    /// </summary>
    public double OriginLeft;
    public double OriginTop;
    public double OriginWidth;
    public double OriginHeight;

    /// <summary>
    /// Pointer position at mouse-down in the parent panel's coordinates; Move offsets are measured
    /// from it.
    /// </summary>
    private Point p1;
    private DragMode dragMode;
    private Rect parentRect;

    public const int HandleSize = 9;
    public Shape HumanIcon;

    /// <summary>
    /// This is read as each editor is created, from a path under the application folder, so
    /// AppInfoHolder.AppInfo must already be set, which the plugin's Initialize does.
    /// </summary>
    private readonly StreamGeometry Human_StreamGeometry = GeometryLoader.ReadVectorObject(System.IO.Path.Combine(AppInfoHolder.AppInfo.AppPath, "Resources\\vectorpicts.dat"), "FilledHuman");

    /// <summary>
    /// Copies rt_ar into both the current and origin geometry and adds the handles, rectangle and
    /// icon to canv. real_ar becomes the clamping bounds. Handles are placed only once
    /// UpdateHandles runs.
    /// </summary>
    public AreaEditor(Rectangle rect, Rect rt_ar, Canvas canv, Rect real_ar)
    {
        Canvas.SetLeft(rect, rt_ar.Left);
        Canvas.SetTop(rect, rt_ar.Top);
        rect.Width = rt_ar.Width;
        rect.Height = rt_ar.Height;
        rect.InvalidateVisual();

        Left = rt_ar.X;
        Top = rt_ar.Y;
        Width = rt_ar.Width;
        Height = rt_ar.Height;

        OriginLeft = rt_ar.X;
        OriginTop = rt_ar.Y;
        OriginWidth = rt_ar.Width;
        OriginHeight = rt_ar.Height;

        AreaRectangle = rect;
        AreaRectangle.AllowDrop = true;
        AreaRectangle.MouseDown +=  new MouseButtonEventHandler(Rect_MouseDown);
        parentRect = real_ar;

        Handles = new Rectangle[4];

       
        for (int i = 0; i < 4; i++)
        {
            Rectangle r = new Rectangle
            {
                StrokeThickness = 1,
                Stroke = new SolidColorBrush(Colors.YellowGreen),
                Fill = new SolidColorBrush { Color = Colors.YellowGreen }
            };
            r.Cursor = i < 2 ? Cursors.SizeWE : Cursors.SizeNS;
            r.AllowDrop = true;
            r.MouseDown += new MouseButtonEventHandler(Rect_MouseDown);
            Handles[i] = r;
            canv.Children.Add(r);
            Panel.SetZIndex(r, 1);
        }

        canv.Children.Add(rect);
        Panel.SetZIndex(rect, 1);
      


        Geometry Human_Geometry = Human_StreamGeometry;
        double geom_height = Human_Geometry.Bounds.Height;

        // This scales the shape to 30 units tall on both axes, so a shape 60 high gives z = 0.5.
        double z = 30 / geom_height;
        ScaleTransform st = new ScaleTransform(z, z);
        // Combining the geometry with itself as a union bakes the scale into a new PathGeometry,
        // which Freeze then makes read-only.
        PathGeometry Human_Geometry_2 = Geometry.Combine(Human_Geometry, Human_Geometry, GeometryCombineMode.Union, st);
        Human_Geometry_2.Freeze();


        HumanIcon = new System.Windows.Shapes.Path()
        {
            Data = Human_Geometry_2,
            Stretch = Stretch.Fill,
            Fill = Brushes.Chartreuse
        };

        canv.Children.Add(HumanIcon);

        Canvas.SetLeft(HumanIcon, Left + 2);
        Canvas.SetTop(HumanIcon, Top + 2);
        HumanIcon.InvalidateVisual();
    }

    public DragMode Mode { get => dragMode; set => dragMode = value; }

    public void UpdateHandles(bool isResAct)
    {
        for (int i = 0; i < 4; i++)
        {
            Rectangle r = Handles[i];

            // The 9-unit handle is shifted back by 4 to centre it on its anchor. With Left 100 and
            // Width 200, handle 1 covers x 296 to 305 around the right edge at 300.
            Canvas.SetLeft(r, Left + Width * PtPos[i].X - 4);
            Canvas.SetTop(r, Top + Height * PtPos[i].Y - 4);
            r.Width = HandleSize;
            r.Height = HandleSize;

            if (isResAct)
            {
                r.Stroke = new SolidColorBrush(Colors.YellowGreen);
                r.Fill = new SolidColorBrush(Colors.YellowGreen);
            }
            else
            {
                // Zero-opacity brushes, rather than no brush, hide the handles while keeping them
                // hit-testable.
                r.Stroke = new SolidColorBrush { Color = Colors.Red, Opacity = 0 };
                r.Fill = new SolidColorBrush { Color = Colors.Red, Opacity = 0 };
            }
        }
    }


    private void Rect_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // Without a Panel parent, no drag starts.
        if (!(AreaRectangle.Parent is Panel container)) return;
        p1 = e.GetPosition(container);
        dragMode = DragMode_FindMode(p1);
        DragDropEffects dde = dragMode == DragMode.Move ? DragDropEffects.Move : DragDropEffects.Link;
        DragDrop.DoDragDrop(AreaRectangle, AreaRectangle, dde);

    }

    /// <summary>
    /// Picks a mode within 4 units of an edge. Left and right need the point near the vertical
    /// middle, where their handles sit, while top and bottom match anywhere along the edge. With
    /// Left 100, Top 50, Width 200 and Height 100, point (298, 102) gives ResizeRight and (150,
    /// 148) gives ResizeBottom. Anything else is Move.
    /// </summary>
    private DragMode DragMode_FindMode(Point p)
    {

        double relX = p.X - Left;
        double relY = p.Y - Top;

        if (Math.Abs(relX - Width) < 4 && Math.Abs(relY - Height / 2) < 4)
            return DragMode.ResizeRight;
        else if (Math.Abs(relX) < 4 && Math.Abs(relY - Height / 2) < 4)
            return DragMode.ResizeLeft;
        else if (Math.Abs(relY - Height) < 4)
            return DragMode.ResizeBottom;
        else if (Math.Abs(relY) < 4)
            return DragMode.ResizeTop;
        else
            return DragMode.Move;

    }

    /// <summary>
    /// Sets the mode to None, so later ApplyDrag calls change nothing until the next press.
    /// </summary>
    public void EndDrag()
    {
        OriginLeft = Left;
        OriginTop = Top;
        OriginWidth = Width;
        OriginHeight = Height;
        dragMode = DragMode.None;
    }

    public void ApplyDrag(Point p2)
    {

        switch (dragMode)
        {
            case DragMode.None:
                break;
            case DragMode.Move:
                // The pointer's travel is added to the origin. Press (120, 60), pointer (150, 40)
                // and origin (100, 50) give Left 130 and Top 30.
                double dx = p2.X - p1.X;
                double dy = p2.Y - p1.Y;

                Left = OriginLeft + dx;
                Top = OriginTop + dy;

                break;
            case DragMode.ResizeBottom:
                Height = Math.Max(p2.Y - Top, 10);
                break;
            case DragMode.ResizeTop:
                // The bottom edge stays fixed. With Top 50 and Height 100, a pointer at y 30 gives
                // Height 120 and Top 30.
                Height = Math.Max(Top + Height - p2.Y, 10);
                Top = p2.Y;
                break;
            case DragMode.ResizeRight:
                Width = Math.Max(p2.X - Left, 10);
                break;
            case DragMode.ResizeLeft:
                Width = Math.Max(Width + Left - p2.X, 10);
                Left = p2.X;
                break;
            default:
                break;
        }

        BoundsCheck();

        if (Math.Abs(Left - Canvas.GetLeft(AreaRectangle)) > 0.001 || Math.Abs(Top - Canvas.GetTop(AreaRectangle)) > 0.001 || Math.Abs(Width - AreaRectangle.Width) > 0.001 || Math.Abs(Height - AreaRectangle.Height) > 0.001)
        {
            Canvas.SetLeft(AreaRectangle, Left);
            Canvas.SetTop(AreaRectangle, Top);
            AreaRectangle.Width = Width;
            AreaRectangle.Height = Height;
            AreaRectangle.InvalidateVisual();

           
            Canvas.SetLeft(HumanIcon, Left + 2);
            Canvas.SetTop(HumanIcon, Top + 2);
      
            HumanIcon.InvalidateVisual();
        }
        UpdateHandles(true);
    }

    /// <summary>
    /// Moves the area back inside parentRect without resizing it, so a resize past an edge shifts
    /// the area instead. With bounds 0 to 640, Left 600 and Width 100 become Left 540.
    /// </summary>
    private void BoundsCheck()
    {
        if (Left < parentRect.Left) Left = parentRect.Left;
        if (Left + Width > parentRect.Right) Left = parentRect.Right - Width;
        if (Top < parentRect.Top) Top = parentRect.Top;
        if (Top + Height > parentRect.Bottom) Top = parentRect.Bottom - Height;
    }

    /// <summary>
    /// Both states set a hand cursor and z-index 20, above the handles at 1.
    /// </summary>
    public void SetSelected(bool act)
    {
        if (act)
        {
            AreaRectangle.StrokeThickness = 1;
            AreaRectangle.Stroke = new SolidColorBrush(Colors.YellowGreen);
            AreaRectangle.Fill = new SolidColorBrush { Color = Colors.YellowGreen, Opacity = 0.4};

            HumanIcon.Opacity = 1;
        }
        else
        {
            AreaRectangle.StrokeThickness = 0;
            AreaRectangle.Stroke = new SolidColorBrush(Colors.YellowGreen);
            AreaRectangle.Fill = new SolidColorBrush { Color = Colors.YellowGreen, Opacity = 0 };

            HumanIcon.Opacity = 0;
        }
        AreaRectangle.Cursor = Cursors.Hand;
       
        UpdateHandles(act);

        Panel.SetZIndex(AreaRectangle, 20);
    }

    
}
