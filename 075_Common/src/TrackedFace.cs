/*
 * Immutable record of one tracked face: its index, its bounding Rect and its save time, all set
 * once by the constructor.
 */
using System;
using System.Collections.Concurrent;
using System.Windows;
using FaceRecognition;
using FaceRecognition.Common;

public class TrackedFace
{
    public readonly IFaceIndex Index;

    public readonly Rect FaceRect;
    public readonly DateTime Timestamp;

    public TrackedFace(IFaceIndex faceIndex,
                          Rect rect,
                          DateTime saveDateTime)
    {
        Index = faceIndex;
        FaceRect = rect;
        Timestamp = saveDateTime;
    }
}
