using System;
using Gardalor;

/// <summary>
/// A frame's bytes in a block of shared memory, held by a lease: the block stays the holder's (not written over,
/// for a reader; not yet handed to the reader, for a writer) until the last copy of the lease is disposed.
/// </summary>
internal interface ISharedImage : IDisposable, IReferencedData
{
	RefCountedByteView GetPlaneData();

	/// <summary>
	/// A lease on the same block whose bytes begin offset bytes further on.
	/// </summary>
	ISharedImage CreateReferencedImage(int offset);
}
