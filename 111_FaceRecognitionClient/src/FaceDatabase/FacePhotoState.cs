namespace FaceRecognition.Client.FaceDatabase
{
    /// <summary>
    /// Review state of a face photo.
    /// </summary>
    internal enum FacePhotoState
    {
        Confirmed,
        Rejected,
        NotProcessed
    }
}
