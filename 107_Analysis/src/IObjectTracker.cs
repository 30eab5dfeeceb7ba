/*
 * Declares a tracker that works through an IFrameProcessor on frames of a given size: it detects
 * objects, tracks against a threshold into a list the caller supplies, resets, and reports a
 * minimum object height.
 */
using System.Collections.Generic;
using Gardalor;

// ReSharper disable once CheckNamespace
public interface IObjectTracker
{
    List<DetectedObject> Detect(
        IFrameProcessor processor,
        int width,
        int height);

    int Track(
        IFrameProcessor processor,
        int width,
        int height,
        double threshold,
        out double score,
        List<TrackedObject> objects);

    void Reset(IFrameProcessor processor);

    double GetMinObjectHeight();
}
