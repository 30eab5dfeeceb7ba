using Gardalor;
using Gardalor.Analysis;

public static partial class MotionMapFactory
{
    /// <summary>
    /// The map of one object covering the whole picture (id 1 at every pixel, as CreateMotionMap's _id), with the
    /// pixels' columns and rows.
    /// </summary>
    private static short[,] CreateMap(ImageData image, out short[] xMap, out short[] yMap, bool nightMode)
    {
        MotionMap full = CreateFullCoverageMap(image.Size.Width, image.Size.Height);
        xMap = full.motionObjects[0].motionX;
        yMap = full.motionObjects[0].motionY;
        return full.motionObjectMap;
    }
}
