/*
 * Exposes the Value of a NativeDoubleResult as Cosine. Only this assembly can construct it.
 */
namespace Analysis.Bricks
{
	public class SafeCosineOutputData : SafeData<NativeDoubleResult>
	{
		public double Cosine
		{
			get
			{
				return Target.Value;
			}
		}
		internal SafeCosineOutputData( NativeDoubleResult target ) : base(target)
		{
		}
	}
}
