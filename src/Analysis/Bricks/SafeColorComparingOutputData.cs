/*
 * Exposes the Amount of a NativeDoubleValue result as ColorDistance. Only this assembly can
 * construct it.
 */
namespace Analysis.Bricks
{
	public class SafeColorComparingOutputData : SafeData<NativeDoubleValue>
	{
		public double ColorDistance
		{
			get
			{
				return Target.Amount;
			}
		}
		internal SafeColorComparingOutputData( NativeDoubleValue target ) : base(target)
		{
		}
	}
}
