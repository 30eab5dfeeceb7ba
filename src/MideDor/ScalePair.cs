/*
 * Holds two public, mutable double values alongside two constant factors, 0.0426 and 0.0526, and
 * performs no calculation itself.
 */
namespace MideDor
{
    public class ScalePair
    {
        public const double LowFactor = 0.0426;
        public const double HighFactor = 0.0526;

        public double FirstValue;
        public double SecondValue;

        public ScalePair( double firstValue, double secondValue )
        {
            FirstValue = firstValue;
            SecondValue = secondValue;
        }
    }
}
