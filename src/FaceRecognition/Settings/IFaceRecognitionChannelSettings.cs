namespace FaceRecognition.Settings
{
    /// <summary>
    /// У глобального и локальных объектов равное количество членов с одинаковыми именами.
    /// </summary>
    public interface IFaceRecognitionChannelSettings
    {
        /// <summary>
        /// Every member is read-only, and the global and per-channel settings must keep matching
        /// names.
        /// </summary>
        float UnknownFaceThreshold { get; }

        bool RecognizeCoveredFaces { get; }

        bool RecognizeRotatedFaces { get; }

        string DbId { get; }
    }
}
