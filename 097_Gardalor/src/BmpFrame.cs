/*
 * Holds a frame of 24-bit pixel bytes and decodes it on demand for the decoding framework. Static
 * factories build frames from an image file, a locked Bitmap, a copied or scaled region of another
 * frame's decoded data, or ready ImageData. The constructor registers DecodeBmp and DecodeDefault
 * for two decoding rules, and both run one path: scale the source bytes into a new aligned buffer,
 * then set frame size, render size and output requirements. InitializeDecodedData instead adopts
 * the source bytes unscaled and marks both decodings done.
 */
using Gardalor;
using QuabeTec;
using QuabeTec.Decoders.Video.Common;
using QuabeTec.DecodingSystem;
using Gardalor.PlatformInvoke;
using System;
using System.Drawing.Imaging;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;

public class BmpFrame : FrameImageDecoder
{
    /// <summary>
    /// Rule for the BMP decoding, listing DefaultDecoding2 as both required and optional;
    /// DefaultFrameDecodings lists nothing.
    /// </summary>
    private static readonly FrameDecodingRule BmpFrameDecodings;
    private static readonly FrameDecodingRule DefaultFrameDecodings;
    private static readonly NullFrameDecoder NullDecoder;
    private readonly int _width;
    private readonly int _height;
    /// <summary>
    /// Decoded pixels and their dimensions; set by DecodeBmp or InitializeDecodedData, null before
    /// that and after ReleaseDecodedData.
    /// </summary>
    private byte[] _decodedData;
    private int _decodedWidth;
    private int _decodedHeight;

    static BmpFrame()
    {
        NullDecoder = new NullFrameDecoder();
        BmpFrameDecodings = new FrameDecodingRule(
            KnownFrameDecodings.BmpFrameDecoding,
            new[] { DecodingDefaults.DefaultDecoding2 },
            new[] { DecodingDefaults.DefaultDecoding2 }
        );
        DefaultFrameDecodings = new FrameDecodingRule(
            DecodingDefaults.DefaultDecoding2,
            new FrameDecodings[0],
            new FrameDecodings[0]
        );
    }

    /// <summary>
    /// Only registers callbacks and inputs; width and height are the source pixel dimensions
    /// DecodeBmp later reads from.
    /// </summary>
    public BmpFrame(IReferencedBytes bytes, int width, int height) : base(bytes)
    {
        RegisterDecoding(BmpFrameDecodings, 
            new DecodeCallback(DecodeBmp));
        RegisterDecoding(DefaultFrameDecodings, 
            new DecodeCallback(DecodeDefault));
        SetInput(KnownFrameDecodings.BmpFrameDecoding, NullDecoder);
        SetInput(DecodingDefaults.DefaultDecoding2, NullDecoder);
        this._width = width;
        this._height = height;
    }

    public static BmpFrame CreateFromFile(string fileName)
    {
        using (var bitmap = new Bitmap(fileName))
        {
            return CreateFromBitmap(bitmap);
        }
    }

