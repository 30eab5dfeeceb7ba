using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Gardalor;

/// <summary>
/// Содержит всякие методы рассчета смещений по массиву байтов и прочие ему подобные
/// </summary>
public static class ImageConversion
{
    #region методы для расчета смещений

    /// <summary>
    /// Способ храения битмапа в памяти
    /// </summary>
    public const PixelFormat DefaultPixelFormat = PixelFormat.Format24bppRgb;


    /// <summary>
    /// Байт на пиксель битмапа
    /// Упрощает подсчет смещений при обработке массива байт
    /// </summary>
    const int BitsPerPixel = 3;

    /// <summary>
    /// Округляет размер строки в битах вверх до числа, кратного 32,
    /// и возвращает его в байтах
    /// </summary>
    /// <param name="width">Ширина изображения</param>
    /// <param name="bitsPerPixel">Бит на пиксель</param>
    /// <returns></returns>
    public static int CalculateStride(int width, int bitsPerPixel)
    {
        // Rounds the row to whole 32-bit words, so rows always start on 4-byte boundaries.
        // Example: width 5 at 24 bits is 120 bits, rounded up to 128 bits, so 16 bytes.
        int rowSize = (((width * bitsPerPixel) + 31) & (~31)) / 8;
        return rowSize;
    }

    /// <summary>
    /// Width and height both go through RoundUpToMultiple, so the returned size holds step counts,
    /// not pixels.
    /// </summary>
    public static Int32Size AlignSize(Int32Size size, int snapTo = 8)
    {
        int newWidth = RoundUpToMultiple(size.Width, snapTo);
        int newHeight = RoundUpToMultiple(size.Height, snapTo);
        return new Int32Size(newWidth, newHeight);
    }

    public static int RoundUpToMultiple(int size, int snapTo = 8)
    {
        // Returns a count of steps, not a size in pixels. Example: 20 with step 8 gives 3; 16 with
        // step 8 gives 2; 24 with step 8 gives 3 and is then bumped to 4. A zero step throws
        // DivideByZeroException.
        int newSize = size / snapTo;
        if (size % snapTo > 0)
        {
            //если остаток от деления не равен нулю,
            //то размер не кратен размеру шага снапинга
            //и мы должны корректно округлить размер
            newSize++;
        }
        else if (newSize % 2 > 0)
        {
            //если размер все-таки кратен размеру шага снапинга,
            //но при этом результат деления нечетный, то мы корректируем размер,
            // т.к. далее используется битовый сдвиг
            newSize++;
        }
        return newSize;
    }
    
    public static ImageBuffer PrepareOutputArray(int width, int height, int elementsInPixel)
    {
        // The third argument goes into CalculateStride as bits per pixel, so 24-bit pixels need 24
        // here, not 3.
        var stride = CalculateStride(width, elementsInPixel);
        var outputArray = new byte[height * stride];
        return new ImageBuffer(outputArray, width, height, stride);
    }
    
    public static ImageBuffer PrepareOutputArray(byte[] outputArray, int width, int height, int elementsInPixel)
    {
        var stride = CalculateStride(width, elementsInPixel);
        var neededArrayLength = height * stride;
        byte[] outputImageData;
        // The caller's buffer is reused only when its length matches exactly; otherwise a new
        // array is allocated and the old contents are not copied.
        if (outputArray == null || outputArray.Length != neededArrayLength)
        {
            outputImageData = new byte[neededArrayLength];
        }
        else
        {
            outputImageData = outputArray;
        }

        return new ImageBuffer(outputImageData, width, height, stride);
    }
    #endregion

