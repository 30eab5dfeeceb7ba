/*
 * Declares per-frame work on tracked objects: processing a raw frame buffer of a given size,
 * stride and area into an object list, scoring an item at a position, matching an item against a
 * frame, and evicting an item.
 */
using System.Drawing;

// ReSharper disable once CheckNamespace
public interface IFrameProcessor
{
    void ProcessFrame(
        byte[] frame,
        int width,
        int height,
        int stride,
        IObjectList objects,
        Rectangle area);

    double ComputeScore(
        int x,
        int y,
        TrackedObject item);

    bool Matches(
        byte[] frame,
        TrackedObject item);

    void Evict(TrackedObject item);
}
