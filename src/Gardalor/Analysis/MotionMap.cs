using System.Collections.Generic;

namespace Gardalor.Analysis
{
    /// <summary>
    /// Where the objects of a motion map came from.
    /// </summary>
    public enum MotionMapSource
    {
        NONE,
        HumanDetector,
        TRACKER,
        /// <summary>Objects tracked by a plug-in.</summary>
        Plugin
    }

    /// <summary>
    /// The moving objects of a frame: a label map (motionObjectMap[y, x] is 0 for background, else
    /// the number of the object, motionObjects[number - 1]) and the objects themselves.
    /// </summary>
    public class MotionMap
    {
        public short[,] motionObjectMap;
        public List<MotionObject> motionObjects;
        public MotionMapSource Source;

        public MotionMap(short[,] map, List<MotionObject> objects)
        {
            motionObjectMap = map;
            motionObjects = objects;
        }

        public int Width { get { return motionObjectMap.GetLength(1); } }

        public int Height { get { return motionObjectMap.GetLength(0); } }

        public int MotionObjectsCount { get { return motionObjects.Count; } }

        public bool MotionExists { get { return motionObjects.Count > 0; } }
    }
}
