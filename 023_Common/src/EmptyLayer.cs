/*
 * Provides a layer that makes a new bitmap of its stored size on each Render and reports that size
 * as its ImageSize. With no previous layer it can end a layer chain, where ComposeImage draws the
 * other layers onto its image.
 */
using System.Drawing;

public class EmptyLayer : HeatMapLayer
{
    private Size _size;
    private Color _fillColor;

    public EmptyLayer(Size size, Color fillColor)
    {
        _size = size;
        _fillColor = fillColor;
        previousLayer = null;
    }

    protected override Size ImageSize
    {
        get { return _size; }
    }

    /// <summary>
    /// Changing the size sets needsRedraw, so the next ComposeImage renders a bitmap at the new
    /// dimensions.
    /// </summary>
    public void SetCanvasSize(Size size)
    {
        _size = size;
        needsRedraw = true;
    }

    public void SetFillColor(Color color)
    {
        _fillColor = color;
        needsRedraw = true;
    }

    protected override void Render()
    {
        ModelImage = new Bitmap(_size.Width, _size.Height);
        needsRedraw = false;
    }
}
