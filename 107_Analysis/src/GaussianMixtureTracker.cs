using System;
using System.Drawing;
using CommonTools.Indexing;
using Gardalor.Analysis;

/// <summary>
/// The precise mode's motion classifier (MotionDetector): a motion object is of the registered kind whose scale
/// (ClassTable.DefaultScales: the kind's height to width) its box comes nearest, within MaxScaleRatio of it; else none.
/// </summary>
public class GaussianMixtureTracker
{
    // An object's height to width may differ from its kind's by at most this factor (value chosen).
    private const double MaxScaleRatio = 2.0;

    /// <summary>The mixture's sizes and the cameras' layout: the classification by scale needs none of them.</summary>
    public GaussianMixtureTracker(int components, int dimensions, CamerasPositions positions)
    {
    }

    /// <summary>The kind's registry index (ClassTable.ClassIndices), -1 for none.</summary>
    public int ClassifyObject(MotionObject motionObject, Size mapSize, CascadeSettings settings)
    {
        System.Windows.Rect box = motionObject.GetRect();
        if (box.IsEmpty || box.Width <= 0 || box.Height <= 0)
            return -1;
        double relativeHeight = box.Height / mapSize.Height;
        if (relativeHeight < settings.MinScaleY || relativeHeight > settings.MaxScaleY)
            return -1;
        double aspect = Math.Log(box.Height / box.Width);
        int best = -1;
        double bestDistance = Math.Log(MaxScaleRatio);
        for (int kind = 0; kind < ClassTable.DefaultScales.Length; kind++)
        {
            double distance = Math.Abs(aspect - Math.Log(ClassTable.DefaultScales[kind]));
            if (distance <= bestDistance)
            {
                bestDistance = distance;
                best = ClassTable.ClassIndices[kind];
            }
        }
        return best;
    }
}
