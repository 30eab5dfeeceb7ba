using System.Windows.Media.Imaging;
using FaceRecognition.Events;

namespace FaceRecognition.Client.Report
{
    /// <summary>
    /// Callback taking a frame and an optional face event that defaults to null.
    /// </summary>
    public delegate void SetFaceForArchiveSearchHandler(BitmapFrame originalFrame, FaceDetectedNotifyEvent faceEvent = null);
}
