/*
 * Builds a motion map with one object from a whole image. The map and the coordinate arrays come
 * from CreateMap, and the object spans the full image size. When partType is not -1, the object
 * gets a description of that class and is refined under label 1, and the map is marked as
 * human-detector output. With -1 it has no description and keeps the default source.
 */
using System.Drawing;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.ObjectIndexing;

public static partial class MotionMapFactory
{
    const short _id = 1;

    public static MotionMap CreateMotionMap(ImageData od, PossibleClasses partType, bool nightMode)
    {
        short[] xMap;
        short[] yMap;
        short[,] map = CreateMap(od, out xMap, out yMap, nightMode);
        MotionObject ratObject = CreateRectHuman(xMap, yMap, od.Size, partType, nightMode);
        MotionMapSource source = default(MotionMapSource);
        if ((int)partType != (-1))
        {

            new ContourOptimizer().refiners[(int)partType](od, map, _id, ratObject);
            source = MotionMapSource.HumanDetector;
        }
        MotionMap result = new MotionMap(map, new System.Collections.Generic.List<MotionObject>{ratObject});
        result.Source = source;

        return result;
    }

    private static MotionObject CreateRectHuman (short[] xMap, short[] yMap, System.Drawing.Size imageSize, PossibleClasses partType, bool nightMode)
    {
        int width = imageSize.Width;
        int heigth = imageSize.Height;
        MotionObject ratObj = new MotionObject(xMap, yMap, (short)width, (short)heigth);
        if ((int) partType != (-1))
        {
            int action = (int) partType;
            int index = ClassTable.ClassIndices[action];
            // The detection covers the whole image from the origin, with its class index taken
            // from ClassTable for the part type.
            DetectedObjectBase od = ClassTable.InvokeFactory(0, 0, width, heigth, 1, index, 0.001);
            ratObj.ObjectDescription = od.CreateDescription(nightMode);
        }
        return ratObj;
    }
    
}
