/*
 * A disposable byte reader with a settable position and a read-only length.
 */
using System;

internal interface IFrameStream : IDisposable
{
    long Position { get; set; }
    long Length { get; }
    byte[] ReadBytes(int count);
}