    public static BmpFrame CreateFromBitmap(Bitmap bmp)
    {
        Rectangle bitmapRectangle = new Rectangle(0, 0, bmp.Width, bmp.Height);
        // Format24bppRgb makes GDI+ deliver 3 bytes per pixel with rows padded to 4 bytes, so
        // Height * Stride covers whole rows, e.g. 101 px gives 303 bytes padded to 304.
        BitmapData bitmapData = bmp.LockBits(bitmapRectangle, ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
        int length = bmp.Height * bitmapData.Stride;
        var bytes = new ReusableArray<byte>(new byte[length]);
        Marshal.Copy(bitmapData.Scan0, bytes.Data, bytes.Offset, length);
        bmp.UnlockBits(bitmapData);
        return new BmpFrame(new ByteArrayReference(bytes), bitmapRectangle.Width, bitmapRectangle.Height);
    }

    public static BmpFrame CreateFromFrameRegion(BufferKey frame, Int32Rect rect)
    {
        var decodedData = frame.GetDecodedData();
        // The region is read from the frame's decoded buffer, so an undecoded frame is rejected.
        if (decodedData == null)
        {
            throw new ArgumentException("baseFrame.DecodedData is null");
        }
        var memAllocator = BitMath.CreatePixelBuffer(rect.Width, rect.Height, PixelFormatHelper.GetBitsPerPixel(((IVideoFrameInfo)frame).Format));
        var imSize = memAllocator.Stride;
        var destData = memAllocator.RgbBuffer;
        
        var channelCount = PixelFormatHelper.GetBitsPerPixel(((IVideoFrameInfo)frame).Format) / 8;
        // Byte offset of the region's top-left pixel, e.g. stride 3000, 24 bpp, X=10, Y=2 gives
        // 2*3000 + 10*3 = 6030.
        var ind = (rect.Y * ((IVideoFrameInfo)frame).Stride) + (rect.X * channelCount);
        var destInd = 0;
        var rectByteLineLength = rect.Width * channelCount;
        // Copies only the region's bytes per row, stepping the source by the frame stride and the
        // destination by its own stride; BlockCopy throws ArgumentException if a row runs past
        // either buffer.
        for (int y = 0; y < rect.Height; y++)
        {
            System.Buffer.BlockCopy(decodedData, ind, destData, destInd, rectByteLineLength);
            
            ind += ((IVideoFrameInfo)frame).Stride;
            destInd += imSize;
        }

        return new BmpFrame(ByteArrayFactory.Create(destData), rect.Width, rect.Height);
    }

    public static BmpFrame CreateFromFrameRegionScaled(BufferKey frame, Int32Rect rect, System.Drawing.Size newSize)
    {
        var decodedData = frame.GetDecodedData();
        if (decodedData == null)
        {
            throw new ArgumentException("baseFrame.DecodedData is null");
        }
        var memAllocator = BitMath.CreatePixelBuffer(newSize.Width, newSize.Height, PixelFormatHelper.GetBitsPerPixel(((IVideoFrameInfo)frame).Format));
        var imSize = memAllocator.Stride;
        var destData = memAllocator.RgbBuffer;

        var channelCount = PixelFormatHelper.GetBitsPerPixel(((IVideoFrameInfo)frame).Format) / 8;
        var ind = (rect.Y * ((IVideoFrameInfo)frame).Stride) + (rect.X * channelCount);
        // Scales the rect from the same start offset into newSize; a false result becomes
        // ScaleBitmapException.
        if (!ImageScaler.ScaleImage(decodedData, destData, ind, rect.Width, rect.Height, channelCount,
            ((IVideoFrameInfo)frame).Stride, newSize.Width, newSize.Height, imSize, IppScaleQuality.Linear))
        {
            throw new ScaleBitmapException();
        }

        return new BmpFrame(ByteArrayFactory.Create(destData), newSize.Width, newSize.Height);
    }

    public override FrameTypes FrameType
    {
        get { return FrameTypes.Full; }
    }

    public override FrameEncodingFormats EncodingFormat
    {
        get { return FrameEncodingFormats.BMP; }
    }

    /// <summary>
    /// Both members go through DefaultDecoding2, whose callback DecodeDefault forwards to
    /// DecodeBmp.
    /// </summary>
    public override bool IsAvailable
    {
        get { return CanDecode(DecodingDefaults.DefaultDecoding2); }
    }

    public override DecodeStatus DecodePartly()
    {
        return Decode(DecodingDefaults.DefaultDecoding2);
    }

    public override byte[] GetRawBytes()
    {
        if (_decodedData == null)
        {
            return null;
        }

        // After DecodeBmp these are the aligned dimensions, not _width and _height.
        return ByteSlicer.DeepCopy(_decodedData, _decodedWidth, _decodedHeight);
    }

    public override byte[] GetProcessedBytes()
    {
        // Copies the whole buffer, stride padding included; needs a prior decode or
        // InitializeDecodedData.
        var retArr = new byte[_decodedData.Length];
        System.Buffer.BlockCopy(_decodedData, 0, retArr, 0, _decodedData.Length);
        return retArr;
    }

    private DecodeStatus DecodeBmp(DecoderBase decoder)
    {
        try
        {
            acquiredItem = ByteArrayFactory.CreateFrom(SourceBytes);

            Int32Size selectedSize = new Int32Size(_width, _height);
            SetFrameSize(selectedSize, McPixelFormats.BGR709, selectedSize);

            // The image is scaled, not padded, to the size BitMath.AlignUp gives, so any
            // difference from _width x _height stretches the pixels.
            _decodedWidth = BitMath.AlignUp(_width, 8);
            _decodedHeight = BitMath.AlignUp(_height, 8);

            var srcData = acquiredItem as byte[];
            var allocator = BitMath.CreatePixelBuffer(_decodedWidth, _decodedHeight, 24);
            _decodedData = allocator.RgbBuffer;
            var pStep = allocator.Stride;
            // Source rows are read as 3 bytes per pixel with CalculateStride's stride; a source
            // that is not a byte[] takes the failed-scale path.
            if (srcData == null || !ImageScaler.ScaleImage(srcData, _decodedData, 0, _width, _height, 3, BitMath.CalculateStride(_width, 24), _decodedWidth,
                _decodedHeight, pStep, IppScaleQuality.Linear))
            {
                throw new ScaleBitmapException();
            }

            RenderWidth = _decodedWidth;
            RenderHeight = _decodedHeight;

            OutputRequirement = InputRequirement & ~VideoRequiredTypes.BmpDecoderInformationRequired;
        }
        catch (Exception e)
        {
            ErrorLogger.Log(e, "Ошибка при декодировании кадра BMP");
            return DecodeStatus.Fail;
        }

        return DecodeStatus.Success;
    }

    private DecodeStatus DecodeDefault(DecoderBase decoder)
    {
        return DecodeBmp(decoder);
    }

    public void InitializeDecodedData()
    {
        // Adopts the source bytes as decoded data with the original dimensions; _decodedData is
        // null if the source is not a byte[].
        acquiredItem = ByteArrayFactory.CreateFrom(SourceBytes);
        _decodedData = acquiredItem as byte[];
        _decodedWidth = _width;
        _decodedHeight = _height;

        Int32Size selectedSize = new Int32Size(_width, _height);
        SetFrameSize(selectedSize, McPixelFormats.BGR709, selectedSize);

        RenderWidth = _width;
        RenderHeight = _height;
        DecodingStates[(byte)KnownFrameDecodings.BmpFrameDecoding].IsDecoded = true;
        DecodingStates[(byte)DecodingDefaults.DefaultDecoding2].IsDecoded = true;
    }

    public static BmpFrame CreateFromImageData(ImageData imageData)
    {
        // InitializeDecodedData takes imageData.Data as the decoded pixels without scaling.
        var bmpFrame = new BmpFrame(ByteArrayFactory.Create(imageData.Data), imageData.Width, imageData.Height);
        bmpFrame.InitializeDecodedData();

        return bmpFrame;
    }

    protected override void ReleaseDecodedData()
    {
        // Clearing _decodedData makes GetRawBytes return null until decoded again.
        base.ReleaseDecodedData();
        _decodedData = null;
    }
}
