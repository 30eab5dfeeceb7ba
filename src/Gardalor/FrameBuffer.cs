using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Gardalor
{
    /// <summary>A picture over referenced bytes: its time and pixel format besides its size and rows; disposing it releases the bytes.</summary>
    public interface IFrameBuffer : IReferencedImage, IDisposable
    {
        DateTime Timestamp { get; }

        int BitsPerPixel { get; }
    }

    /// <summary>
    /// A picture over bytes taken from a memory manager (it owns them from then on). Its pixels are reached unmanaged
    /// (TryGetUnsafeBytes) while they are pinned, until the picture is disposed.
    /// </summary>
    public sealed class FrameBuffer : IFrameBuffer
    {
        private readonly IReferencedBytes _bytes;
        private GCHandle _pin;

        public FrameBuffer(DateTime timestamp, Size size, int stride, int bitsPerPixel, IReferencedBytes bytes)
        {
            Timestamp = timestamp;
            Size = size;
            Stride = stride;
            BitsPerPixel = bitsPerPixel;
            _bytes = bytes;
        }

        public DateTime Timestamp { get; private set; }

        public Size Size { get; private set; }

        public int Stride { get; private set; }

        public int BitsPerPixel { get; private set; }

        public int BitPerPixel
        {
            get { return BitsPerPixel; }
        }

        public IUnsafeBytes TryGetUnsafeBytes()
        {
            if (!_pin.IsAllocated)
                _pin = GCHandle.Alloc(_bytes.Buffer, GCHandleType.Pinned);
            return new UnsafeBytes(_pin.AddrOfPinnedObject() + _bytes.Offset, _bytes.Length);
        }

        public void Dispose()
        {
            if (_pin.IsAllocated)
                _pin.Free();
            _bytes.Dispose();
        }
    }
}
