/*
 * Serves as the base for updatable blocks whose result is an EdgeRef. The native result pointer is
 * reinterpreted as EdgeRef, and its value is copied into a SafeFloatImageUpdaterResult.
 */
namespace Analysis.Bricks
{
	public abstract class FloatImageUpdater <FIUOPT> : Updatable<FIUOPT, TrackingEntry, EdgeRef> where FIUOPT : struct
	{
		protected override unsafe SafeData<EdgeRef> ConvertResult( IdOwner* resptr )
		{
			var castedPtr = ( EdgeRef* )resptr;
			return new SafeFloatImageUpdaterResult( *castedPtr );
		}
	}
}
