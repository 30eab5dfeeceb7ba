/*
 * Declares a contract for drawing activity as heat map bitmaps and for creating canvases, both
 * given a gradient.
 */
using System.Drawing;
using HeatMaps.Logic;

public interface IActivityRenderer
{
    Bitmap RenderHeatMap(MotionActivity<double> pActivity, double pGradient);

    Bitmap CreateCanvas(Size pSize, double pGradient);
}
