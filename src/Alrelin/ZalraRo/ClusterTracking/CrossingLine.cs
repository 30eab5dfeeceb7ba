/*
 * Builds a directed line through two points in normalized form, so SignedDistance gives a true
 * perpendicular distance whose sign shows the side. GetCrossDirection uses these signs to decide
 * whether a movement segment crosses the line and in which direction.
 */
using System;

namespace Alrelin.ZalraRo.ClusterTracking {

    using System.Drawing;

    class CrossingLine {		
        readonly System.Windows.Point _first;
        readonly System.Windows.Point _second;
		readonly double _normalX;
		readonly double _normalY;
		readonly double _offset;
        public CrossingLine(System.Windows.Point pFirst,System.Windows.Point pSecond) {    			
            _first = pFirst;            
            _second = pSecond;			
			double firstX = pFirst.X, secondX = pSecond.X, firstY = pFirst.Y, secondY = pSecond.Y;			
			// The normal is (y2−y1, x1−x2); e.g. (0,0)→(10,0) gives (0,−10) with offset 0,
			// normalized to (0,−1), so SignedDistance(x,y) = −y.
			GetLineCoefficients(firstX, firstY, secondX, secondY, out _normalX, out _normalY, out _offset);
			double length = Math.Sqrt(_normalX * _normalX + _normalY * _normalY);
			_normalX /= length;
			_normalY /= length;
			_offset /= length;
        }
		void GetLineCoefficients(double a, double b, double c, double d, out double o_a, out double o_b, out double o_c) {
			o_a = d - b;
			o_b = a - c;
			o_c = b * c - a * d;
		}
		public CrossDirection GetCrossDirection(double a, double b, double c, double d) {
			if (a == c && b == d) return CrossDirection.NoCross;
			double ca, cb, cc;
			GetLineCoefficients(a, b, c, d, out ca, out cb, out cc);
			double val1 = EvaluateLine(ca, cb, cc, _first.X, _first.Y);
			double val2 = EvaluateLine(ca, cb, cc, _second.X, _second.Y);
			// The line's own endpoints must lie on opposite sides of, or on, the movement's line;
			// with the sign test below this checks segment against segment rather than against the
			// infinite line.
			if (val1 * val2 > 0) return CrossDirection.NoCross;
			val1 = SignedDistance(a, b);
			val2 = SignedDistance(c, d);
			// Negative to positive is FirstDirection; an endpoint lying exactly on the line gives
			// NoCross.
			if ((val1 < 0) && (val2 > 0)) return CrossDirection.FirstDirection;
			else if ((val1 > 0) && (val2 < 0)) return CrossDirection.SecondDirection;
			else return CrossDirection.NoCross;
		}		
		public double SignedDistance(double a, double b) {return EvaluateLine(_normalX, _normalY, _offset, a, b);}
		double EvaluateLine(double a, double b, double c, double d, double e) {return a*d+b*e+c;}
		/// <summary>
		/// The first output is the component along the unit normal, the second the component along
		/// the line itself.
		/// </summary>
		public void ProjectVector(System.Windows.Vector a, out double o_a, out double o_b) {
			o_a = a.X * _normalX + a.Y * _normalY;
			o_b = a.X * _normalY - a.Y * _normalX;			
		}
	}
}
