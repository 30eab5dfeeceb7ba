/*
 * Declares a callback that receives one ArchiveFrame per call.
 */
using Gardalor.Archiving;

internal interface IFrameHandler
{
	void HandleFrame(ArchiveFrame frame);
}
