/*
 * Decodes JPEG frames through a native library and also offers static helpers that turn planar
 * YCbCr or gray pictures into BGR and scale pictures. DecodeFrame creates the native state on
 * first use, reads the header to learn the size, sizes the inherited decode buffer, has the
 * library write into it, then passes that buffer to DecodeWithResize to fill the caller's outputs.
 * One JpegDecompressState is reused for every frame, guarded by _sync together with the close
 * flag. The BGR helpers pin managed arrays and hand plane pointers to ConvertFrame, while ScaleBi
 * copies through managed arrays around IppScaler.Resize.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;

/// <summary>
/// Decodes one JPEG frame at a time through the native library into a YUV 4:2:0 buffer. All calls
/// are serialized on _sync, and once ReleaseDecoder has run every DecodeFrame returns false.
/// </summary>
internal class JpegNativeDecoder : JpegDecoderBase
{
    private const sbyte DefaultDctMethod = 0;
    private const sbyte DefaultDitherMode = 0;
    private const double DefaultScale = 1.0;
    private const string LibraryName = "jpeglib.dll";

    private readonly object _sync = new object();

    /// <summary>
    /// Reused across frames and passed by reference to every native call, so it is only touched
    /// under _sync.
    /// </summary>
    private JpegDecompressState _jpegDecodeInfo;
    private bool _isInit;
    private bool _isClosed;

    public override unsafe bool DecodeFrame(IReferencedBytes jpegFrame, ref byte[] jpegY,
        ref byte[] uvInterleavedBuffer,
        ref Ipp_JPEG_SAMPLING jpegSampling, ref int jpegChan, ref int jpegOffsetY, ref int jpegOffsetUv,
        ref int jpegWidth, ref int jpegHeight, ref int jpegPitch)
    {
        try
        {
            lock (_sync)
            {
                if (_isClosed)
                    return false;

                if (!_isInit)
                {
                    // Runs once per instance; a negative result throws before _isInit is set, so
                    // the next call tries to create it again.
                    if (j_create(ref _jpegDecodeInfo) < 0)
                    {
                        throw new Exception("Ошибка создания декодера");
                    }

                    _isInit = true;
                }

                // Pins the caller's array at Offset for the native calls; an Offset outside Buffer
                // throws IndexOutOfRangeException, which the catch turns into a false result.
                fixed (byte* curFrame = &jpegFrame.Buffer[jpegFrame.Offset])
                {
                    _jpegDecodeInfo.InputBufferPointer = curFrame;
                    _jpegDecodeInfo.InputBufferSize = jpegFrame.Length;
                    // A negative result means the header could not be read; on success the library
                    // has filled ImageWidth and ImageHeight used below.
                    if (j_header(ref _jpegDecodeInfo) < 0)
                    {
                        throw new Exception("5BE496C1-07B4-479D-8D90-04787D6DCAB9");
                    }

                    int w = _jpegDecodeInfo.ImageWidth;
                    int h = _jpegDecodeInfo.ImageHeight;

                    jpegWidth = w;
                    jpegHeight = h;

                    // Runs after j_header because the output size is known only once the header
                    // gives width and height; the output is always YUV 4:2:0.
                    EnsureBufferSize(w, h, JColorSpace.JcsYuvh2V2);

                    // Pinned only while j_output writes; the pointer left in the state is not used
                    // after this block.
                    fixed (byte* dstuv = decodeBuffer)
                    {
                        _jpegDecodeInfo.OutputBufferPointer = dstuv;

                        _jpegDecodeInfo.OutputColorSpace = JColorSpace.JcsYuvh2V2;
                        _jpegDecodeInfo.DctMethod = DefaultDctMethod;
                        _jpegDecodeInfo.DitherMode = DefaultDitherMode;
                        _jpegDecodeInfo.Scale = DefaultScale;
                        _jpegDecodeInfo.QuantTable = null;

                        // Here any non-zero result counts as failure, unlike the negative checks
                        // on the other native calls.
                        if (j_output(ref _jpegDecodeInfo) != 0)
                        {
                            throw new Exception("7EAA4DBC-5907-4B39-9A9C-9201F4892A31");
                        }
                    }

                    // Reads the decoded picture from the start of decodeBuffer and produces the Y
                    // array, the interleaved UV array and their offsets.
                    DecodeWithResize(decodeBuffer, 0, w, h, out jpegY, out uvInterleavedBuffer, out jpegOffsetY, out jpegOffsetUv);


                    jpegChan = 3;
                    jpegSampling = Ipp_JPEG_SAMPLING.Ycbcr420;
                }    
            }
            
        }
        catch (Exception e)
        {
            // Every failure, including the native ones thrown above, is logged at info level and
            // reported only as false; the out values may already be partly set.
            ErrorLogger.GetLogger("ErrorDecoder").LogInfoException(e,
                "Ошибка при полном декодировании кадра NJPEG");
            return false;
        }
        return true;
    }

    public override void ReleaseDecoder()
    {
        try
        {
            lock (_sync)
            {
                if (_isClosed)
                    return;

                // Set before j_free, so even if freeing fails and throws, later DecodeFrame calls
                // return false and a second release does nothing.
                _isClosed = true;

                if (_isInit)
                {
                    if (j_free(ref _jpegDecodeInfo) < 0)
                    {
                        throw new Exception("Ошибка освобождения декодера");
                    }
                }   
            }
        }
        catch (Exception e)
        {
            // The error is logged and swallowed, so callers never see a failed release.
            ErrorLogger.GetLogger("ErrorDecoder").LogException(e, "ZB9DCB69-AZ09-454E-867E-4718C2B89775");
        }
    }

    #region JPEG import

    [DllImport(LibraryName)]
    private static extern int j_create(ref JpegDecompressState jpeg);

    [DllImport(LibraryName)]
    private static extern int j_free(ref JpegDecompressState jpeg);

    [DllImport(LibraryName)]
    private static extern int j_header(ref JpegDecompressState jpeg);

    [DllImport(LibraryName)]
    private static extern int j_output(ref JpegDecompressState jpeg);

    /// <summary>
    /// Converts (and scales) a picture given by its planes and row lengths from one libav pixel format into
    /// another; 0 on success.
    /// </summary>
    [DllImport(LibraryName)]
    internal static extern int ConvertFrame(IntPtr[] planes, int[] strides, int format, int width, int height,
        IntPtr[] outputPlanes, int[] outputStrides, int outputFormat, int outputWidth, int outputHeight);

    // libav's numbers of the planar full-range (JPEG) formats and of 24-bit B, G, R.
    private const int Yuvj420P = 12, Yuvj422P = 13, Yuvj444P = 14, Gray8 = 8, Bgr24 = 3;

    /// <summary>
    /// Scales a picture of whole-byte pixels from one unmanaged buffer into another (bilinear where the quality
    /// asks for it, else nearest pixel), through IppScaler.
    /// </summary>
    internal static unsafe void ScaleBi(byte** source, byte** destination, int sourceWidth, int sourceHeight, int bytesPerPixel,
        int sourceStride, int destinationWidth, int destinationHeight, int destinationStride, IppScaleQuality quality)
    {
        // Only the first plane pointer is read. Example: 640x480 at three bytes per pixel with
        // stride 1920 copies 921600 bytes in and, for the same target size, 921600 bytes out.
        var sourceBytes = new byte[sourceHeight * sourceStride];
        var destinationBytes = new byte[destinationHeight * destinationStride];
        Marshal.Copy((IntPtr)(*source), sourceBytes, 0, sourceBytes.Length);
        Gardalor.Tools.Jpeg.IppScaler.Resize(sourceBytes, destinationBytes, 0, sourceWidth, sourceHeight, bytesPerPixel, sourceStride,
            destinationWidth, destinationHeight, destinationStride, quality);
        Marshal.Copy(destinationBytes, 0, (IntPtr)(*destination), destinationBytes.Length);
    }

    internal static int ConvertYCbCr420ToBgr(byte[] source, int width, int height, byte[] output)
    {
        // Cb and Cr are each a quarter of the luma size. Example: 640x480 gives two 320x240 planes
        // of 76800 bytes, starting at byte 307200 and byte 384000.
        return ConvertPlanarToBgr(source, Yuvj420P, width / 2, height / 2, width, height, output);
    }

    internal static int ConvertYCbCr422ToBgr(byte[] source, int width, int height, byte[] output)
    {
        // Chroma keeps full height and halves width, so 640x480 gives two 320x480 planes.
        return ConvertPlanarToBgr(source, Yuvj422P, width / 2, height, width, height, output);
    }

    internal static int ConvertYCbCr444ToBgr(byte[] source, int width, int height, byte[] output)
    {
        return ConvertPlanarToBgr(source, Yuvj444P, width, height, width, height, output);
    }

    internal static int ConvertGrayToBgr(byte[] source, int width, int height, byte[] output)
    {
        // A chroma width of zero makes ConvertPlanarToBgr pass only the luma plane, leaving the
        // other plane pointers zero.
        return ConvertPlanarToBgr(source, Gray8, 0, 0, width, height, output);
    }

    /// <summary>
    /// Planes one after another (Y, then Cb and Cr of chromaWidth x chromaHeight) to B, G, R rows of the
    /// output, each padded to whole 32-bit words.
    /// </summary>
    private static int ConvertPlanarToBgr(byte[] source, int format, int chromaWidth, int chromaHeight, int width, int height, byte[] output)
    {
        // Both arrays stay pinned until the finally block, so the native call can write through
        // their addresses without the collector moving them.
        var sourceHandle = GCHandle.Alloc(source, GCHandleType.Pinned);
        var outputHandle = GCHandle.Alloc(output, GCHandleType.Pinned);
        try
        {
            var luma = sourceHandle.AddrOfPinnedObject();
            // Eight entries are passed, with unused planes left as zero pointers and zero strides.
            var planes = new IntPtr[8];
            var strides = new int[8];
            planes[0] = luma;
            strides[0] = width;
            if (chromaWidth > 0)
            {
                planes[1] = IntPtr.Add(luma, width * height);
                // Assumes the planes are packed with no padding: Cr starts straight after Cb, and
                // both use chromaWidth as their row length.
                planes[2] = IntPtr.Add(planes[1], chromaWidth * chromaHeight);
                strides[1] = strides[2] = chromaWidth;
            }
            var outputPlanes = new IntPtr[8];
            var outputStrides = new int[8];
            outputPlanes[0] = outputHandle.AddrOfPinnedObject();
            outputStrides[0] = BitMath.CalculateStride(width, 24);
            // Same width and height on both sides, so the call only converts the format and does
            // not scale.
            return ConvertFrame(planes, strides, format, width, height, outputPlanes, outputStrides, Bgr24, width, height);
        }
        finally
        {
            sourceHandle.Free();
            outputHandle.Free();
        }
    }

    #endregion

    /// <summary>
    /// The native library reads and writes this struct by reference, so its field order and types,
    /// including the private fields, must match the native layout.
    /// </summary>
    public struct JpegDecompressState
    {
        int _struct_info_version;

        public unsafe void* InputBufferPointer;

        public int InputBufferSize;

        public unsafe void* OutputBufferPointer;

        public int ImageWidth;

        public int ImageHeight;

        public JColorSpace InputColorSpace;
        
        public JColorSpace OutputColorSpace;

        public double Scale;

        public sbyte DctMethod;

        public sbyte DitherMode;

        public int StripHeight;

        public int MarkerCount;

        byte m_reserved_bit_fields;

        public unsafe int *QuantTable;

        public unsafe byte* ExtraBufferPointer;
    }
}
