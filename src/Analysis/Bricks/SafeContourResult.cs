/*
 * Contour dereferences the ChainedNode's Next pointer and copies the value into a new SafeContour.
 */
namespace Analysis.Bricks
{
	public class SafeContourResult : SafeData<ChainedNode>
	{
		public unsafe SafeContour Contour
		{
			get
			{
				return new SafeContour( *Target.Next );
			}
		}

		internal SafeContourResult( ChainedNode target ) : base( target )
		{}
	}
}
