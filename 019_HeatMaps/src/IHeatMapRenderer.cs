/*
 * Contract for drawing motion activity, or an empty map of a given size, as a bitmap.
 */
using System.Drawing;
using HeatMaps.Logic;

public interface IHeatMapRenderer
{
    Bitmap RenderMotionMap(MotionActivity<double> activity, double percentMax);
    Bitmap RenderBlankMap(Size imageSize, double percentMax);
}
