using System;

namespace Gardalor.Analysis.FaceRecognition
{
    /// <summary>What a face event carries for others (RawEvent.GetAttachments): the face's id, where it was (in fractions of the frame) and its similarity.</summary>
    public class FaceDetectedNotifyEventAttachments
    {
        public FaceDetectedNotifyEventAttachments(Guid faceId, double faceWidth, double faceHeight, double faceLeft, double faceTop, double similarity)
        {
            FaceId = faceId;
            FaceWidth = faceWidth;
            FaceHeight = faceHeight;
            FaceLeft = faceLeft;
            FaceTop = faceTop;
            Similarity = similarity;
        }

        public Guid FaceId { get; }
        public double FaceWidth { get; }
        public double FaceHeight { get; }
        public double FaceLeft { get; }
        public double FaceTop { get; }
        public double Similarity { get; }
    }

    /// <summary>A command to the face module from outside it.</summary>
    [Serializable]
    [GardalorSerializable]
    public abstract class ExternalFaceCommand
    {
    }
}
