/*
 * Declares a handler that receives snapshot data from the archiving namespace.
 */
using Gardalor.Archiving;

internal interface ISnapshotHandler
{
	void HandleSnapshot(SnapshotData snapshot);
}
