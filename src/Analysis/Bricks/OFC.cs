/*
 * Serves as the base for blocks typed on ScaledValue, OwnerSegment and RegionEntry. Native results
 * are read as RegionEntry and copied into a SafeOFCResult.
 */
namespace Analysis.Bricks
{
	public abstract class OFC : Updatable<ScaledValue, OwnerSegment, RegionEntry>
	{
		protected override unsafe SafeData<RegionEntry> ConvertResult( IdOwner* resptr )
		{
			var castedPtr = ( RegionEntry* )resptr;
			return new SafeOFCResult( *castedPtr );
		}
	}
}