    #region конвертация массива данных в массив байт
    /// <summary>
    /// Подготавливает картинку к сохранению в массив байт для отправки
    /// </summary>
    /// <param name="srcImage"></param>
    /// <param name="screenWidth"></param>
    /// <param name="screenHeight"></param>
    /// <returns></returns>
    public static Bitmap PrepareImage(System.Drawing.Image srcImage, int screenWidth, int screenHeight)
    {
        var ratio = (double)screenWidth / srcImage.Width;
        // Takes the smaller of the two ratios so the image fits inside the screen with its aspect
        // ratio kept. Example: 1920x1080 into 800x600 gives min(0.555, 0.4166) = 0.4166, so the
        // result is 800x450.
        var scaleRatio = Math.Min((double)screenHeight / srcImage.Height, ratio);
        
        // Truncating to int can give zero for a tiny image or screen, and the Bitmap constructor
        // then throws.
        var imgWidth = (int)(srcImage.Width * scaleRatio);
        var imgHeight = (int)(srcImage.Height * scaleRatio);

        var outputImage = new Bitmap(imgWidth, imgHeight);
        using (var gOutputImage = System.Drawing.Graphics.FromImage(outputImage))
        {
            gOutputImage.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Default;
            gOutputImage.DrawImage(srcImage, 0, 0, imgWidth, imgHeight);
        }

        return outputImage;
    }

    /// <summary>
    /// Преобразует изображение в массив байт с сохранением в конце выравнивания во всей строке
    /// </summary>
    /// <param name="image"></param>
    /// <param name="stride">В параметр выводятся с какими параметрами возвращаются данные</param>
    /// <param name="alwaysUseFullDecode">Попиксельное чтение в 24-битный массив без выравнивания</param>
    /// <returns></returns>
    [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
    public static Byte[] Bitmap2Byte(Bitmap image, out int stride, bool alwaysUseFullDecode)
    {
        byte[] imgData;
        
        if (!alwaysUseFullDecode)
        {
            // Locks in the bitmap's own pixel format, so the bytes and stride are in that format
            // and may include row padding.
            BitmapData bmpData = image.LockBits(new System.Drawing.Rectangle(0, 0, image.Width, image.Height),
                                                ImageLockMode.ReadWrite, image.PixelFormat);
            stride = bmpData.Stride;

            imgData = new byte[image.Height * bmpData.Stride];
            System.Runtime.InteropServices.Marshal.Copy(bmpData.Scan0, imgData, 0, image.Height * bmpData.Stride);

            image.UnlockBits(bmpData);
        }
        else
        {
            var width = image.Width;
            var height = image.Height;
            // In this branch rows have no padding: stride is width times 3, and pixels are stored
            // B, G, R, the same order as a 24bpp GDI+ bitmap.
            stride = image.Width * BitsPerPixel;
            imgData = new byte[width * height * BitsPerPixel];
            unsafe
            {
                // Taking &imgData[0] throws IndexOutOfRangeException for a zero-size image.
                fixed (byte* bytePtr = &imgData[0])
                {
                    for (var y = 0; y < height; y++)
                    {
                        for (var x = 0; x < width; x++)
                        {
                            var pixel = image.GetPixel(x, y);
                            var index = (y * width + x) * BitsPerPixel;
                            bytePtr[index] = pixel.B;
                            bytePtr[index + 1] = pixel.G;
                            bytePtr[index + 2] = pixel.R;
                        }
                    }
                }
            }
        }
        return imgData;
    }
    /// <summary>
    /// Преобразует маску в массив байт без выравнивания строк:
    /// 1 для белых пикселей, 0 для остальных
    /// </summary>
    /// <param name="image"></param>
    /// <returns></returns>
    public static unsafe byte[] BitmapToMask(Bitmap image)
    {
        var width = image.Width;
        var height = image.Height;
        var pos = 0;
        Color pixel;
        var imgData = new byte[width * height];

        // A zero-size image gives an empty array, and &imgData[0] then throws.
        fixed (byte* bytePtr = &imgData[0])
        {
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    pixel = image.GetPixel(x, y);
                    pos = y * width + x;
                    // Only pure white (255,255,255) counts as inside the mask; any other color,
                    // including near-white, gives 0.
                    if (pixel.R == 255 && pixel.B == 255 && pixel.G == 255)
                    {
                        //если в ключевой области - ставим 1
                        bytePtr[pos] = 1;
                    }
                    else
                    {
                        //если нет - ставим 0
                        bytePtr[pos] = 0;
                    }
                }
            }
        }

