/*
 * Presents a referenced image's raw bytes, starting at a byte offset, as a shared image. Each
 * lease holds its own referenced copy of the source and releases it, along with the unsafe bytes,
 * on Dispose. Reads go through an accessor paired with a no-op lock.
 */
using Gardalor;
using Gardalor.Util;
using System;

class ImageMessageLease : IDisposable, IReferencedData, ISharedImage
{
    private readonly IReferencedImage _source;
    private readonly IUnsafeBytes _unsafeData;
    private readonly SharedMemoryAccessor _subRef;
    private readonly int _jpegOffset;
    public ImageMessageLease(IReferencedImage source)
        : this(source, 0)
    {
    }

    private ImageMessageLease(IReferencedImage source, int offset)
    {
        this._source = (IReferencedImage)((IReferencedData)source).CreateReferencedCopy();
        _unsafeData = _source.TryGetUnsafeBytes();
        NullLockProvider l = new NullLockProvider();
        _subRef = new SharedMemoryAccessor(l, _unsafeData.Ptr + offset, _unsafeData.Length - offset, IntPtr.Zero);
        _jpegOffset = offset;
    }

    public RefCountedByteView GetPlaneData()
    {
        return _subRef.CreateView();
    }



    public ISharedImage CreateReferencedImage(int offset)
    {
        // Offsets add up: a lease at 10 asked for offset 5 yields a lease at 15 on the same
        // source.
        return new ImageMessageLease(_source, _jpegOffset + offset);
    }

    public void Dispose()
    {
        ((IDisposable)_unsafeData).Dispose();
        ((IDisposable)_source).Dispose();
    }

    public IReferencedData CreateReferencedCopy()
    {
        return new ImageMessageLease(_source, _jpegOffset);
    }
}
