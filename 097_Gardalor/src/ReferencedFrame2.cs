using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.DecodingProviding;

/// <summary>
/// Декодированный кадр, данные которого находятся в разделяемой памяти.
/// Позволяет вывести кадр или преобразовать его в <see cref="Bitmap"/>.
/// </summary>
internal class ReferencedFrame2 : IDisposable, IDecodedFrameResult, IDecodedFrame, IVideoFrameInfo, IReferencedData, IFrameSnapshot
{
    public ReferencedFrame2(VideoFrameHeader header, ISharedImage planeData)
    {
        SourceId = header.SourceId;
        TimeStamp = header.TimeStamp;
        IsKeyFrame = header.IsKeyFrame;
        EncodingFormat = header.EncodingFormat;
        _header = header;
        // The frame takes its own reference to the plane data, so the caller still owns and must
        // dispose the planeData it passed in.
        _planeData = (ISharedImage) planeData.CreateReferencedCopy();
    }


    /// <summary>
    /// Source id of the frame.
    /// </summary>
    public Guid SourceId { get; }


    /// <summary>
    /// Time of the frame.
    /// </summary>
    public DateTime TimeStamp { get; }


    /// <summary>
    /// Is key?
    /// </summary>
    public bool IsKeyFrame { get; }


    /// <summary>
    /// Encoding of the frame.
    /// </summary>
    public FrameEncodingFormats EncodingFormat { get; }


    /// <summary>
    /// Video stride.
    /// </summary>
    public int Stride => _header.Bitrate;


    public int Quality => _header.Quality;


    public DateTime ReceivedTime => _header.ReceivedTime;

    public bool HasDependencies => _header.DependenciesCount > 0;


    /// <summary>
    /// Pixel format of the frame.
    /// </summary>
    public McPixelFormats Format => _header.PixelFormat;


    public bool IsClosePoint => false;


    public double KirlianMin => 0;


    public double KirlianMax => 0;


    public int DependenciesCount => _header.DependenciesCount;


    public int Sequence => _header.Sequence;


    public VideoRequiredTypes RequiredTypes => _header.RequiredTypes;


    public VideoRequiredTypes OptionalTypes => _header.OptionalTypes;


    public int Bitrate => _header.Bitrate;


    /// <summary>
    /// Видео ширина.
    /// </summary>
    public int Width => _header.Width;


    /// <summary>
    /// Video height.
    /// </summary>
    public int Height => _header.Height;


    public bool IsSkipped => false;


    /// <summary>
    /// Fetches the image memory.
    /// </summary>
    public IUnsafeBytes GetPlaneData()
    {
        return _planeData.GetPlaneData();
    }


    public IFrameSnapshot CreateSnapshot()
    {
        return Clone();
    }


    /// <summary>
    /// Outputs the frame to the display.
    /// </summary>
    /// <param name="display"></param>
    /// <returns></returns>
    public bool Apply(IFrameDisplay display)
    {
        try
        {
            using (var sharedBytes = GetPlaneData())
            {
                // The plane view is released right after DisplayBytes returns, so the display must
                // copy the pixels before returning and must not keep the pointer.
                return display.DisplayBytes(TimeStamp, Width, Height, Stride, Format, sharedBytes.Ptr);
            }
        }
        catch (SharedMemoryAccessException)
        {
            // A closed or invalid shared memory region is reported as a failed display rather than
            // as an exception.
            return false;
        }
    }


    public IFrameSnapshot TryTransformFrame(CloneOptions options)
    {
        return options.TryTransformFrame(this);
    }


    /// <summary>
    /// IReferencedData implementation.
    /// </summary>
    public IReferencedData CreateReferencedCopy()
    {
        return Clone();
    }


    /// <summary>
    /// IReferencedData implementation.
    /// </summary>
    public void Dispose()
    {
        _planeData.Dispose();
    }


    public IVideoFrameInfo CloneFrameInfo()
    {
        return Clone();
    }


    /// <summary>
    /// Converts the data buffer to a .NET Framework format for further use.
    /// </summary>
    public unsafe Bitmap ToBitmap()
    {
        var imageSize = new Int32Size(Width, Height);
        var sourcePixelFormat = Format;
        var destinationSize = new Int32Size(Width, Height);
        // Bgr24 is widened to Bgra32 before building the bitmap; every other format is copied as
        // is.
        var destinationPixelFormat = sourcePixelFormat == McPixelFormats.Bgr24 ? McPixelFormats.Bgra32 : sourcePixelFormat;

        IUnsafeBytes sharedMemoryView = GetPlaneData();
        using (sharedMemoryView)
        {
            IntPtr sourcePtr;
            int sourceLength;
            int sourceStride;
            GCHandle pinnedHandle = new GCHandle();
            try
            {
                if (destinationPixelFormat == sourcePixelFormat)
                {
                    sourcePtr = sharedMemoryView.Ptr;
                    sourceLength = sharedMemoryView.Length;
                    sourceStride = Stride;
                }
                else
                {
                    // The buffer holds the converted image: the stride for the target bits per
                    // pixel times Height rows.
                    var data = new byte[BitMath.CalculateStride(Width, PixelFormatHelper.GetBitsPerPixel(destinationPixelFormat))*Height];
                    sourceLength = data.Length;
                    sourceStride = BitMath.CalculateStride(Width, PixelFormatHelper.GetBitsPerPixel(destinationPixelFormat));
                    // The array is pinned so the converter and MemoryCopy can write to it through
                    // a raw pointer; the finally block frees the pin.
                    pinnedHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
                    sourcePtr = pinnedHandle.AddrOfPinnedObject();

                    using (var converter = new PixelConverter(false))
                    {
                        converter.ConvertImage(sharedMemoryView.Ptr, imageSize, sourcePixelFormat,
                            sourcePtr, destinationSize, destinationPixelFormat);
                    }
                }
                
                // Copying to GDI+ bitmap
                var pixelFormat = PixelFormatHelper.ToPixelFormat(destinationPixelFormat);
                var bitmap = new Bitmap(imageSize.Width, imageSize.Height, pixelFormat);
                var bitmapData = bitmap.LockBits(new Rectangle(0, 0, imageSize.Width, imageSize.Height),
                    ImageLockMode.WriteOnly, pixelFormat);
                // Rows are copied one by one using the source stride and the stride of the locked
                // bitmap, each row limited to the shorter of the two.
                var rowBytes = Math.Min(sourceStride, bitmapData.Stride);
                for (int y = 0; y < imageSize.Height && (long) y*sourceStride + rowBytes <= sourceLength; y++)
                {
                    Buffer.MemoryCopy((byte*) sourcePtr + (long) y*sourceStride,
                        (byte*) bitmapData.Scan0 + (long) y*bitmapData.Stride, bitmapData.Stride, rowBytes);
                }
                bitmap.UnlockBits(bitmapData);
                return bitmap;
            }
            finally
            {
                if (pinnedHandle.IsAllocated)
                    pinnedHandle.Free();
            }
        }
    }


    public IDecodedFrameResult CloneResult()
    {
        return Clone();
    }


    private ReferencedFrame2 Clone()
    {
        // Each clone takes a new reference to the plane data, so every clone must be disposed
        // separately.
        return new ReferencedFrame2(_header, _planeData);
    }


    #region fields


    private readonly ISharedImage _planeData;
    private VideoFrameHeader _header;


    #endregion
}
