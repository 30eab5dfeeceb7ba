/*
 * Disposable processor with two cancellable overloads: one takes a byte range plus flags and
 * returns nothing, the other takes a width and height and returns a slice.
 */
using System;
using System.Threading;

internal interface ISliceProcessor : IDisposable
{
    void Process(byte[] data, int offset, int length, int flags, CancellationToken cancellationToken);
    IReferencedSlice Process(int width, int height, CancellationToken cancellationToken);
}
