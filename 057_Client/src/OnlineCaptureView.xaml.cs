/*
 * Draws an overlay onto one DrawingVisual hosted by a drawing panel: an optional background image,
 * a counting line with an arrow, trajectory polylines and closed contour outlines. AttachToPanel
 * must run before Render, because Render reads the panel's width and height. Every point is in
 * normalized coordinates and is multiplied by the panel size when drawn. SetPoints and the three
 * Show flags only change stored state, which the next Render picks up, while Clear empties the
 * visual.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using Gardalor.GUI;
using PeopleCounting3D.Common;
using PeopleCounting3D.Client;
using GUISDK.Helpers;
using GUISDK.Themes;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using Color = System.Windows.Media.Color;
using Pen = System.Windows.Media.Pen;

sealed class OverlayRenderer {
    #region [HorizontalArrow Angle]
    /// <summary>
    /// 22.5 degrees in radians (22.5 / 180 * π ≈ 0.3927), passed to ArrowGeometry.GetArrowPoints.
    /// </summary>
    const double ArrowAngle = 22.5 / 180 * Math.PI;
    #endregion [HorizontalArrow Angle]
    #region [Colors]
    /// <summary>
    /// Eight colors; a trajectory index of 10 maps to 10 % 8 = 2, LimeGreen, and contours take
    /// colors by their drawing order.
    /// </summary>
    readonly Color[] _palette = new Color[]{ Colors.Red, Colors.DarkOrchid, Colors.LimeGreen, Colors.Blue, Colors.Violet,
        Colors.DarkOrange, Colors.DeepPink, Colors.SaddleBrown,
    };
    #endregion [Colors]
    #region [Horizontal Arrow Pen]
    /// <summary>
    /// One 4-pixel orange pen is shared by the counting line and all its arrow strokes.
    /// </summary>
    readonly Pen _linePen;
    #endregion
    #region [Drawing Visual]
    readonly DrawingVisual _visual;
    /// <summary>
    /// Stays null until AttachToPanel runs, and Render dereferences it.
    /// </summary>
    IDrawingPanel _panel;
    #endregion
    #region [Horizontal Arrow Coordinates]
    /// <summary>
    /// Normalized endpoints of the counting line; both start at (0,0), so the line has zero length
    /// until SetPoints is called.
    /// </summary>
    Point _lineStart;
    Point _lineEnd;
    #endregion
    #region [Flags]
    bool _showLine;
    bool _showTrajectories;
    bool _showContours;
    #endregion
    #region [public: Arrow]
    public bool ShowLine { get { return _showLine; } set { _showLine = value; } }
    #endregion [public: Arrow]
    #region [public: Trajectories]
    public bool ShowTrajectories { get { return _showTrajectories; } set { _showTrajectories = value; } }
    #endregion [public: Trajectories]
    #region [public: Contours]
    public bool ShowContours { get { return _showContours; } set { _showContours = value; } }
    #endregion [public: Contours]
    public OverlayRenderer() {
        _visual = new DrawingVisual();
        _lineStart = new Point(0, 0);
        _lineEnd = new Point(0, 0);
        _linePen = new Pen(StyleDictionary.OrangeBrush, 4);
    }
    public void AttachToPanel(IDrawingPanel panel) {
        _panel = panel;
        _panel.AddVisual(_visual);
    }
    /// <summary>
    /// RenderOpen replaces the visual's previous content, so each call redraws every layer; later
    /// layers are drawn on top, with contours topmost and the image at the bottom.
    /// </summary>
    public void Render(IReadOnlyList<Trajectory> trajectories, IReadOnlyList<Contour> contours, Gardalor.ImageData image = null, byte imageOpacity = 230) {
        var size = new Size(_panel.PanelWidth, _panel.PanelHeight);
        using(var context = _visual.RenderOpen()) {
            // The finally block closes the context even if a drawing step throws, so the visual
            // still receives the content drawn so far.
            try {
                DrawBackground(context, size, image, imageOpacity);
                DrawCountingLine(context, size, _lineStart, _lineEnd);
                DrawTrajectories(context, size, trajectories);
                DrawContours(context, size, contours);
            } finally {
                context.Close();
            }
        }
    }
    void DrawBackground(DrawingContext context, Size size, Gardalor.ImageData image, byte opacity) {
        if(null == image) return;
        var bitmap = new Bitmap(image.Width, image.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
        var data = bitmap.LockBits(new Rectangle(0, 0, image.Width, image.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
        // Copies Stride * Height bytes, so image.Data must be laid out with the bitmap's
        // 4-byte-padded stride; a width of 641 needs 1924 bytes per row, not 1923.
        Marshal.Copy(image.Data, 0, data.Scan0, data.Stride * data.Height);
        bitmap.UnlockBits(data);
        // The image is stretched to the full panel size whatever its aspect ratio.
        var rect = new Rect(0, 0, size.Width, size.Height);
        var source = BitmapConverter.ToBitmapSource(bitmap);
        // The mask's alpha sets image opacity; the default of 230 gives about 90% opacity.
        context.PushOpacityMask(new SolidColorBrush(Color.FromArgb(opacity, 0, 0, 0)));
        context.DrawImage(source, rect);
        context.Pop();
        bitmap.Dispose();
    }
    /// <summary>
    /// Opening and closing the context with nothing drawn leaves the visual empty; the flags and
    /// line points are kept.
    /// </summary>
    public void Clear() {
        var context = _visual.RenderOpen();
        context.Close();
    }
    void DrawCountingLine(DrawingContext context, Size size, Point start, Point end) {
        if(!this.ShowLine) return;
        // Scales to pixels: a start of (0.5, 0.25) on an 800×600 panel becomes (400, 150).
        var from = new Point(start.X * size.Width, start.Y * size.Height);
        var to = new Point(end.X * size.Width, end.Y * size.Height);
        context.DrawLine(_linePen, from, to);
        DrawArrow(context, size, from, to);
    }
    /// <summary>Draws arrow.</summary>
    /// <param name="context">Drawing context.</param>
    /// <param name="size">Extend of drawing region in pixels.</param>
    /// <param name="first">Position of the first point.</param>
    /// <param name="second">Position of the second point.</param>
    void DrawArrow(DrawingContext context, Size size, Point first, Point second) {
        // GetArrowPoints fills all six points; the strokes all start at l and run to k, m and n.
        Point k = default(Point), l = default(Point), m = default(Point), n = default(Point), o = default(Point), p = default(Point);
        ArrowGeometry.GetArrowPoints(ArrowAngle, size, first, second, ref k, ref l, ref m, ref n, ref o, ref p);
        context.DrawLine(_linePen, l, k);
        context.DrawLine(_linePen, l, m);
        context.DrawLine(_linePen, l, n);
    }
    void DrawTrajectories(DrawingContext context, Size size, IReadOnlyList<PeopleCounting3D.Common.Trajectory> trajectories) {
        if(!ShowTrajectories || null == trajectories || 0 == trajectories.Count) return;
        // Trajectories with fewer than two points have no segment to draw.
        var visible = trajectories.Where(tr => tr.Points.Length > 1);
        foreach(var trajectory in visible) {
            for(int index = 1; index < trajectory.Points.Length; index++) {
                // Color follows the trajectory's own index, so a trajectory keeps its color
                // between frames; an index of -3 maps to 3, Blue.
                var pen = new Pen(new SolidColorBrush(this._palette[Math.Abs(trajectory.Index) % this._palette.Length]), 2);
                var p1 = new Point(trajectory.Points[index - 1].X * size.Width, trajectory.Points[index - 1].Y * size.Height);
                var p2 = new Point(trajectory.Points[index].X * size.Width, trajectory.Points[index].Y * size.Height);
                context.DrawLine(pen, p1, p2);
            }
        }
    }
    void DrawContours(DrawingContext context, Size size, IReadOnlyList<Contour> contours) {
        if(!ShowContours || null == contours || 0 == contours.Count) return;
        // Counts only drawn contours, so the ninth one wraps back to Red.
        var colorIndex = 0;
        var visible = contours.Where(aa => aa.Points.Length > 1);
        foreach(var contour in visible) {
            var pen = new Pen(new SolidColorBrush(_palette[colorIndex++ % _palette.Length]), 2);
            for(int index = 1; index < contour.Points.Length; index++) {
                var x1 = (double)contour.Points[index - 1].X * size.Width;
                var y1 = (double)contour.Points[index - 1].Y * size.Height;
                var x2 = (double)contour.Points[index].X * size.Width;
                var y2 = (double)contour.Points[index].Y * size.Height;
                var p1 = new Point(x1, y1);
                var p2 = new Point(x2, y2);
                context.DrawLine(pen, p1, p2);
            }
            // The last-to-first segment closes the outline; with two points it redraws the same
            // segment.
            var x1r = (double)contour.Points.Last().X * size.Width;
            var y1r = (double)contour.Points.Last().Y * size.Height;
            var x2r = (double)contour.Points.First().X * size.Width;
            var y2r = (double)contour.Points.First().Y * size.Height;
            var p1r = new Point(x1r, y1r);
            var p2r = new Point(x2r, y2r);
            context.DrawLine(pen, p1r, p2r);
        }
    }
    /// <summary>
    /// Stores the points only; nothing redraws until the next Render.
    /// </summary>
    public void SetPoints(Point start, Point end) {
        _lineStart = start;
        _lineEnd = end;
    }
}
