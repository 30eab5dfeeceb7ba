/*
 * Contract for rendering heat-map bitmaps, either at a given size or from motion activity, each at
 * a given opacity.
 */
using System.Drawing;
using HeatMaps.Logic;

public interface IHeatMapBitmapFactory
{
    Bitmap RenderHeatMapOfSize( Size size, double opacity );
    Bitmap RenderHeatMap( MotionActivity< double > activity, double opacity );
}
