/*
 * Converts frames between GDI+ Bitmap, WPF BitmapSource and ImageData, whose Data holds 24-bit
 * B,G,R bytes in rows Stride bytes apart. ToImageData and BitmapToByteBGR extract bytes from a
 * Bitmap, the ToWpfBitmap overloads wrap Bitmaps, URIs or ImageData for WPF display, and the
 * ByteToBitmap methods rebuild Bitmaps from byte arrays, optionally enlarging, masking, cropping
 * or offsetting pixels. getArrayWhithoutStride strips row padding for the methods that expect rows
 * packed at width*3 bytes. ApplyMask remaps pixels through coordinate tables, and
 * VectorStreamGeometryParse loads a keyed geometry from a text file.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;

public static class ImageConversion
{
    public const double DefaultDpi = 96d;
    private const System.Drawing.Imaging.PixelFormat GdiPixelFormat = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
    private const int BytesPerPixel = 3;

    /// <summary>
    /// Расширение класса кадра, возвращающая скопированный кадр
    /// </summary>
    public static Gardalor.ImageData CloneImageData(this Gardalor.ImageData imageData)
    {
        // Copies exactly Height*Stride bytes, so Data must hold at least that many; any padding
        // bytes inside each row are copied too.
        int len = imageData.Size.Height * imageData.Stride;
        byte[] data = new byte[len];
        Buffer.BlockCopy(imageData.Data, 0, data, 0, len);

        // The new frame gets its own byte array, so changing one frame's pixels does not affect
        // the other; the timestamp is kept rather than renewed.
        Gardalor.ImageData imageData1 = new Gardalor.ImageData();
        imageData1.Data = data;
        imageData1.Size = imageData.Size;
        imageData1.Stride = imageData.Stride;
        imageData1.BitPerPixel = imageData.BitPerPixel;
        imageData1.Timestamp = imageData.Timestamp;
        return imageData1;
    }

    public static Gardalor.ImageData ToImageData(Bitmap bm)
    {
        int stride;
        // A 24bpp Bitmap is already B,G,R in memory and is copied raw with its padded GDI stride;
        // every other format goes through the slower per-pixel path, which yields rows packed at
        // width*3. Example: width 5 gives stride 16 for the raw copy but 15 for the per-pixel
        // copy.
        bool IsTopDownBitmapFormat = bm.PixelFormat != System.Drawing.Imaging.PixelFormat.Format24bppRgb;
        byte[] data = BitmapToByteBGR(bm, out stride, IsTopDownBitmapFormat);

        Gardalor.ImageData imageData = new Gardalor.ImageData();
        // Both paths produce three bytes per pixel, so 24 holds whichever branch BitmapToByteBGR
        // took.
        imageData.BitPerPixel = 24;
        imageData.Data = data;
        imageData.Size = bm.Size;
        imageData.Stride = stride;
        // The timestamp records when the conversion ran, not anything stored in the Bitmap.
        imageData.Timestamp = DateTime.UtcNow;

        return imageData;
    }

    /// <summary>
    /// Растровое изображение - холст
    /// </summary>
    private static readonly double CANVAS_DPI_X = 96d;
    private static readonly double CANVAS_DPI_Y = 96d;
    public static readonly System.Windows.Media.Imaging.BitmapPalette WebPalette = System.Windows.Media.Imaging.BitmapPalettes.WebPalette;
    public static readonly System.Windows.Media.PixelFormat Bgr24Format = System.Windows.Media.PixelFormats.Bgr24;

    /// <summary>
    /// Locking as Format24bppRgb makes GDI+ deliver B,G,R bytes, which is exactly the layout of WPF
    /// Bgr24.
    /// </summary>
    public static BitmapSource ToWpfBitmap(Bitmap bm)
    {
        return ToWpfBitmap(bm, System.Drawing.Imaging.PixelFormat.Format24bppRgb, Bgr24Format);
    }

    /// <summary>
    /// Конвертация Bitmap в BitmapSource для отображения
    /// </summary>
    public static BitmapSource ToWpfBitmap(Bitmap bitmap, System.Drawing.Imaging.PixelFormat gdi, System.Windows.Media.PixelFormat wpf)
    {
        int width = bitmap.Width;
        int height = bitmap.Height;
        System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, width, height);
        // LockBits converts to the requested gdi format when the Bitmap's own format differs, so
        // gdi and wpf must describe the same byte layout.
        BitmapData bitmapData = bitmap.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, gdi);
        int stride = bitmapData.Stride;
        int cbBufferSize = height * stride;
        // BitmapSource.Create reads the pixel buffer during this call, which is why it must come
        // before UnlockBits; after unlocking, Scan0 is no longer valid. At 96 DPI the WPF size in
        // device-independent units equals the pixel size.
        BitmapSource bitmapSource = System.Windows.Media.Imaging.BitmapSource.Create(
            width, height, CANVAS_DPI_X, CANVAS_DPI_Y,
            wpf, WebPalette,
            bitmapData.Scan0, cbBufferSize, stride);

        bitmap.UnlockBits(bitmapData);
        return bitmapSource;
    }

    public static BitmapImage ToWpfBitmap(String uri, int maxWidth, int maxHeight)
    {
        Uri Uri = new Uri(uri, UriKind.Absolute);
        // Loads at full resolution first only to learn the real pixel size before deciding whether
        // to decode smaller.
        BitmapImage image = new BitmapImage(Uri);
        // Setting only DecodePixelWidth keeps the aspect ratio. Example: 4000x3000 with a 1000x500
        // limit decodes to 1000x750.
        if (image.PixelWidth > maxWidth)
        {
            image = new BitmapImage();
            image.BeginInit();
            image.UriSource = Uri;
            image.DecodePixelWidth = maxWidth;
            image.EndInit();
        }
        // Still too tall, so the image is decoded again with only a height limit, which replaces
        // the width limit. Continuing the example, 1000x750 becomes about 667x500.
        if (image.PixelHeight > maxHeight)
        {
            image = new BitmapImage();
            image.BeginInit();
            image.UriSource = Uri;
            image.DecodePixelHeight = maxHeight;
            image.EndInit();
        } 
        return image;
    }

    /// <summary>
    /// Расширение для получения BitmapSource для WPF из Gardalor.ImageData
    /// </summary>
    public static BitmapSource ToWpfBitmap(Gardalor.ImageData image)
    {
        // Assumes Data holds 24-bit B,G,R rows; the array overload copies Data, and Data must hold
        // at least Stride*Height bytes.
        return System.Windows.Media.Imaging.BitmapSource.Create(
                    image.Size.Width, image.Size.Height, // размер в пикселях
                    CANVAS_DPI_X, CANVAS_DPI_Y,
                    Bgr24Format, WebPalette,
                    image.Data, image.Stride);
    }

    /// <summary>
    /// Получить байт-массив BGR кадра
    /// </summary>
    public unsafe static byte[] BitmapToByteBGR(Bitmap bm, out int strideReturn, bool flagRotateBitmap)
    {
        byte[] BM;
        // False copies the locked bytes as they are, in the Bitmap's own pixel format and with its
        // padded stride; true builds packed B,G,R bytes from GetPixel regardless of format,
        // dropping alpha.
        if (!flagRotateBitmap)
        {
            BitmapData bmd = bm.LockBits(new System.Drawing.Rectangle(0, 0, bm.Width, bm.Height), System.Drawing.Imaging.ImageLockMode.ReadWrite, bm.PixelFormat);
            strideReturn = bmd.Stride;
            BM = new byte[bm.Height * bmd.Stride];
            int strideRGB = bm.Height * bmd.Stride;
            System.Runtime.InteropServices.Marshal.Copy(bmd.Scan0, BM, 0, strideRGB);
            bm.UnlockBits(bmd);
        }
        else
        {
            int idx, i, j;
            int Width = bm.Width;
            int Height = bm.Height;
            strideReturn = bm.Width * 3;
            BM = new byte[Width * Height * 3];

            fixed (byte* p = &BM[0])
            {
                for (i = 0; i < Height; i++)
                {
                    for (j = 0; j < Width; j++)
                    {
                        System.Drawing.Color pixel = bm.GetPixel(j, i);
                        // Packed layout with no padding: pixel (j, i) starts at (i*Width + j)*3,
                        // so pixel (2, 1) in a 10-pixel-wide image starts at byte 36.
                        idx = (i * Width + j) * 3;
                        p[(idx + 0)] = pixel.B;
                        *(p + (idx + 1)) = pixel.G;
                        *(p + (idx + 2)) = pixel.R;
                    }
                }
            }
        }

        return BM;
    }

    //Возвращаем массив: белый пиксель = 1, остальные = 0
    public unsafe static byte[] BitmapToByte01(Bitmap bitmap)
    {
        int j, i;
        int Width = bitmap.Width;
        int Height = bitmap.Height;
        int idx = 0;
        System.Drawing.Color RGB;
        // One byte per pixel, rows packed at Width bytes.
        byte[] byteBM = new byte[Width * Height];
        fixed (byte* p = &byteBM[0])
        {
            for (i = 0; i < Height; i++)
            {
                for (j = 0; j < Width; j++)
                {
                    RGB = bitmap.GetPixel(j, i);
                    idx = (i * Width + j);
                    // Only pure white counts as 1; alpha is not checked, so a transparent white
                    // pixel still gives 1.
                    if (RGB.R == 255 && RGB.B == 255 && RGB.G == 255) { p[idx] = 1; }
                    else { p[idx] = 0; }
                }
            }
        }
        return byteBM;
    }


    /// <summary>
    /// Конвертация BGR-массива в Bitmap с увеличенным размером пикселя
    /// </summary>
    public unsafe static Bitmap ByteToBitmap01_WithSmoothing(int width, int height, byte[] byteHolst, int pixelSize, int additionalHeight)
    {
        // Zero is treated as 1 so the bitmap never has zero width or height; negative values are
        // not handled here.
        if (pixelSize == 0)
        {
            pixelSize = 1;
        }
        // The extra additionalHeight rows below the enlarged image are never painted by the loop.
        Bitmap bitmap = new Bitmap(width * pixelSize, height * pixelSize + additionalHeight);
        int idx = 0;
        using (System.Drawing.Graphics g = Graphics.FromImage(bitmap))
        {
            // Reads byteHolst as packed B,G,R with rows exactly width*3 bytes apart; padded arrays
            // should go through getArrayWhithoutStride first.
            fixed (byte* p = &byteHolst[0])
            {
                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        byte b = p[idx];
                        byte gr = *(p + (idx + 1));
                        byte r = *(p + (idx + 2));
                        // Each source pixel becomes a filled pixelSize x pixelSize square.
                        // Example: pixelSize 4 puts pixel (2, 1) at (8, 4) to (11, 7).
                        using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(255, r, gr, b)))
                            g.FillRectangle(brush, j * pixelSize, i * pixelSize, pixelSize, pixelSize);
                        idx = idx + 3;
                    }
                }
            }
        }
        return bitmap;
    }

    public static Bitmap ByteToBitmap01_WithoutSmoothing(int width, int height, byte[] byteHolst, int pixelSize)
    {
        // The same block enlargement with no extra rows at the bottom.
        return ByteToBitmap01_WithSmoothing(width, height, byteHolst, pixelSize, 0);
    }

    //Простейшая конвертация БаитБиптов 24 без отображения пикселей
    public unsafe static Bitmap ByteToBitmap_NoMultiplePixelSizes(int width, int height, byte[] byteHolst)
    {
        // One output pixel per source pixel; byteHolst must be packed B,G,R with at least
        // width*height*3 bytes.
        Bitmap bitmap = new Bitmap(width, height);
        int idx = 0;
        fixed (byte* p = &byteHolst[0])
        {
            for (int i = 0; i < height; i++)
            {
                for (int j = 0; j < width; j++)
                {
                    byte b = p[idx];
                    byte gr = *(p + (idx + 1));
                    byte r = *(p + (idx + 2));
                    bitmap.SetPixel(j, i, System.Drawing.Color.FromArgb(255, r, gr, b));
                    idx = idx + 3;
                }
            }
        }
        return bitmap;
    }

    /// <summary>
    /// Конвертация массива байт в картинку с маской
    /// </summary>
    public unsafe static Bitmap ByteToBitmap01_WithoutSmoothing(int width, int height, byte[] byteHolst, bool[] mask)
    {
        Bitmap bitmap = new Bitmap(width, height);
        // idx walks three bytes per pixel in the color array, while idxMask walks one entry per
        // pixel in the mask, so mask must hold width*height values in the same row order.
        int idx = 0, idxMask = 0;
        fixed (byte* p = &byteHolst[0])
        {
            fixed (bool* maskFixed = &mask[0])
            {

                for (int i = 0; i < height; i++)
                {
                    for (int j = 0; j < width; j++)
                    {
                        byte b = p[idx];
                        byte gr = *(p + (idx + 1));
                        byte r = *(p + (idx + 2));
                        // True keeps the source color; false paints the pixel opaque black.
                        if (maskFixed[idxMask])
                        {
                            bitmap.SetPixel(j, i, System.Drawing.Color.FromArgb(255, r, gr, b));
                        }
                        else bitmap.SetPixel(j, i, System.Drawing.Color.FromArgb(255, 0, 0, 0));
                        idx = idx + 3;
                        idxMask = idxMask + 1;
                    }
                }
            }
        }
        return bitmap;


    }


    /// <summary>
    /// Простейшая конвертация БаитБиптов
    /// </summary>
    public unsafe static Bitmap ByteToBitmap_WithPixelSize(int width, int height, byte* ptr, int pixelSize)
    {
        // Zero is treated as 1 so the bitmap size stays non-zero.
        if (pixelSize == 0)
        {
            pixelSize = 1;
        }
        // Reads raw memory from ptr, so the caller must keep it pinned or unmanaged and point at
        // width*height*3 packed B,G,R bytes.
        Bitmap bitmap = new Bitmap(width * pixelSize, height * pixelSize);
        int index = 0;
        using (System.Drawing.Graphics g = Graphics.FromImage(bitmap))
        {
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    byte b = *(ptr + index);
                    byte gr = *(ptr + (index + 1));
                    byte r = *(ptr + (index + 2));
                    using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(255, r, gr, b)))
                    using (System.Drawing.SolidBrush blackBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(255, 0, 0, 0)))
                    using (System.Drawing.Pen pen = new System.Drawing.Pen(blackBrush))
                    {
                        g.FillRectangle(brush, x * pixelSize, y * pixelSize, pixelSize, pixelSize);
                        // The black outline, one pixel larger than the block, draws a grid line
                        // between neighbouring enlarged pixels.
                        g.DrawRectangle(pen, x * pixelSize, y * pixelSize, pixelSize + 1, pixelSize + 1);
                    }
                    index = index + 3;
                }
            }
        }
        return bitmap;
    }

    /// <summary>
    /// Вырезание левой верхней области заданного размера из BGR-массива
    /// </summary>
    public unsafe static Bitmap ByteToBitmap(int width, int height, byte[] byteHolst, int cropWidth, int cropHeight)
    {
        // Only the top-left cropWidth x cropHeight region is drawn; width is the full row length
        // used to step between source rows.
        Bitmap bitmap = new Bitmap(cropWidth, cropHeight);
        using (System.Drawing.Graphics g = Graphics.FromImage(bitmap))
        {
            fixed (byte* p = &byteHolst[0])
            {
                for (int i = 0; i < cropHeight; i++)
                {
                    for (int j = 0; j < cropWidth; j++)
                    {
                        // Rows are taken as packed at width*3 bytes. Example: width 100, pixel (j
                        // 3, i 2) starts at (2*100 + 3)*3 = 609.
                        int index = (i * width + j) * 3;
                        byte b = p[index];
                        byte gr = *(p + (index + 1));
                        byte r = *(p + (index + 2));
                        using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(255, r, gr, b)))
                            g.FillRectangle(brush, j, i, 1, 1);
                    }
                }
            }
        }
        return bitmap;
    }

    /// <summary>
    /// Конвертация видеокадра(Gardalor.ImageData) в Bitmap по перезаписанной Rect области видеокадра
    /// </summary>
    public unsafe static Bitmap ImageDataToBitmap(Gardalor.ImageData imageData, System.Drawing.Rectangle rect)
    {
        // Порядок байт в Macroscop: bottom-up
        byte[] data = imageData.Data;
        // The source stride steps through source rows, while the destination rows follow the
        // Bitmap's own padded stride.
        int stride = imageData.Stride;
        int width = rect.Width;
        int height = rect.Height;

        Bitmap bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
        System.Drawing.Rectangle BitmapRect = new System.Drawing.Rectangle(0, 0, width, height);
        BitmapData bitmapData = bitmap.LockBits(BitmapRect, ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
        // Only width*3 bytes are copied per row, so the Bitmap's padding bytes are left as they
        // are.
        int BitmapRow = width * 3;
        int BitmapStride = bitmapData.Stride;

        // Start of the rectangle in the source. Example: rect at (10, 2) with stride 1920 starts
        // at 2*1920 + 10*3 = 3870.
        int Offset = (rect.Y * stride) + (rect.X * 3);
        IntPtr BitmapPtr = bitmapData.Scan0;

        // Поэлементное копирование BGR
        for (int i = 0; i < height; i++)
        {
            // Source rows are copied in their stored order, so the Bitmap's top row is source row
            // rect.Y; the rectangle must lie inside the frame or Marshal.Copy throws.
            Marshal.Copy(data, Offset, BitmapPtr, BitmapRow);
            BitmapPtr += BitmapStride;
            Offset += stride;
        }
        bitmap.UnlockBits(bitmapData);

        return bitmap;
    }

    //Конвертация области массива со смещением в Bitmap
    public unsafe static Bitmap offsetByteToBitmap(int width_offset, int height_offset, int width, int height, int bitmapStride, byte[] byteBM, int pixelSize)
    {
        // Zero is treated as 1 so the output size stays non-zero.
        if (pixelSize == 0)
        {
            pixelSize = 1;
        }
        Bitmap bitmap = new Bitmap(width * pixelSize, height * pixelSize);

        using (System.Drawing.Graphics g = Graphics.FromImage(bitmap))
        {
            fixed (byte* p = &byteBM[0])
            {
                for (int i = 0; i < height; i++)
                {
                    // Each output row starts again from the source row at height_offset + i and
                    // column width_offset, so padded strides are honoured. Example: offsets (5,
                    // 2), stride 64 start row 0 at byte 2*64 + 15 = 143.
                    byte* wsp = p + ((height_offset + i) * bitmapStride) + (width_offset * 3);
                    for (int j = 0; j < width; j++)
                    {
                        byte b = *wsp;
                        byte gr = *(wsp + 1);
                        byte r = *(wsp + 2);
                        using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(255, r, gr, b)))
                            g.FillRectangle(brush, j * pixelSize, i * pixelSize, pixelSize, pixelSize);
                        wsp += 3;
                    }
                }
            }
        }
        return bitmap;
    }

    public static byte[] getArrayWhithoutStride(byte[] holst, int stride, int width, int height)
    {
        // Already packed arrays are returned as the same instance, not a copy, so callers that
        // write to the result may change the input.
        if (stride != width * 3)
        {
            byte[] byteHolstWithoutStride = new byte[width * height * 3];
            // The whole input, padding included, is copied to unmanaged memory so rows can be read
            // by advancing a pointer one stride at a time.
            IntPtr unmanagedPointer =
                       Marshal.AllocHGlobal(Marshal.SizeOf(holst[0]) * holst.Length);
            Marshal.Copy(holst, 0, unmanagedPointer, holst.Length);
            for (int i = 0; i < height; i++)
            {
                // Each row keeps its first width*3 bytes and drops the rest. Example: width 5,
                // stride 16 keeps 15 of every 16 bytes.
                Marshal.Copy(unmanagedPointer, byteHolstWithoutStride, i * width * 3, width * 3);
                unmanagedPointer = unmanagedPointer + stride;
            }
            // The pointer was advanced height times by stride, so it is moved back to the address
            // AllocHGlobal returned, which FreeHGlobal needs.
            unmanagedPointer = unmanagedPointer - (stride * height);
            Marshal.FreeHGlobal(unmanagedPointer);
            return byteHolstWithoutStride;
        }
        else
        {
            return holst;
        }
    }
    #region
    /// <summary>
    /// Чтение векторной графики из файла в StreamGeometry, по ключу 'key'
    /// </summary>
    public static StreamGeometry VectorStreamGeometryParse(string path, string key)
    {
        try
        {
            using (StreamReader sr = new StreamReader(path))
            {
                String line;
                while ((line = sr.ReadLine()) != null)
                {
                    // Lines must have the form key;geometry; lines with no ';' or with more than
                    // one are skipped.
                    string[] parts = line.Split(';');
                    if (parts.Length == 2 && parts[0].Trim() == key)
                    {
                        // The first matching key wins; the using block closes the reader on this
                        // early return.
                        return (StreamGeometry)System.Windows.Media.Geometry.Parse(parts[1]);
                    }
                }
                sr.Close();
            }
        }
        catch (Exception)
        {
            // Any failure inside the try, including a missing file, bad geometry text or a failed
            // cast, is reported as this one exception type.
            throw new System.IO.FileLoadException("Не удалось загрузить векторные изображения из файла " + path);
        }
        // Reached only when no line carries the key.
        return null;
    }

    /// <summary>
    /// For each destination pixel (x, y), srcX[x, y] and srcY[x, y] give the source coordinates to
    /// copy from; the tables must be at least maskWidth x maskHeight.
    /// </summary>
    public unsafe static void ApplyMask(int maskWidth, int maskHeight, double[,] srcX, double[,] srcY, Gardalor.ImageData maskedImageData, Gardalor.ImageData destinationImageData)
    {
        int width = maskedImageData.Size.Width;
        int height = maskedImageData.Size.Height;
        fixed (byte* pSrc = &maskedImageData.Data[0])
        fixed (byte* pDst = &destinationImageData.Data[0])
        {
            int stride = maskedImageData.Stride;
            int curOffset, offset = 0;
            for (int y = 0; y < maskHeight; ++y)
            {
                for (int x = 0; x < maskWidth; ++x)
                {
                    // Casting to int truncates toward zero, so 3.9 picks column 3 and -0.5 gives
                    // 0, which is still treated as inside.
                    int srcCalcX = (int)srcX[x, y];
                    int srcCalcY = (int)srcY[x, y];
                    // Coordinates outside the source frame leave that destination pixel unchanged.
                    if (srcCalcX >= 0 && srcCalcX < width && srcCalcY >= 0 && srcCalcY < height)
                    {
                        curOffset = srcCalcY * stride + srcCalcX * 3;
                        pDst[offset] = pSrc[curOffset];                 // BLUE
                        pDst[offset + 1] = pSrc[curOffset + 1];         // GREEN
                        pDst[offset + 2] = pSrc[curOffset + 2];         // RED
                    }
                    // The destination offset advances three bytes per mask pixel with no stride,
                    // so destinationImageData.Data must be packed at maskWidth*3 bytes per row.
                    offset += 3;
                }
            }
        }
    }
    #endregion
}
