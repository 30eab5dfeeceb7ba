namespace Gardalor
{
    /// <summary>
    /// A rectangle given in fractions of a frame's size (CroppedPhotoDownloader cuts X * width, Y * height, W * width,
    /// H * height out of the archive frame).
    /// </summary>
    public interface ISquareRect
    {
        double X { get; }
        double Y { get; }
        double W { get; }
        double H { get; }
    }
}

namespace FaceRecognition.Common.JsonSerializables
{
    /// <summary>The part of a frame a face photo is cut from, in fractions of the frame's size.</summary>
    public class CropRect : Gardalor.ISquareRect
    {
        public CropRect(double x, double y, double w, double h)
        {
            X = x;
            Y = y;
            W = w;
            H = h;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double W { get; set; }
        public double H { get; set; }
    }
}

namespace FaceRecognition.Common
{
    /// <summary>The face's place in an event's frame (its FaceLeft, FaceTop, FaceWidth, FaceHeight), cut out as its thumbnail.</summary>
    public class ThumbnailInfo : JsonSerializables.CropRect
    {
        public ThumbnailInfo(double left, double top, double width, double height)
            : base(left, top, width, height)
        {
        }
    }
}
