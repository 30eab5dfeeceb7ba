using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

/// <summary>
/// The image is centred inside the canvas, so image coordinates are shifted by half the spare space
/// before being used as canvas margins.
/// </summary>
public static class CanvasPositionHelper
{
    /// <param name="rect">Rectangle to draw.</param>
    /// <param name="canvas">Canvas for drawing.</param>
    /// <param name="image">Size of field of view with positions and orientations of cameras.</param>
    /// <param name="start">Start drawing point.</param>
    /// <param name="final">Final drawing point.</param>
    /// <summary> Positioning a rectangular element.</summary>
    public static void SetRectangleBounds(Rectangle rect, Canvas canvas, System.Windows.Controls.Image image, Point start, Point final)
    {
        // Example: canvas 800 wide, image 600 wide gives a left gap of 100.
        var leftGap = (canvas.ActualWidth - image.ActualWidth) / 2;
        var topGap = (canvas.ActualHeight - image.ActualHeight) / 2;

        // Start and final may be dragged in any direction; taking the minimum corner and absolute
        // sizes keeps width and height non-negative.
        var x = System.Math.Min(start.X, final.X);
        var y = System.Math.Min(start.Y, final.Y);
        var width = System.Math.Abs(start.X - final.X);
        var height = System.Math.Abs(start.Y - final.Y);

        rect.Margin = new Thickness(x + leftGap, y + topGap, 0, 0);
        rect.Width = width;
        rect.Height = height;
    }

    /// <param name="element">The element to be set.</param>
    /// <param name="canvas">Canvas for drawing.</param>
    /// <param name="image">Size of field of view with positions and orientations of cameras.</param>
    /// <param name="point">The position at which you want to place an element.</param>
    /// <summary>Place the element relative to the point.</summary>
    public static void PlaceElementAtPoint(FrameworkElement element, Canvas canvas, System.Windows.Controls.Image image, Point point)
    {
        var leftGap = (canvas.ActualWidth - image.ActualWidth) / 2;
        var topGap = (canvas.ActualHeight - image.ActualHeight) / 2;

        var x = point.X;
        var y = point.Y;

        // The element's top-left corner lands on the point; it is not centred on it.
        element.Margin = new Thickness(x + leftGap, y + topGap, 0, 0);
    }
}
