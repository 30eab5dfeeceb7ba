/*
 * Wraps a native decoding library through P/Invoke and builds BGR24 frame objects on top of a
 * decoding framework. The interop classes pin managed arrays with fixed and pass raw pointers to
 * native resize, colour conversion and MPEG-4 decoder entry points. DecodedFrameBase holds the
 * decoded buffer and its stored dimensions, exposes them only while HasDecodedData is true, and
 * packs them into ImageData. BmpFrame is built from a file, a Bitmap, a cropped or scaled region
 * of another frame, or ImageData. Its constructor registers decoder delegates and sessions against
 * two static DecodingRoute objects; decoding either downscales the raw pixels or, through
 * PrepareForDisplay, adopts them unchanged.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Gardalor;
using QuabeTec;
using Int32Rect = System.Windows.Int32Rect;

public static class Mpeg4DecoderInterop
{
    /// <summary>
    /// The P/Invoke loader resolves this library name when the first of these methods is called, so
    /// a missing library shows up then rather than at type load.
    /// </summary>
    private const string DLL_NAME = "ippMpeg4Decoder";
    /// <summary>
    /// Cdecl must match the native export; on x86 a mismatched convention leaves the stack
    /// unbalanced after every call.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe int Resize(byte* src, int srcWidth, int srcHeight, int srcStride, byte* dst, int dstWidth, int dstHeight, int dstStride, int bpp);
    /// <summary>
    /// Receives the stream header bytes and writes six native handles through the pointer
    /// arguments; FreeMpeg4Decoder takes the same six handle pointers.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe int InitilizeMpeg4Decoder(byte* data, uint size, IntPtr* inputData, IntPtr* dataSize, IntPtr* inputDataOut, IntPtr* dataSizeOut, IntPtr* decoder, IntPtr* decoderBuffer);
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe void FreeMpeg4Decoder(IntPtr* inputData, IntPtr* dataSize, IntPtr* inputDataOut, IntPtr* dataSizeOut, IntPtr* decoder, IntPtr* decoderBuffer);
    /// <summary>
    /// Takes five of the six handles, all except decoderBuffer, and reports its results through the
    /// byte**, uint*, short* and byte* output pointers instead of the return value.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe int DecodeFrame(byte* frame, uint frameSize, IntPtr* inputData, IntPtr* dataSize, IntPtr* inputDataOut, IntPtr* dataSizeOut, IntPtr* decoder, byte** data, uint* planeStride, int isNextField, short* timeStamp, byte* isIFrame, byte* isNextIFrame, byte* picStruct);
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe int GetFrameWidth(IntPtr* decoder);
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe int GetFrameHeight(IntPtr* decoder);
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe int GetRenderWidth(IntPtr* decoder);
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe int GetRenderHeight(IntPtr* decoder);
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe QuabeTec.PlatformInvoke.IppColorFormat GetRenderColorFormat(IntPtr* decoder);
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe int GetRenderBytesPerPixel(IntPtr* decoder);
    /// <summary>
    /// Unlike the Get* queries, this call also needs the decoderBuffer handle alongside the decoder
    /// handle.
    /// </summary>
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe int SetRenderFormat(IntPtr* decoder, IntPtr* decoderBuffer, int renderWidth, int renderHeight, QuabeTec.PlatformInvoke.IppColorFormat renderColorFormat);
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe int YCbCr420_To_BGR(byte* src, int srcWidth, int srcHeight, byte* dst);
    /// <summary>
    /// Pins the first element of each array, so both arrays must be non-empty; an empty array
    /// throws IndexOutOfRangeException before the native call is reached.
    /// </summary>
    public static unsafe int Resize(byte[] src, int srcWidth, int srcHeight, int srcStride, byte[] dst, int dstWidth, int dstHeight, int dstStride, int bpp)
    {
        fixed (byte* pSrc = &src[0], pDst = &dst[0])
        {
            return Resize(pSrc, srcWidth, srcHeight, srcStride, pDst, dstWidth, dstHeight, dstStride, bpp);
        }
    }
    /// <summary>
    /// Returns the native result code, or -1 when a managed exception is logged. Fixed on a null or
    /// empty array yields a null pointer instead of throwing, so those inputs reach the native
    /// code.
    /// </summary>
    public static unsafe int ConvertYCbCr420ToBgr(byte[] src, int srcWidth, int srcHeight, byte[] dst)
    {
        int result = -1;
        try
        {
            fixed (byte* pSrc = src, pDst = dst)
            {
                result = YCbCr420_To_BGR(pSrc, srcWidth, srcHeight, pDst);
            }
        }
        catch (Exception ex)
        {
            ErrorLog.Error(ex, "Ошибка при преобразовации цвета из YCbCr420 в BGR24");
            return -1;
        }
        return result;
    }
}
/// <summary>
/// Binds the same native YCbCr420_To_BGR export from the same library as Mpeg4DecoderInterop and
/// wraps it the same way.
/// </summary>
public static class Ndi420ToBgr
{
    private const string DLL_NAME = "ippMpeg4Decoder";
    [DllImport(DLL_NAME, CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe int YCbCr420_To_BGR(byte* src, int srcWidth, int srcHeight, byte* dst);
    /// <summary>
    /// Returns the native code on success; a managed exception is logged and becomes -1, the same
    /// value as the initial result.
    /// </summary>
    public static unsafe int ConvertYCbCr420ToBgr(byte[] src, int srcWidth, int srcHeight, byte[] dst)
    {
        int result = -1;
        try
        {
            fixed (byte* pSrc = src, pDst = dst)
            {
                result = YCbCr420_To_BGR(pSrc, srcWidth, srcHeight, pDst);
            }
        }
        catch (Exception ex)
        {
            ErrorLog.Error(ex, "Ошибка при преобразовации цвета из YCbCr420 в BGR24");
            return -1;
        }
        return result;
    }
}
/// <summary>
/// Базовый класс для декодированных кадров.
/// </summary>
public abstract class DecodedFrameBase : BitmapFrameBase
{
    /// <summary>
    /// Необходимые типы видео источника.
    /// </summary>
    public VideoRequiredTypes SourceRequiredTypes;
    /// <summary>
    /// Необходимые типы видео после декодирования.
    /// </summary>
    public VideoRequiredTypes DecodedRequiredTypes;
    /// <summary>
    /// Декодированные данные.
    /// </summary>
    protected byte[] DecodedData;
    /// <summary>
    /// Ширина отрисовки.
    /// </summary>
    protected int ByteWidth;
    /// <summary>
    /// Высота отрисовки.
    /// </summary>
    protected int ByteHeight;
    /// <summary>
    /// Gates GetDecodedData, StoredWidth and StoredHeight, which return null or 0 while this is
    /// false.
    /// </summary>
    public abstract bool HasDecodedData { get; }
    public abstract bool IsPartlyDecoded();
    /// <summary>
    /// Возвращает копию декодированных данных.
    /// </summary>
    public abstract byte[] CopyDecodedData();
    public abstract byte[] GetRenderedData();
    /// <summary>
    /// Returns the stored array itself rather than a copy, so a caller that writes into it changes
    /// the frame's data; CopyDecodedData is the copying variant.
    /// </summary>
    public byte[] GetDecodedData()
    {
        if (HasDecodedData)
            return DecodedData;
        else
            return null;
    }
    /// <summary>
    /// Replaces the reference only; GetDecodedData still returns null until HasDecodedData becomes
    /// true.
    /// </summary>
    protected void SetDecodedData(byte[] oData)
    {
        DecodedData = oData;
    }
    public int StoredWidth
    {
        get
        {
            if (HasDecodedData)
                return ByteWidth;
            else
                return 0;
        }
    }
    public int StoredHeight
    {
        get
        {
            if (HasDecodedData)
                return ByteHeight;
            else
                return 0;
        }
    }
    /// <summary>
    /// Starts as FrameSize.Empty; nothing in this class assigns it afterwards.
    /// </summary>
    public FrameSize ColorMode = FrameSize.Empty;
    /// <summary>
    /// Базовый конструктор
    /// </summary>
    /// <param name="oData">Сырые данные кадра.</param>
    public DecodedFrameBase(IReferencedBytes oData)
        : base(oData)
    {
    }
    /// <summary>
    /// With fOnlyRenderSize the image uses the stored dimensions and decoded buffer, which are 0x0
    /// and null when not decoded; otherwise it uses the full Width and Height with
    /// CurrentDecodedData. Stride is always recomputed for 24 bits per pixel from the chosen width.
    /// </summary>
    public ImageData CreateImageData(bool fOnlyRenderSize)
    {
        ImageData oImageData = new();
        // Если это обоценный кадр
        if (fOnlyRenderSize)
        {
            // Картинка имеет размеры области отрисовки
            oImageData.Size = new Size(StoredWidth, StoredHeight);
            // Данные имеют декодированные данные
            oImageData.Data = (byte[])GetDecodedData();
        }
        else // Если это полный кадр
        {
            // Картинка имеет размеры изображения
            oImageData.Size = new Size(Width, Height);
            // Данные имеют данные изображения
            oImageData.Data = (byte[])CurrentDecodedData;
        }
        // В зависимости от размера доступных данных, корректируем выравнивание строки
        oImageData.Stride = StrideCalculator.CalculateStride(oImageData.Size.Width, 24);
        // Временная метка всегда берется с шапки кадра
        oImageData.Timestamp = TimeStamp;
        oImageData.BitPerPixel = 24;
        return oImageData;
    }
    /// <summary>
    /// Инициализирует буфер BGR в соответствии с размерами области прорисовки.
    /// При этом заново инициализированные байты это сплошной черный цвет.
    /// </summary>
    protected void ResizeDataBuffer()
    {
        // Worked example: ByteWidth 80 and ByteHeight 60 give CalculateStride(80, 24) * 60 bytes,
        // with each row padded as StrideCalculator computes.
        int iColorDataLength = StrideCalculator.CalculateStride(ByteWidth, 24) * ByteHeight;
        // Reallocates only when the required length differs, so repeated calls with unchanged
        // dimensions keep the existing pixels.
        if (bgrBytes == null || bgrBytes.Length != iColorDataLength)
        {
            bgrBytes = new byte[iColorDataLength];
            // The object cast makes this a reference null check that bypasses any overloaded == on
            // the buffer's type.
            if ((object)BuffBgr != null)
            {
                BuffBgr.UpdateBuffer(BgrBufferIndex, bgrBytes);
            }
        }
    }
}
/// <summary>
/// Holds PartlyDecodingOnly, the decoding key BmpFrame uses for its routes, sessions and
/// decoded-state checks.
/// </summary>
internal class DecodingModes : DecodingBase
{
    public DecodingModes()
    {
    }
    public static DecodingSystem.FrameDecodings PartlyDecodingOnly = DecodingSystem.FrameDecodings.Partly;
}
public class BmpFrame : DecodedFrameBase
{
    /// <summary>
    /// Decodes BaseDecoding and lists PartlyDecodingOnly as both its primary and secondary
    /// decoding; it is registered with oGetDecodedBmp.
    /// </summary>
    private static DecodingRoute _oGlobalSettingsPartially;
    /// <summary>
    /// Decodes PartlyDecodingOnly with empty primary and secondary lists; it is registered with
    /// oGetDecodedPartialBmp, which runs the same work as oGetDecodedBmp.
    /// </summary>
    private static DecodingRoute _oGlobalSettingsFully;
    /// <summary>
    /// One shared instance serves as the session object for both decodings of every BmpFrame.
    /// </summary>
    private static readonly NullAudioDecoder _oNullDecoder;

    //==============================================================================================================

    static BmpFrame()
    {
        _oNullDecoder = new NullAudioDecoder();
        _oGlobalSettingsPartially = new DecodingRoute(DecodingBase.BaseDecoding,
           new DecodingSystem.FrameDecodings[]{
                DecodingModes.PartlyDecodingOnly
            },
           new DecodingSystem.FrameDecodings[]{
                DecodingModes.PartlyDecodingOnly
            }
        );
        _oGlobalSettingsFully = new DecodingRoute(DecodingModes.PartlyDecodingOnly,
            new DecodingSystem.FrameDecodings[0],
            new DecodingSystem.FrameDecodings[0]
        );
    }

    //==============================================================================================================
    private int m_iWidthDecoded = 0;
    private int m_iHeightDecoded = 0;

    private byte[] pBitsOut;

    /// <summary>
    /// iWidth and iHeight are the pixel dimensions of the raw data, which the decode step needs
    /// because the raw bytes carry no header.
    /// </summary>
    public BmpFrame(IReferencedBytes oData, int iWidth, int iHeight)
        : base(oData)
    {
        // Инициализация используемых при декодировании делегатов и сессий
        RegisterDecoder(_oGlobalSettingsPartially, new DecoderPredicate(oGetDecodedBmp));
        RegisterDecoder(_oGlobalSettingsFully, new DecoderPredicate(oGetDecodedPartialBmp));
        RegisterDecoderSession(DecodingBase.BaseDecoding, _oNullDecoder);
        RegisterDecoderSession(DecodingModes.PartlyDecodingOnly, _oNullDecoder);
        this.m_iWidthDecoded = iWidth;
        this.m_iHeightDecoded = iHeight;

    }

    public static BmpFrame FromFile(string sFileName)
    {
        // The Bitmap opened from the file is disposed once its pixels are copied, which closes the
        // file.
        using (Bitmap bmp = new Bitmap(sFileName))
        {
            return FromBitmap(bmp);
        }
    }

    /// <summary>
    /// LockBits with Format24bppRgb delivers the pixels as 24 bits per pixel whatever the bitmap's
    /// own format, and length covers every row including its padding.
    /// </summary>
    public static BmpFrame FromBitmap(Bitmap bmp)
    {
        Rectangle rect = new(0, 0, bmp.Width, bmp.Height);
        System.Drawing.Imaging.BitmapData oData = bmp.LockBits(rect,
            System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
        int length = bmp.Height * oData.Stride;

        var buffer = new ReusableArray<byte>(new byte[length]);
        // The pixels are copied into a managed buffer so the frame no longer depends on the Bitmap
        // after UnlockBits.
        System.Runtime.InteropServices.Marshal.Copy(oData.Scan0, buffer.Data, buffer.Offset, length);

        bmp.UnlockBits(oData);
        return new BmpFrame(new PinnedBytesSource(buffer), rect.Width, rect.Height);
    }

    /// <summary>
    /// Copies a rectangle row by row at the source frame's own pixel format. The rectangle must lie
    /// inside the frame because no bounds are checked; a null decoded buffer throws
    /// ArgumentException.
    /// </summary>
    public static BmpFrame FromFrameRegion(BaseFrame oBaseFrame, Int32Rect oCropRect)
    {
        byte[]? pData = oBaseFrame.GetDecodedData();
        if (pData == null)
        {
            throw new ArgumentException("baseFrame.DecodedData is null");
        }
        IFrameBuffer oFrameBuffer = (IFrameBuffer)oBaseFrame;
        var cropRectStuff = StrideCalculator.CreateLayout(oCropRect.Width, oCropRect.Height,
            PixelFormatInfo.GetBitsPerPixel(oFrameBuffer.GetPixelFormat()));
        int iStrideOut = cropRectStuff.Stride;
        byte[] pBitsOut = cropRectStuff.Data;

        int iBytesPerPixelInFrame = PixelFormatInfo.GetBitsPerPixel(oFrameBuffer.GetPixelFormat()) / 8;


        // Byte offset of the rectangle's top-left pixel. Example: plane stride 3840, 3 bytes per
        // pixel, X = 10, Y = 5 gives 5 * 3840 + 10 * 3 = 19230.
        int stride = oCropRect.Y * oFrameBuffer.GetPlaneStride() + oCropRect.X * iBytesPerPixelInFrame;
        int copyDestinationIndex = 0;
        int iCopyLength = oCropRect.Width * iBytesPerPixelInFrame;
        // Each pass copies Width * bytes-per-pixel bytes; the source advances by the frame's plane
        // stride and the destination by the padded output stride.
        for (int i = 0; i < oCropRect.Height; i++)
        {
            Buffer.BlockCopy(pData, stride, pBitsOut, copyDestinationIndex, iCopyLength);
            stride += oFrameBuffer.GetPlaneStride();
            copyDestinationIndex += iStrideOut;
        }
        return new BmpFrame(ReferencedBytesConverter.FromArray(pBitsOut), oCropRect.Width, oCropRect.Height);
    }

    /// <summary>
    /// Like FromFrameRegion, but BitmapScaler resamples the rectangle with linear interpolation
    /// into a buffer of oScaleSize; a false result from the scaler throws ScaleBitmapException.
    /// </summary>
    public static BmpFrame FromFrameRegionScaled(BaseFrame oBaseFrame, Int32Rect oCropRect, Size oScaleSize)
    {
        byte[]? pData = oBaseFrame.GetDecodedData();
        if (pData == null)
        {
            throw new ArgumentException("baseFrame.DecodedData is null");
        }

        IFrameBuffer oFrameBuffer = (IFrameBuffer)oBaseFrame;
        var cropRectStuff = StrideCalculator.CreateLayout(oScaleSize.Width, oScaleSize.Height,
            PixelFormatInfo.GetBitsPerPixel(oFrameBuffer.GetPixelFormat()));

        int iStrideOut = cropRectStuff.Stride;
        byte[] pBitsOut = cropRectStuff.Data;

        int iBytesPerPixelInFrame = PixelFormatInfo.GetBitsPerPixel(oFrameBuffer.GetPixelFormat()) / 8;


        // Offset of the crop's first pixel in the source, computed as in FromFrameRegion and
        // passed to the scaler as its starting index.
        int inputStride = oCropRect.Y * oFrameBuffer.GetPlaneStride() + oCropRect.X * iBytesPerPixelInFrame;

        if (!BitmapScaler.Resize(pData, pBitsOut, inputStride, oCropRect.Width, oCropRect.Height,
            iBytesPerPixelInFrame, oFrameBuffer.GetPlaneStride(), oScaleSize.Width, oScaleSize.Height, iStrideOut,
            IppScaleQuality.IppLinear))
        {
            throw new Gardalor.PlatformInvoke.ScaleBitmapException();
        }

        return new BmpFrame(ReferencedBytesConverter.FromArray(pBitsOut), oScaleSize.Width, oScaleSize.Height);
    }

    public override FrameTypes FrameType => FrameTypes.Bmp;

    public override FrameEncodingFormats EncodingFormat => FrameEncodingFormats.Bgr24;

    public override bool HasDecodedData
    {
        get
        {
            return IsDecodedIn(DecodingModes.PartlyDecodingOnly);
        }
    }

    /// <summary>
    /// Calls TryDecode instead of only checking state, so asking can run the registered decoder.
    /// </summary>
    public override bool IsPartlyDecoded()
    {
        return TryDecode(DecodingModes.PartlyDecodingOnly);
    }

    /// <summary>
    /// Returns null before any decode; otherwise hands pBitsOut with the stored dimensions to
    /// ColorConverter.CopyAsDataBuffer.
    /// </summary>
    public override byte[]? GetRenderedData()
    {
        if (pBitsOut == null)
        {
            return null;
        }
        return ColorConverter.CopyAsDataBuffer(pBitsOut, ByteWidth, ByteHeight);
    }

    /// <summary>
    /// Clones the whole pBitsOut array, including any row padding.
    /// </summary>
    public override byte[]? CopyDecodedData()
    {
        byte[] pBitsClone = new byte[pBitsOut.Length];
        Buffer.BlockCopy(pBitsOut, 0, pBitsClone, 0, pBitsOut.Length);
        return pBitsClone;

    }

    /// <summary>
    /// Downscales the raw BGR24 pixels to one eighth in each dimension. Example: 640x480 becomes
    /// 80x60, read with source stride CalculateStride(640, 24) and written at the padded stride of
    /// an 80-pixel row. Any exception is logged and returns false, leaving the frame undecoded.
    /// </summary>
    private bool oGetDecodedBmp(DecoderSession oSession)
    {
        try
        {
            decodedData = ReferencedBytesConverter.ToData(undecodedBytes);
            FrameSize oResultSize = new(m_iWidthDecoded, m_iHeightDecoded);
            // Frame and render sizes both stay at the full source dimensions; only ByteWidth and
            // ByteHeight take the reduced size.
            InitializeFromFrames(oResultSize, McPixelFormats.Bgr24, oResultSize);
            ByteWidth = m_iWidthDecoded / 8;
            ByteHeight = m_iHeightDecoded / 8;

            pBitsOut = new byte[3 * ByteWidth * ByteHeight];

            byte[]? b = decodedData as byte[];

            // Создаем пустой массив
            var stuff = StrideCalculator.CreateLayout(ByteWidth, ByteHeight, 24);
            pBitsOut = stuff.Data;
            int iStrideOut = stuff.Stride;
            if (!BitmapScaler.Resize(b, pBitsOut, 0, m_iWidthDecoded, m_iHeightDecoded, 3,
                StrideCalculator.CalculateStride(m_iWidthDecoded, 24), ByteWidth,
                ByteHeight, iStrideOut, IppScaleQuality.IppLinear))
            {
                throw new Gardalor.PlatformInvoke.ScaleBitmapException();
            }
            SetDecodedData(pBitsOut);
            // The decoded frame keeps the source's required types with the Jpeg_Image flag
            // cleared.
            DecodedRequiredTypes = SourceRequiredTypes & ~VideoRequiredTypes.Jpeg_Image;
        }
        catch (Exception ex)
        {
            ErrorLog.Error(ex, "Ошибка при декодировании кадра BMP");
            return false;
        }
        return true;
    }

    private bool oGetDecodedPartialBmp(DecoderSession oSession)
    {
        return oGetDecodedBmp(oSession);
    }

    /// <summary>
    /// Adopts the raw bytes as the decoded buffer at full size instead of downscaling, so ByteWidth
    /// and ByteHeight equal the frame size here.
    /// </summary>
    public void PrepareForDisplay()
    {
        decodedData = ReferencedBytesConverter.ToData(undecodedBytes);
        pBitsOut = decodedData as byte[];
        SetDecodedData(pBitsOut);
        FrameSize oResultSize = new(m_iWidthDecoded, m_iHeightDecoded);
        InitializeFromFrames(oResultSize, McPixelFormats.Bgr24, oResultSize);
        ByteWidth = m_iWidthDecoded;
        ByteHeight = m_iHeightDecoded;
        // The decoded flags for both decodings are set directly rather than by running either
        // registered decoder.
        decoderStates[(byte)DecodingBase.BaseDecoding].IsDecoded = true;
        decoderStates[(byte)DecodingModes.PartlyDecodingOnly].IsDecoded = true;
    }

    /// <summary>
    /// Calls PrepareForDisplay right after construction, so the returned frame's data keeps the
    /// ImageData dimensions.
    /// </summary>
    public static BmpFrame FromImageData(ImageData oImageData)
    {
        BmpFrame frame = new(ReferencedBytesConverter.FromArray(oImageData.Data), oImageData.Size.Width, oImageData.Size.Height);
        frame.PrepareForDisplay();
        return frame;
    }

    protected override void ReleaseBuffers()
    {
        base.ReleaseBuffers();
        // The references are cleared after the base release so the decoded array can be collected.
        DecodedData = null;
        pBitsOut = null;
    }
}

public class DecodingBase
{
    public static DecodingSystem.FrameDecodings BaseDecoding;
    protected DecodingBase()
    {
    }
}
/// <summary>
/// Groups one decoding key with its primary and secondary decoding lists; the constructor stores
/// the arrays by reference without validation.
/// </summary>
public class DecodingRoute
{
    public DecodingSystem.FrameDecodings Decoding;
    public DecodingSystem.FrameDecodings[] PrimaryDecodings;
    public DecodingSystem.FrameDecodings[] SecondaryDecodings;
    public DecodingRoute(DecodingSystem.FrameDecodings decoding, DecodingSystem.FrameDecodings[] primaryDecodings, DecodingSystem.FrameDecodings[] secondaryDecodings)
    {
        Decoding = decoding;
        PrimaryDecodings = primaryDecodings;
        SecondaryDecodings = secondaryDecodings;
    }
}
