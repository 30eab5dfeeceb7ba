using System;

namespace Gardalor.PlatformInvoke
{
    /// <summary>
    /// Thrown when a picture could not be scaled (ImageScaler.ScaleImage failed).
    /// </summary>
    public class ScaleBitmapException : Exception
    {
        public ScaleBitmapException()
            : base("The picture could not be scaled")
        {
        }
    }
}
