 /// <summary>
 /// Immutable quaternion with components W, X, Y and Z. Multiply returns the Hamilton product this
 /// × other, which is not commutative, so the order of the operands matters. Inverse returns the
 /// conjugate divided by the squared norm; for a unit quaternion this is just the conjugate. A zero
 /// quaternion divides by zero and gives NaN components rather than an exception.
 /// </summary>
 public class Quaternion
    {
        private readonly double _w;
        private readonly double _x;
        private readonly double _y;
        private readonly double _z;

        public Quaternion(double w, double x, double y, double z)
        {
            _w = w;
            _x = x;
            _y = y;
            _z = z;
        }

        public double W
        {
            get { return _w; }
        }

        public double X
        {
            get { return _x; }
        }

        public double Y
        {
            get { return _y; }
        }

        public double Z
        {
            get { return _z; }
        }

        public Quaternion Multiply(Quaternion other)
        {
            var w = W * other.W - X * other.X - Y * other.Y - Z * other.Z;
            var x = W * other.X + X * other.W + Y * other.Z - Z * other.Y;
            var y = W * other.Y - X * other.Z + Y * other.W + Z * other.X;
            var z = W * other.Z + X * other.Y - Y * other.X + Z * other.W;

            var result = new Quaternion(w, x, y, z);
            return result;
        }

        public Quaternion Inverse()
        {
            var normSquared = W * W + X * X + Y * Y + Z * Z;

            var w = W / normSquared;

            var x = -X / normSquared;

            var y = -Y / normSquared;

            var z = -Z / normSquared;

            var result = new Quaternion(w, x, y, z);
            return result;
        }
    }
