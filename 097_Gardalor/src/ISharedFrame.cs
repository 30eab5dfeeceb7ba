/*
 * Disposable shared frame that redeclares GetFrameData with new to return a FrameBufferView, and
 * creates slices of a given length.
 */
using Gardalor;
using CommonTools.Threading;
using System;

internal interface ISharedFrame : IDisposable, IReferencedData
{
    new FrameBufferView GetFrameData();

    ISharedFrame CreateSlice(int length);
}
