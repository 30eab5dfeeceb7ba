namespace FaceRecognition.Client.FaceDatabase
{
    /// <summary>
    /// Review state of a face photo.
    /// </summary>
    internal enum FacePhotoState
    {
        Confirmed,
        Rejected,
        NotProcessed,
        /// <summary>The older name of a stored photo's state (stored photos load as Confirmed).</summary>
        Exists = Confirmed
    }
}