        return imgData;
    }
    #endregion

    #region конвертация массива данных в битмап

    /// <summary>
    /// Конвертирует массив данных в битмап 32bpp
    /// </summary>
    /// <param name="width"></param>
    /// <param name="height"></param>
    /// <param name="data"></param>
    /// <param name="scale"></param>
    /// <param name="garbageWidth"></param>
    /// <returns></returns>
    [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
    public static unsafe Bitmap ToBitmap(int width, int height, Byte[] data, int scale, int garbageWidth)
    {
        //при нулевом масштабе рисуем в масштабе 1:1
        if (scale == 0)
        {
            scale = 1;
        }

        // garbageWidth adds extra rows at the bottom that are never drawn and stay transparent.
        var result = new Bitmap(width * scale, height * scale + garbageWidth);
        var pos = 0;

        //создаем pointer
        using (var g = Graphics.FromImage(result))
        {
            fixed (byte* bytePtr = &data[0])
            {
                for (var row = 0; row < height; row++)
                {
                    for (var column = 0; column < width; column++)
                    {
                        // Reads packed 3-byte pixels with no row padding, so data must be at least
                        // width*height*3 bytes.
                        var r = *(bytePtr + pos);
                        var gg = *(bytePtr + pos + 1);
                        var b = *(bytePtr + pos + 2);

                        // The first byte ends up as blue, so B,G,R byte order is drawn with the
                        // right colors.
                        using (var brush = new SolidBrush(Color.FromArgb(0xff, b, gg, r))) g.FillRectangle(brush, column * scale, row * scale, scale, scale);
                        pos += BitsPerPixel;
                    }
                }
            }
        }

        return (Bitmap)result;
    }

    public static Bitmap ToBitmap(int width, int height, byte[] data, int bits)
    {
        // The fourth argument is passed through as the scale factor, not as a bit depth.
        return ToBitmap(width, height, data, bits, 0);
    }

    public static Bitmap ToBitmap(ImageData imageData)
    {
        // Copies the whole image by treating it as a region that starts at 0,0.
        return ImageRegionToBitmap(imageData, new Rectangle(0, 0, imageData.Width, imageData.Height));
    }
    
    /// <summary>
    /// Конвертирует массив данных в битмап 32bpp
    /// </summary>
    /// <param name="width"></param>
    /// <param name="height"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
    public static unsafe Bitmap ToBitmap(int width, int height, Byte[] data)
    {
        var result = new Bitmap(width, height);
        var pos = 0;
        
        fixed (byte* bytePtr = &data[0])
        {
            for (var row = 0; row < height; row++)
            {
                for (var column = 0; column < width; column++)
                {
                    var r = *(bytePtr + pos);
                    var g = *(bytePtr + pos + 1);
                    var b = *(bytePtr + pos + 2);
                    //отправляем сразу битмап с alpha-каналом
                    result.SetPixel(column, row, Color.FromArgb(255, b, g, r));
                    pos += BitsPerPixel;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Рисует битмап с мозаикой в качестве фона.
    /// Квадраты мозаики отображаются только для тех ячеек, которые
    /// помечены, как активные в массиве isActiveCell
    /// </summary>
    /// <param name="width"></param>
    /// <param name="height"></param>
    /// <param name="data"></param>
    /// <param name="isActiveCell"></param>
    /// <returns></returns>
    [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
    public static unsafe Bitmap ToBitmap(int width, int height, Byte[] data, bool[] isActiveCell)
    {
        var result = new Bitmap(width, height);
        var dataPos = 0;
        var arrayPos = 0;

        fixed (byte* bytePtr = &data[0])
        fixed (bool* activeCell = &isActiveCell[0])
        {
            for (var row = 0; row < height; row++)
            {
                for (var column = 0; column < width; column++, dataPos += BitsPerPixel, arrayPos++)
                {
                    var r = *(bytePtr + dataPos);
                    var g = *(bytePtr + dataPos + 1);
                    var b = *(bytePtr + dataPos + 2);
                    //если ячейка не подсвечена, то рисуем по черному
                    if (*(activeCell + arrayPos))
                    {
                        result.SetPixel(column, row, Color.FromArgb(0xff, b, g, r));
                    }
                    else
                    {
                        result.SetPixel(column, row, Color.FromArgb(0xff, 0, 0, 0));
                    }
                }
            }
        }

        return result;
    }

    [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
    public static unsafe Bitmap ToBitmap(int width, int height, byte* data, int scale)
    {
        //при нулевом масштабе рисуем в масштабе 1:1
        if (scale == 0)
        {
            scale = 1;
        }

        var result = new Bitmap(width * scale, height * scale);
        var pos = 0;
      
        using (var g = Graphics.FromImage(result))
        {
            for (var row = 0; row < height; row++)
            {
                for (var column = 0; column < width; column++)
                {
                    var r = *(data + pos);
                    var gg = *(data + pos + 1);
                    var b = *(data + pos + 2);

                    using (var brush = new SolidBrush(Color.FromArgb(0xff, b, gg, r)))
                    using (var blackBrush = new SolidBrush(Color.FromArgb(0xff, 0, 0, 0)))
                    using (var pen = new Pen(blackBrush))
                    {
                        g.FillRectangle(brush, column*scale, row*scale, scale, scale);
                        // The 1-pixel black outline around each scaled pixel draws a grid; at scale 1
                        // it covers the pixel completely.
                        g.DrawRectangle(pen, column*scale, row*scale, scale + 1, scale + 1);
                    }

                    pos += BitsPerPixel;
                }
            }
        }

        return result;
    }


    public static unsafe Bitmap ToBitmapWithStride(int width, int height, byte[] data, int scaleW, int scaleH)
    {
        // Only the top-left scaleW x scaleH corner is copied with no resampling. Rows are indexed
        // by width, so scaleW and scaleH must not exceed width and height.
        var result = new Bitmap(scaleW, scaleH);
        int pos = 0;
        //создаем pointer
        using (var g = Graphics.FromImage(result))
        fixed (byte* bytePtr = &data[0])
        {
            for (var row = 0; row < scaleH; row++)// высота
            {
                for (var column = 0; column < scaleW; column++) // ширина
                {
                    pos = (row * width + column) * ImageConversion.BitsPerPixel;
                    var r = *(bytePtr + pos);
                    var gg = *(bytePtr + pos + 1);
                    var b = *(bytePtr + pos + 2);

                    using (var brush = new SolidBrush(Color.FromArgb(0xff, b, gg, r))) g.FillRectangle(brush, column, row, 1, 1);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Копирует прямоугольную область 24-битного изображения в битмап
    /// </summary>
    /// <param name="image"></param>
    /// <param name="rect"></param>
    /// <returns></returns>
    public static Bitmap ImageRegionToBitmap(ImageData image, Rectangle rect)
    {
        var data = image.Data;
        var stride = image.Stride;
        var width = rect.Width;
        var height = rect.Height;

        var result = new Bitmap(width, height, PixelFormat.Format24bppRgb);
        var bmpData = result.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);

        var rowLength = width * BitsPerPixel;
        var resultStride = bmpData.Stride;
        // The source stride skips any row padding; the destination rows follow the bitmap's own
        // 4-byte-aligned stride.
        var srcPos = rect.Y * stride + rect.X * BitsPerPixel;
        var destPtr = bmpData.Scan0;

        for (var row = 0; row < height; row++)
        {
            // Copies only rowLength bytes per row, so the padding at the end of each destination
            // row is left as it is.
            Marshal.Copy(data, srcPos, destPtr, rowLength);
            destPtr += resultStride;
            srcPos += stride;
        }

        result.UnlockBits(bmpData);
        return result;
    }

    /// <summary>
    /// Рисует увеличенный в scale раз фрагмент [x,y,w,h] изображения
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="w"></param>
    /// <param name="h"></param>
    /// <param name="srcWidth">Длина строки исходного изображения в байтах</param>
    /// <param name="data"></param>
    /// <param name="scale"></param>
    /// <returns></returns>
    public static unsafe Bitmap ToBitmap(  int x, int y, int w, int h, int srcWidth, Byte[] data, int scale)
    {
        //при нулевом масштабе рисуем в масштабе 1:1
        if (scale == 0)
        {
            scale = 1;
        }

        var result = new Bitmap(w * scale, h * scale);
        // Here srcWidth is a row length in bytes (the stride), not a width in pixels.
        var pos = y * srcWidth + x * ImageConversion.BitsPerPixel;
        // The bytes to skip after each row of the fragment. Example: a 30-byte stride with w=4
        // skips 30 - 12 = 18 bytes.
        int scanLineWidth = srcWidth - w * ImageConversion.BitsPerPixel;
       
        using (var g = Graphics.FromImage(result))
        fixed (byte* bytePtr = &data[0])
        {
            for (int row = 0; row < h; row++)// высота
            {
                for (var column = 0; column < w; column++) // ширина
                {
                    var r = *(bytePtr + pos);
                    var gg = *(bytePtr + pos + 1);
                    var b = *(bytePtr + pos + 2);

                    using (var brush = new SolidBrush(Color.FromArgb(0xff, b, gg, r))) g.FillRectangle(brush, column*scale, row*scale, scale, scale);
                    pos += ImageConversion.BitsPerPixel;
                }
                pos += scanLineWidth; //переходим на следующую строку
            }
        }
        return result;
    }

    #endregion

    /// <summary>
    /// Крайне неоптимально, но для скриншотов сойдет
    /// </summary>
    /// <param name="data"></param>
    /// <param name="stride"></param>
    /// <param name="width"></param>
    /// <param name="height"></param>
    /// <returns></returns>
    public static byte[] RemoveRowPadding(byte[] data, int stride, int width, int height)
    {
        // If the rows already have no padding, the same array is returned, not a copy.
        if (stride == width * BitsPerPixel)
            return data;

        // Copies the data to unmanaged memory so Marshal.Copy can read rows at pointer offsets.
        var needBytes = Marshal.SizeOf(data[0]) * data.Length;
        var memoryPtr = Marshal.AllocHGlobal(needBytes);
        Marshal.Copy(data, 0, memoryPtr, data.Length);

        var result = new byte[width * height * BitsPerPixel];

        var lastImgLinePtr = memoryPtr;

        for (var imgLineIter = 0; imgLineIter < height;
            imgLineIter++)
        {
            Marshal.Copy(lastImgLinePtr,
                         result,
                         imgLineIter * width * BitsPerPixel,
                         width * BitsPerPixel);
            lastImgLinePtr += stride;
        }

        // The pointer is moved back to where the allocation started, because FreeHGlobal must get
        // that exact address.
        lastImgLinePtr -= stride * height;
        Marshal.FreeHGlobal(lastImgLinePtr);

        return result;
    }

    public static Bitmap StackBitmapsVertically(Bitmap first, Bitmap second)
    {
        // The width is the wider of the two images; the narrower one leaves a transparent strip on
        // its right.
        var width = Math.Max(first.Width, second.Width);
        var height = first.Height + second.Height;

        var result = new Bitmap(width, height);

        using (var g = Graphics.FromImage(result))
        {
            g.DrawImage(first, 0, 0);
            g.DrawImage(second, 0, first.Height);
        }

        return result;
    }
}

public struct ImageBuffer
{
    public readonly byte[] Data;
    public readonly int Width;
    public readonly int Height;
    public readonly int Stride;

    public ImageBuffer(byte[] data, int width, int height, int stride)
    {
        Data = data;
        Width = width;
        Height = height;
        Stride = stride;
    }
}
