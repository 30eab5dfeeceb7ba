/*
 * Extracts motion features over an object's begin–end range, classifies an object at one frame
 * against a list of cascades using a threshold, updates from a processor and reports its
 * threshold.
 */
using System.Collections.Generic;
using System.IO.Compression;

public interface IMotionAnalyzer
{
    List<MotionFeature> ExtractFeatures(IFrameRegionProcessor objectId, int objBegin, int objEnd);

    int Classify(IFrameRegionProcessor indexerId, int objectId, int frameIndex, double threshold, out double dOffset, List<ClassifierCascade> classes);

    void Update(IFrameRegionProcessor indexerId);

    double GetThreshold();
}
