/*
 * Draws the heat-map legend as an image layer anchored to the bottom-right corner of the output
 * image, and leaves the picture itself to the bitmap factory at a fixed 150 by 70 size. SetScale
 * and SetRenderer swap in new inputs and mark the layer for redraw.
 */
using System.Drawing;

public class HeatMapLegend : ImageLayer
{
    #region Attributes

    HeatMapSearchCriteria searchCriteria;
    private IHeatMapBitmapFactory bitmapFactory;
    Size legendSize;

    #endregion Attributes

    #region Constructors and Destructor

    public HeatMapLegend
        (ImageLayer introot,
         HeatMapSearchCriteria inheatmap, IHeatMapBitmapFactory inActivity)
    {
        parentLayer = introot;
        searchCriteria = inheatmap;
        bitmapFactory = inActivity;

        legendSize = new Size(150, 70);
    }
    #endregion Constructors and Destructor

    #region Methods

    public void SetScale
        (HeatMapSearchCriteria criteria)
    {
        // Only a non-null criteria that differs from the current one triggers a redraw.
        if (criteria != null && criteria != searchCriteria)
        {
            searchCriteria = criteria;
            needsRefresh = true;
        }
    }
    public void SetRenderer(IHeatMapBitmapFactory inactivity)
    {
        bitmapFactory = inactivity;
        needsRefresh = true;
    }

    /// <summary>
    /// A 640 by 480 image places the legend at 490, 410.
    /// </summary>
    protected override Rectangle Bounds
    {
        get
        {
            return new Rectangle
                (
                    ImageSize.Width - legendSize.Width, ImageSize.Height - legendSize.Height,
                    legendSize.Width, legendSize.Height
                );
        }
    }

    protected override void Generate()
    {
        OutputBitmap = bitmapFactory.RenderHeatMapOfSize(legendSize, 1); //legend image
        needsRefresh = true;
    }
    #endregion Methods
}
