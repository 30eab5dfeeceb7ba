/*
 * Decodes JPEG frames through a native library via P/Invoke, passing one JpegDecodeState by
 * reference to every native call. The native state is created lazily on the first DecodeFrame and
 * freed by Release. Each decode pins the input and reads the header for the dimensions, then pins
 * DecodedBuffer and requests YUV h2v2 output. It then splits the result into planes. _lock
 * serializes decoding and release; after Release, DecodeFrame returns false. Failures are logged
 * and reported as false.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;

internal class NjpegFrameDecoder : JpegDecoderBase
{
    #region const

    private const sbyte NJPEG_HEADER_SIZE = 0;
    private const sbyte NJPEG_MIN_MESSAGE_SIZE = 0;
    private const double OutputScaleFactor = 1.0;
    private const string JpegLib = "jpeglib.dll";
    #endregion

    /// <summary>
    /// With sequential layout, field order and the reserved fields set the offsets the native side
    /// reads, so reordering or removing fields changes the layout passed to the library.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct JpegDecodeState
    {
        private int _reserve0;
        // Input
        public unsafe void* InputBuffer;     // адрес JPEG потока в памяти
        public int InputLength;              // размер JPEG потока в памяти
        // Output
        public unsafe void* OutputBuffer;    // адрес буфера для декодирования в памяти
        public int ImageWidth;
        public int ImageHeight;
        public JColorSpace InputColorSpace;
        public JColorSpace OutputColorSpace;
        // Options
        public double ScaleFactor;           // масштабирование декодированного изображения
        public sbyte SmoothingMode;
        public sbyte DitherMode;
        public int ScanlinesPerRead;
        public int OutputScanCount;
        private byte _reserve1;
        public unsafe int* ColorMap;
        public unsafe byte* ScratchBuffer;
    }

    #region fields

    /// <summary>
    /// Kept for the decoder's lifetime so the native state set up by JCreate persists between
    /// calls; its pointers are refreshed inside the fixed blocks of each decode.
    /// </summary>
    private JpegDecodeState _para;
    private bool _isInit;
    private bool _isDisposed;
    private readonly object _lock = new object();

    [DllImport(JpegLib, EntryPoint = "j_create")]
    private static extern int JCreate(ref JpegDecodeState p0);

    [DllImport(JpegLib, EntryPoint = "j_free")]
    private static extern int JFree(ref JpegDecodeState p0);

    [DllImport(JpegLib, EntryPoint = "j_header")]
    private static extern int JHeader(ref JpegDecodeState p0);

    [DllImport(JpegLib, EntryPoint = "j_output")]
    private static extern int JOutput(ref JpegDecodeState p0);

    #endregion

    public override unsafe bool DecodeFrame(IReferencedBytes buffer, ref byte[] planeY,
        ref byte[] planeU, ref int width, ref int height, ref int ipp_Width_y, ref int ipp_Height_y,
        ref int ipp_Width_u)
    {
        try
        {
            lock (_lock)
            {
                if (_isDisposed)
                {
                    return false;
                }

                if (!_isInit)
                {
                    // A negative return from creation is treated as failure, and _isInit stays
                    // false, so the next call tries again.
                    if (JCreate(ref _para) < 0)
                        throw new Exception("Ошибка создания декодера");
                    _isInit = true;
                }
                // Pins the caller's bytes starting at buffer.Offset for the native calls, with
                // buffer.Length as the input size.
                fixed (byte* tmpPtr = &buffer.Buffer[buffer.Offset])
                {
                    _para.InputBuffer = tmpPtr;
                    _para.InputLength = buffer.Length;
                    // The header call fills ImageWidth, ImageHeight and InputColorSpace, which the
                    // steps below read.
                    if (JHeader(ref _para) < 0)
                        throw new Exception("5BE496C1-07B4-479D-8D90-04787D6DCAB9");

                    ipp_Height_y = _para.ImageHeight;
                    ipp_Width_y = _para.ImageWidth;

                    // Runs with the header's dimensions and colour space before DecodedBuffer is
                    // pinned as the output target.
                    SetNjpegColorFormatParams(ipp_Width_y, ipp_Height_y, _para.InputColorSpace);
                    fixed (byte* toDecode2 = DecodedBuffer)
                    {
                        _para.OutputBuffer = toDecode2;
                        _para.OutputColorSpace = JColorSpace.JcsYuvh2V2;
                        _para.SmoothingMode = 0;
                        _para.DitherMode = 0;
                        _para.ScaleFactor = OutputScaleFactor;
                        _para.ColorMap = null;
                        // Unlike the other native calls, which fail only on a negative return, any
                        // non-zero result here counts as failure.
                        if (JOutput(ref _para) != 0)
                            throw new Exception("7EAA4DBC-5907-4B39-9A9C-9201F4892A31");
                    }
                    SplitYUV(DecodedBuffer, 0, ipp_Width_y, ipp_Height_y, out planeY, out planeU, out width, out height);
                    // h2v2 output means chroma is subsampled 2 × 2, which matches the YUV 4:2:0
                    // sampling recorded here.
                    IppFormat = Ipp_JPEG_SAMPLING.SamplingYUV420;
                }
            }
        }
        catch (Exception e)
        {
            DecoderLog.GetLogger("ErrorDecoder").LogInfoException(e,
                "Ошибка при полном декодировании кадра NJPEG");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Освобождаем ресурсы декодера
    /// </summary>
    public override void Release()
    {
        // Marks the decoder disposed before freeing, so a failing JFree is not retried; native
        // state is freed only if JCreate succeeded.
        try
        {
            lock (_lock)
            {
                if (_isDisposed)
                    return;
                _isDisposed = true;
                if (_isInit && JFree(ref _para) < 0)
                    throw new Exception("Ошибка освобождения декодера");
            }
        }
        catch (Exception e)
        {
            DecoderLog.GetLogger("ErrorDecoder").LogException(e, "ZB9DCB69-AZ09-454E-867E-4718C2B89775");
        }
    }
}
