using System;

using Gardalor;

/// <summary>
/// Returns the frame at index inside a shared memory lock, which the caller releases.
/// </summary>
namespace QuabeTec.DecodingServer
{
	// Named apart from Basic's IFrameSource (a stream's frame source) by the decoding server's namespace.
	internal interface IFrameSource : IDisposable
	{
		SharedMemoryLock GetFrame(int index);
	}
}
