using System;

using Gardalor;

/// <summary>
/// Returns the frame at index inside a shared memory lock, which the caller releases.
/// </summary>
internal interface IFrameSource : IDisposable
{
	SharedMemoryLock GetFrame(int index);
}
