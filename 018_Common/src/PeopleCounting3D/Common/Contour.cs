namespace PeopleCounting3D.Common
{
    using System;
    using System.Windows;

    /// <summary>
    /// Equality below compares points per coordinate with a tolerance, so two contours differing by
    /// under 0.001 on each axis count as equal.
    /// </summary>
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
            if (!(obj is Contour))
            {
                return false;
            }

            var other = (Contour)obj;
            return Equals(other);
        }

        public bool Equals(Contour other)
        {
            // Both point arrays must be non-null; a default-constructed Contour has null Points
            // and throws here.
            if (Points.Length != other.Points.Length)
            {
                return false;
            }

            for (var i = 0; i < Points.Length; i++)
            {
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
        /// Hashes the array reference, so equal contours held in different arrays usually get
        /// different hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            return Points?.GetHashCode() ?? 0;
        }
    }
}
