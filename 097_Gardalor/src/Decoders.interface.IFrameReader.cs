/*
 * Reads shared images, either with a timeout and cancellation token, or through a Try call that
 * reports success as a bool.
 */
using System;
using System.Threading;

using Gardalor;

internal interface IFrameReader : IDisposable
{
	ISharedImage ReadFrame(int timeout, CancellationToken cancellationToken);

	bool TryReadFrame(out ISharedImage frame);
}
