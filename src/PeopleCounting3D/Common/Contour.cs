/*
 * Serializable value type wrapping a point array, with equality that requires matching count and
 * order and accepts each coordinate differing by less than 0.001.
 */
namespace PeopleCounting3D.Common
{
    using System;
    using System.Windows;

    [Serializable]
    [GardalorSerializable]
    public struct Contour
    {
        public Contour(Point[] points)
        {
            Points = points;
        }

        public Point[] Points { get; }

        public override bool Equals(object obj)
        {
            // Anything that is not a Contour, null included, is unequal; a boxed Contour is
            // unboxed and compared by the typed overload.
            if (!(obj is Contour))
            {
                return false;
            }

            var other = (Contour)obj;
            return Equals(other);
        }

        public bool Equals(Contour other)
        {
            // A default-constructed Contour has null Points and equals only another such Contour.
            if (Points == null || other.Points == null)
            {
                return Points == other.Points;
            }

            // Arrays of different length never match, and this check also keeps the loop below
            // within other.Points.
            if (Points.Length != other.Points.Length)
            {
                return false;
            }

            for (var i = 0; i < Points.Length; i++)
            {
                // Example: X values 1.0000 and 1.0005 differ by 0.0005 and count as equal, while
                // 1.000 and 1.002 do not.
                var xEquals = Math.Abs(Points[i].X - other.Points[i].X) < 1e-3;
                var yEquals = Math.Abs(Points[i].Y - other.Points[i].Y) < 1e-3;
                if (!xEquals || !yEquals)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Hashes only the point count, since equality compares coordinates with a tolerance.
        /// </summary>
        public override int GetHashCode()
        {
            return Points?.Length ?? 0;
        }
    }
}
