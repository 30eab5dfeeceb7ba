/*
 * Draws a heat-map legend box pinned to the bottom-right corner of its container, using a fixed
 * 150×70 size. The bitmap comes from the current renderer, and replacing the source or the
 * renderer sets the dirty flag.
 */
using System.Drawing;

public class HeatMapOverlayControl : ImageLayerBase
{
    private ChannelTimeRange timeRange;
    private IHeatMapRenderer renderer;
    private Size legendSize;

    public HeatMapOverlayControl(ImageLayerBase parent, ChannelTimeRange source, IHeatMapRenderer generator)
    {
        parentLayer = parent;
        timeRange = source;
        renderer = generator;
        legendSize = new Size(150, 70);
    }

    public void SetSource(ChannelTimeRange source)
    {
        // Null and the instance already held are ignored, so they leave the dirty flag alone; the
        // casts force a reference comparison.
        if (source != null && (object)source != (object)timeRange)
        {
            timeRange = source;
            isDirty = true;
        }
    }

    public void SetGenerator(IHeatMapRenderer generator)
    {
        renderer = generator;
        isDirty = true;
    }

    protected override Rectangle ImageBounds
    {
        get
        {
            // A container of 800×600 with a 150×70 legend gives an origin of (650, 530).
            return new Rectangle(containerSize.Width - legendSize.Width,
                                 containerSize.Height - legendSize.Height,
                                 legendSize.Width,
                                 legendSize.Height);
        }
    }

    protected override void UpdateBitmap()
    {
        // An opacity of 1.0 makes the legend gradient fully opaque.
        layerBitmap = renderer.RenderBlankMap(legendSize, 1.0);
        isDirty = true;
    }
}
