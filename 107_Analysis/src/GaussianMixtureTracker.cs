using System;
using System.Drawing;
using CommonTools.Indexing;
using Gardalor.Analysis;

/// <summary>
/// The precise mode's motion classifier (MotionDetector): a motion object standing upright (at least MinUprightRatio as
/// tall as wide) whose height (a share of the map's) lies within the settings' scale limits is a person, the first
/// registered kind (ClassTable.ClassIndices[0], the one kind MotionMapBuilder encodes); any other is none (-1).
/// </summary>
public class GaussianMixtureTracker
{
    // Height to width from which a moving object counts as a standing person (value chosen).
    private const double MinUprightRatio = 1.2;

    /// <summary>The mixture's sizes and the cameras' layout: the classification by shape needs none of them.</summary>
    public GaussianMixtureTracker(int components, int dimensions, CamerasPositions positions)
    {
    }

    /// <summary>The kind's registry index (ClassTable.ClassIndices), -1 for none.</summary>
    public int ClassifyObject(MotionObject motionObject, Size mapSize, CascadeSettings settings)
    {
        System.Windows.Rect box = motionObject.GetRect();
        if (box.IsEmpty || box.Width <= 0 || box.Height < box.Width * MinUprightRatio)
            return -1;
        double relativeHeight = box.Height / mapSize.Height;
        if (relativeHeight < settings.MinScaleY || relativeHeight > settings.MaxScaleY)
            return -1;
        return ClassTable.ClassIndices[0];
    }
}
