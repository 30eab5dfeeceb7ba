/*
 * FireMask dereferences the result's Cursor pointer and copies the value into a new SafeMask.
 */
namespace Analysis.Bricks
{
	public class SafeFireOutputData : SafeData<CursorRef>
	{
		public unsafe SafeMask FireMask
		{
			get
			{
				return new SafeMask( *Target.Cursor );
			}
		}
		internal SafeFireOutputData( CursorRef target ) : base(target)
		{
		}
	}
}
