/*
 * Holds the geometry of a decoded frame and turns its decoded payload into a GDI+ Bitmap. A
 * derived decoder stores width, height, row stride, pixel format and a reference size through
 * SetFrameSize, and the getters expose these only once IsDecoded is true. ToBitmap returns
 * acquiredItem directly when it is already a Bitmap. Otherwise it copies its bytes into a new 24-
 * or 32-bit bitmap, first widening one-byte grey pixels to RGB.
 */
using Gardalor;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

public abstract class DecodedBitmapFrame : DecodableFrame
{
    private int _referenceWidth;
    private int _referenceHeight;
    private int _width;
    private int _height;
    private int _stride;
    private McPixelFormats _format;

    /// <summary>
    /// Until IsDecoded is true, every size getter reports 0 and Format reports Rgb24, whatever
    /// SetFrameSize stored.
    /// </summary>
    public Int32 ReferenceWidth => IsDecoded ? _referenceWidth : 0;

    public Int32 ReferenceHeight => IsDecoded ? _referenceHeight : 0;

    public Int32 Width => IsDecoded ? _width : 0;

    public Int32 Height => IsDecoded ? _height : 0;

    public Int32 Stride => IsDecoded ? _stride : 0;

    public McPixelFormats Format => IsDecoded ? _format : McPixelFormats.Rgb24;

    protected DecodedBitmapFrame(IReferencedBytes bytes) : base(bytes)
    {
    }

    protected void SetFrameSize(
        Int32Size size,
        McPixelFormats pixelFormat,
        Int32Size partlySize)
    {
        _width = size.Width;
        _height = size.Height;
        // Stride is derived from the width and the bits per pixel of the format, so it has to
        // follow the width assignment above.
        _stride = BitMath.CalculateStride(_width, PixelFormatHelper.GetBitsPerPixel(pixelFormat));
        _format = pixelFormat;
        _referenceWidth = partlySize.Width;
        _referenceHeight = partlySize.Height;
    }

    public Bitmap ToBitmap()
    {
        if (!IsDecoded)
        {
            return null;
        }

        Bitmap bmp = acquiredItem as Bitmap;
        if (bmp != null)
        {
            return bmp;
        }

        Byte[] arr = (Byte[])acquiredItem;

        PixelFormat pixelFormat = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
        
        // A stride of at most two bytes per pixel is treated as one byte per pixel, and each pixel
        // byte is tripled into grey RGB rows aligned to four bytes.
        if (Stride <= Width * 2)
        {
            pixelFormat = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
            // Rows are padded to a multiple of four bytes to match a 24-bit GDI+ row; for example,
            // width 5 gives 15 bytes, rounded up to 16.
            Int32 newStride = ((_width * 3) + 3) & ~3;
            Byte[] newArr = new Byte[newStride * _height];
            for (Int32 y = 0; y < _height; y++)
            {
                for (Int32 x = 0; x < _width; x++)
                {
                    Int32 i = y * Stride + x;
                    if (i >= arr.Length)
                    {
                        // Only this row stops here. Later rows start further on and stop too, so
                        // the rest of newArr stays zero, which is black.
                        break;
                    }

                    Int32 newI = y * newStride + x * 3;
                    newArr[newI] = arr[i];
                    newArr[newI + 1] = arr[i];
                    newArr[newI + 2] = arr[i];
                }
            }

            arr = newArr;
        }

        if (Stride >= Width * 4)
        {
            pixelFormat = System.Drawing.Imaging.PixelFormat.Format32bppArgb;
        }
        
        bmp = new Bitmap(_width, _height, pixelFormat);

        BitmapData bmpData = bmp.LockBits(
            new Rectangle(0, 0, _width, _height),
            ImageLockMode.ReadWrite,
            pixelFormat);

        // Abs covers the negative stride of a bottom-up bitmap. The bytes go in as one block,
        // clamped to this capacity, so a longer array cannot write past the locked buffer and a
        // shorter one fills only the first rows.
        Int64 capacity = (Int64)Math.Abs(bmpData.Stride) * bmpData.Height;
        Int32 copyLength = (Int32)Math.Min((Int64)arr.Length, capacity);

        Marshal.Copy(arr, 0, bmpData.Scan0, copyLength);

        bmp.UnlockBits(bmpData);
        return bmp;
    }
}
