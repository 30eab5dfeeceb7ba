/*
 * Exposes the Value of a WeightedDouble result as ContourChangingRate. Only this assembly can
 * construct it.
 */
namespace Analysis.Bricks
{
	public class SafeContourRateMeasuringOutputData:SafeData<WeightedDouble>
	{
		public double ContourChangingRate
		{
			get
			{
				return Target.Value;
			}
		}
		internal SafeContourRateMeasuringOutputData( WeightedDouble target ) : base(target)
		{
		}
	}
}
