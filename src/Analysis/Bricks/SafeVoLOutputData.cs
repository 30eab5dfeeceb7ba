/*
 * Exposes the float Weight of a WeightedId result as Variance.
 */
namespace Analysis.Bricks
{
	public class SafeVoLOutputData : SafeData<WeightedId>
	{
		public float Variance
		{
			get
			{
				return Target.Weight;
			}
		}
		internal SafeVoLOutputData( WeightedId target ) : base(target)
		{
		}
	}
}
