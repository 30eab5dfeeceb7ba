/*
 * Treats two doubles as equal when they differ by less than 0.01.
 */
using System;

internal static class DoubleExtensions
{
	public static bool IsApproximatelyEqual(this double left, double right)
	{
		return Math.Abs(left - right) < 0.01;
	}
}
