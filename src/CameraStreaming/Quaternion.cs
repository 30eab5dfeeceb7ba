/*
 * Immutable quaternion holding w, x, y and z, with the Hamilton product and the inverse. Multiply
 * is not commutative: (0,1,0,0) times (0,0,1,0), that is i times j, gives (0,0,0,1), while j times
 * i gives (0,0,0,-1).
 */
namespace CameraStreaming
{
    public class Quaternion
    {
        private readonly double _w,_x,_y,_z;
        public Quaternion(double w, double x, double y, double z)
        {
            _w = w;
            _x = x;
            _y = y;
            _z = z;
        }
        public double GetW()
        {
            return _w;
        }
        public double X
        {
            get
            {
                return _x;
            }
        }
        public double Y
        {
            get
            {
                return _y;
            }
        }
        public double Z
        {
            get
            {
                return _z;
            }
        }
        public Quaternion Multiply(Quaternion other)
        {
            double w = GetW() * other.GetW() - X * other.X - Y * other.Y - Z * other.Z;
            double x = GetW() * other.X + X * other.GetW() + Y * other.Z - Z * other.Y;
            double y = GetW() * other.Y - X * other.Z + Y * other.GetW() + Z * other.X;
            double z = GetW() * other.Z + X * other.Y - Y * other.X + Z * other.GetW();
            return new Quaternion(w, x, y, z);
        }
        public Quaternion Inverse()
        {
            // The inverse is the conjugate divided by the squared norm, so (2,0,0,0) gives
            // (0.5,0,0,0). The zero quaternion gives NaN in every component.
            double normSquared = GetW() * GetW() + X * X + Y * Y + Z * Z;
            double w = GetW()/normSquared;
            double x = -X/normSquared;
            double y = -Y/normSquared;
            double z = -Z/normSquared;
            return new Quaternion(w, x, y, z);
        }
    }
}
