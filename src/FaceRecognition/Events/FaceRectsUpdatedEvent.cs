/*
 * Publishes a list of face rectangles in a serializable RawEvent. The list is stored as passed,
 * and FaceRects returns that same instance, so later edits by the sender are visible through it.
 */
namespace FaceRecognition.Events
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Windows;
    using Gardalor.RealTimeFrameProviding;


    [GardalorSerializable]
    [Serializable]
    [Guid("8B6BFBD0-8ACC-4F16-8F48-4236C161FCC6")]
    [DistributeEventOnArchiveServer]
    public class FaceRectsUpdatedEvent : RawEvent
    {
        readonly List<Rect> _faceRects;

        public FaceRectsUpdatedEvent(List<Rect> faceRects)
        {
            _faceRects = faceRects;
        }

        public List<Rect> FaceRects => _faceRects;
    }
}
