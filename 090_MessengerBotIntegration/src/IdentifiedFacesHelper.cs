using System.Drawing;
using Gardalor.Analysis.FaceRecognition;

/// <summary>
/// Marks the face of a face event on its frame (<c>FaceImageService</c>): the event's place is in fractions of the frame.
/// </summary>
internal static class IdentifiedFacesHelper
{
    public static void DrawFaceRegionOnFaceImage(Bitmap bitmap, FaceDetectedNotifyEventAttachments attachments)
    {
        using (var graphics = Graphics.FromImage(bitmap))
        using (var pen = new Pen(Color.Red, 2))
        {
            graphics.DrawRectangle(pen,
                (float)(attachments.FaceLeft * bitmap.Width),
                (float)(attachments.FaceTop * bitmap.Height),
                (float)(attachments.FaceWidth * bitmap.Width),
                (float)(attachments.FaceHeight * bitmap.Height));
        }
    }
}
