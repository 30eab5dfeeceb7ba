/*
 * Holds a rectangle in unit coordinates: the constructor clamps every value to 0..1 and then trims
 * width and height so the rectangle never extends past 1. Equality compares the four fields within
 * a small tolerance, and IsFull tests against a cached rectangle covering the whole unit square.
 */
using System;

public struct NormalizedRect : IEquatable<NormalizedRect>
{
        public readonly double X;
        public readonly double Y;
        public readonly double Width;
        public readonly double Height;
        public bool IsFull => Equals(Full);
        public static NormalizedRect Full => FullRect;

        public NormalizedRect(double x, double y, double width, double height)
        {
                X = CommonTools.MathComparableUtils<double>.Clamp(x, 0d, 1d);
                Y = CommonTools.MathComparableUtils<double>.Clamp(y, 0d, 1d);
                Width = CommonTools.MathComparableUtils<double>.Clamp(width, 0d, 1d);
                Height = CommonTools.MathComparableUtils<double>.Clamp(height, 0d, 1d);
                // Example: x = 0.7 and width = 0.5 both survive clamping, but 0.7 + 0.5 exceeds 1,
                // so Width becomes 0.3.
                if (Width + X > 1)
                {
                        Width = 1 - X;
                } // if
                if (Height + Y > 1)
                {
                        Height = 1 - Y;
                } // if
        } // NormalizedRect

        /// <summary>
        /// Each of the four fields must differ by less than Tolerance, so rectangles that differ
        /// only by rounding noise count as equal.
        /// </summary>
        public bool Equals(NormalizedRect other)
        {
                return
                Math.Abs(X - other.X) < Tolerance &&
                Math.Abs(Y - other.Y) < Tolerance &&
                Math.Abs(Width - other.Width) < Tolerance &&
                Math.Abs(Height - other.Height) < Tolerance;
        } // Equals

        public override bool Equals(object obj)
        {
                if (obj == null)
                {
                        return false;
                } // if
                return obj is NormalizedRect && Equals((NormalizedRect) obj);
        } // Equals

        /// <summary>
        /// Combines the exact hashes of the four fields with the multiplier 397; unchecked lets the
        /// multiplication wrap around instead of throwing on overflow.
        /// </summary>
        public override int GetHashCode()
        {
                unchecked
                {
                        int hashCode = X.GetHashCode();
                        hashCode = (hashCode * 397) ^ Y.GetHashCode();
                        hashCode = (hashCode * 397) ^ Width.GetHashCode();
                        hashCode = (hashCode * 397) ^ Height.GetHashCode();
                        return hashCode;
                } // unchecked
        } // GetHashCode

        public static bool operator ==(NormalizedRect a, NormalizedRect b)
        {
                return a.Equals(b);
        } // ==

        public static bool operator !=(NormalizedRect a, NormalizedRect b)
        {
                return !a.Equals(b);
        } // !=

        /// <summary>
        /// Built once through the normal constructor, so it goes through the same clamping as any
        /// other rectangle.
        /// </summary>
        private static readonly NormalizedRect FullRect =
                new NormalizedRect(0d, 0d, 1d, 1d);
        private const double Tolerance = 0.00001d;
}
