/*
 * Measures the distance from a cascade to a color distribution and tries to match an object
 * description, with an option for a background image.
 */
using Gardalor.Analysis.ObjectIndexing;

public interface IRegionMatcher
{
	double ComputeDistance(ClassifierCascade objectId, ColorDistribution distrType);

	/// <summary>
	/// Because query is passed by ref, TryMatch may replace the caller's distribution.
	/// </summary>
	bool TryMatch(ObjectDescription objIx, ClassifierCascade indexProfile, ref ColorDistribution query, bool backgroundImage);

	void GetStatistics(out double y, out double u, out double v);
}
