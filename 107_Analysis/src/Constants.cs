/// <summary>
/// The analysis's shared distance limits: the values an index comparison gives when it cannot compare, and the
/// factors the colour search scales its threshold by.
/// </summary>
public static class Constants
{
	/// <summary>The colour distance of an index with no clusters to compare: no search threshold accepts it.</summary>
	public const double beforeInternalBigInitColor = double.MaxValue;

	/// <summary>The distance a search starts from and caps at: above any colour distance two real indexes give.</summary>
	public const double Eps = 1000000.0;

	/// <summary>A descriptor distance this many times the threshold rules out the colour comparison.</summary>
	public const double secondaryBigColorSearchMultiplyer = 2.0;

	/// <summary>The descriptor cost of a pattern no part comparison reached.</summary>
	public const double MaxDistance = 100.0;

	/// <summary>How many times MaxDistance a part comparison that failed costs.</summary>
	public const double PenaltyFactor = 10.0;

	/// <summary>The cost of two objects that cannot be compared (other class, no usable parts), as for an empty side.</summary>
	public const double IncompatibleCost = 100500.0;

	/// <summary>The descriptor distance under which the search indexes take two objects for the same one (like-dressed people give about 0.05, differently dressed about 0.9).</summary>
	public const double MostDistance = 0.3;

	/// <summary>How many times MostDistance a descriptor distance may be before the colour comparison no longer decides.</summary>
	public const double DistanceCoefficient = secondaryBigColorSearchMultiplyer;

	/// <summary>The index distance under which a tracker takes two sightings for the same object (TrajectoryMatcher); also
	/// the "moved" value of its box comparison, which only has to lie above the "unmoved" 0. The search's MostDistance.</summary>
	public const double SameObjectDistance = MostDistance;

	/// <summary>How long (seconds) a client's cross-camera search step waits for its server's answer (065's ChannelSearcher).</summary>
	public const double MaxSearchDuration = 60;

	/// <summary>The time a cross-camera tracking step searches before or after the track found so far (065's CrossCameraSearchBase).</summary>
	public static readonly System.TimeSpan CrossCameraSearchInterval = System.TimeSpan.FromMinutes(1);
}
