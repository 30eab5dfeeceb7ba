namespace PeopleCounting3D.Common
{
    using System;
    using System.Windows;

    /// <summary>
    /// One tracked path, identified by Index, with its points in order.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public struct Trajectory
    {
        /// <summary>
        /// Points is kept by reference, so later changes to that array show through this struct.
        /// </summary>
        public Trajectory(long index, Point[] points)
        {
            Index = index;
            Points = points;
        }

        public long Index { get; }
        public Point[] Points { get; }

        public override bool Equals(object obj)
        {
            if (!(obj is Trajectory))
            {
                return false;
            }

            var other = (Trajectory)obj;
            return Equals(other);
        }

        /// <summary>
        /// Index must match exactly, while points may differ by under 0.001 per axis; a null Points
        /// equals only another null Points.
        /// </summary>
        public bool Equals(Trajectory other)
        {
            if (Index != other.Index)
            {
                return false;
            }

            if (Points == null || other.Points == null)
            {
                return Points == other.Points;
            }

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
        /// 397 is a prime multiplier that mixes the index bits; the points part uses only the array
        /// length, since Equals compares point values with a tolerance.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                return (Index.GetHashCode() * 397) ^ (Points?.Length ?? 0);
            }
        }
    }
}
