/// <summary>
/// Checks whether an area value, taken from a PerspectiveModel response, falls inside a ratio band
/// of destCount times samplingRate; with no model the check always passes.
/// </summary>
public static class ShapeScoring
{
	public static bool IsWithinRatio(int sourceCount, int destCount, double samplingRate, int countDifference, PerspectiveModel densityFunction, double densityThreshold)
	{
		bool isExcessOfMax = false;
		if (densityFunction == null)
			return true;

		double areaWithObjects = ComputeArea(sourceCount, destCount, countDifference, densityFunction, densityThreshold);

		// отношение площадей должно попадать в интервал (0.65 - 1.5)
		double areaWithoutObjects = destCount * samplingRate;
		// A zero denominator yields an infinite or NaN ratio, which fails both comparisons, so the
		// result is false. Example: an area of 5 with destCount 4 and samplingRate 1.25 gives
		// ratio 1, so true.
		if (areaWithObjects / areaWithoutObjects < 1.5 && areaWithObjects / areaWithoutObjects > 0.65)
			isExcessOfMax = true;

		return isExcessOfMax;
	}

	private static double ComputeArea(int sourceCount, int destCount, int countDifference, PerspectiveModel densityFunction, double densityThreshold)
	{
		if (densityFunction == null)
			return 0;

		double area = 0;
		double densitySum = 1.8;
		area = densityFunction.ComputeLinearResponse(countDifference, sourceCount + destCount, 0);
		// Scales the model response by densityThreshold and divides by the fixed 1.8, so a
		// response of 10 with threshold 0.9 gives 5.
		return area * densityThreshold / densitySum;
	}
}
