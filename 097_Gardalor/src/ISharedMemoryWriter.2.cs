/*
 * Disposable writer with two Write overloads: one takes a byte array with stride and width, and
 * the other returns an ISharedFrame for a length and buffer id. Both take a cancellation token.
 */
using System;

internal interface ISharedMemoryWriter : IDisposable
{
    void Write(byte[] packet, int stride, int width, int lenght, System.Threading.CancellationToken cancellationToken);
    ISharedFrame Write(int length, int bufferId, System.Threading.CancellationToken cancellationToken);
}
