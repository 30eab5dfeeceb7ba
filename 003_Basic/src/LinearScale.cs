/*
 * Maps values linearly between a source range and a target range, and back again. The instance
 * methods pass the bounds stored by SetMinMax and SetRange to the static formulas.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class LinearScale
{
    double _min;
    double _max;
    double _newMin;
    double _newMax;

    public LinearScale() { }

    public LinearScale(double min, double max, double newMin, double newMax)
    {
        SetMinMax(min, max);
        SetRange(newMin, newMax);
    }

    public LinearScale(double min, double max)
    {
        SetMinMax(min, max);
    }

    public void SetRange(double min, double max)
    {
        _newMin = min;
        _newMax = max;
    }

    public void SetMinMax(double min, double max)
    {
        _min = min;
        _max = max;
    }

    public double Interpolate(double value)
    {
        return Interpolate(value, _max, _min, _newMax, _newMin);
    }

    public double InverseInterpolate(double value)
    {
        return InverseInterpolate(value, _max, _min, _newMax, _newMin);
    }

    public static double Interpolate(double value, double max, double min, double newMax, double newMin)
    {
        // Example: max 10, min 0, newMax 100, newMin 0 and value 5 give (5-10)/(0-10)*(0-100)+100
        // = 50.
        return (value - max) / (min - max) * (newMin - newMax) + newMax;
    }

    public static double InverseInterpolate(double value, double max, double min, double newMax, double newMin)
    {
        // Solves the Interpolate formula for value: with the same bounds, 50 returns 5.
        return ((min - max) * value - newMax * min + max * newMin) / (newMin - newMax);
    }

    public static int FindClosest(IEnumerable<int> numbers, int target)
    {
        // Ties go to the later number; an empty sequence makes Aggregate throw.
        return numbers.Aggregate((current, next) => Math.Abs(current - target) < Math.Abs(next - target) ? current : next);
    }
}
