/*
 * Treats two doubles as equal when they differ by less than 0.01.
 */
using System;

static class DoubleNearlyEqualExtensions
{
	public static bool IsNearlyEqual(this double value, double other)
	{
		return Math.Abs(value - other) < 0.01;
	}
}
