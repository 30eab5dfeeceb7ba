/*
 * Pairs a mask with a MotionVector in a TrackedCursor, built either from the managed values or
 * from an existing TrackedCursor. ObjectMap returns a new SafeMask on each read.
 */
namespace Analysis.Bricks
{
	public class SafeContourCalcingInputData:SafeData<TrackedCursor>
	{
		public SafeMask ObjectMap
		{
			get
			{
				return new SafeMask( Target.Cursor);
			}
		}
		public MotionVector ObjectRect
		{
			get
			{
				return Target.Motion;
			}
		}
		public SafeContourCalcingInputData( SafeMask objMap, MotionVector objRect )
		{
			Target = new TrackedCursor 
						{ 
							Cursor = objMap.Target, 
							Motion = objRect
						};
		}
		internal SafeContourCalcingInputData( TrackedCursor target ) : base(target)
		{
		}
	}
}
