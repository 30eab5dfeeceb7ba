// ReSharper disable once CheckNamespace
public interface IMotionScorer
{
	double GetScore(
		TrackedObject item,
		ScoreParameters parameters);

	/// <summary>
	/// parameters is passed by ref, so an implementation can change the caller's value while it
	/// tries the match.
	/// </summary>
	bool TryMatch(
		ScanRegion region,
		TrackedObject item,
		ref ScoreParameters parameters,
		bool strict);

	void GetThresholds(out double low, out double middle, out double high);
}
