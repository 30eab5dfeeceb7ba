namespace Gardalor.IpDevices.Util
{
    /// <summary>
    /// Frame size in pixels, as the device plug-ins list and compare them.
    /// </summary>
    public class Resolution
    {
        public Resolution(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>The frame's area in pixels.</summary>
        public int GetSquare()
        {
            return Width * Height;
        }

        public override bool Equals(object obj)
        {
            var other = obj as Resolution;
            return other != null && other.Width == Width && other.Height == Height;
        }

        public override int GetHashCode()
        {
            return Width * 397 ^ Height;
        }
    }
}
