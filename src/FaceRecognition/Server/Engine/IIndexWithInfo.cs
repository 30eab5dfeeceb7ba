/*
 * Read-only view of one detected face index with its capture time, face rectangle, estimated
 * attributes and quality signals; Rect comes from System.Windows, so its coordinates are doubles.
 */
using System;
using System.Windows;
using FaceRecognition.Common;

namespace FaceRecognition.Server.Engine
{
    public interface IIndexWithInfo
    {
        IFaceIndex Index { get; }

        DateTime TimestampUtc { get; }

        Rect FaceRect { get; }

        FaceGender Gender { get; }

        int Age { get; }

        float Sharpness { get; }

        bool IsBlurred { get; }

        float YawDegrees { get; }
        bool IsRotated { get; }

        byte[] ImageBytes { get; }

        FaceEmotionPrediction Emotion { get; }

        bool IsFaceCovered { get; }
    }
}
