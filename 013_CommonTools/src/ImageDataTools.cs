/*
 * Moves images between files, Bitmap objects and ImageData byte buffers, and edits those buffers.
 * Loading goes through ToImageData, which calls ImageConversion.Bitmap2Byte, and saving goes
 * through ImageConversion.ToBitmap. The crop, conversion and padding-removal methods return a new
 * ImageData, or the input itself when nothing needs changing. ApplyMask and ApplyZone instead
 * blank pixels in place in the image's own Data array. Byte offsets are computed from Width,
 * Stride and BitsPerPixel, so these must agree with the length of Data.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Gardalor;
using GUISDK;

/// <summary>
/// Загрузка, сохранение и обработка изображений ImageData
/// </summary>
public static class ImageDataTools
{
    public static ImageData LoadImageData(string fileName)
    {
        if (string.IsNullOrEmpty(fileName))
            throw new ArgumentException("Null or empty string", "fileName");

        // A name with no directory part, such as a bare "photo.png", makes Path.GetDirectoryName
        // return an empty string, so it is rejected here.
        if (string.IsNullOrWhiteSpace(Path.GetDirectoryName(fileName)))
            throw new ArgumentException("Can't find directory of the file", "fileName");

        using (var bitmap = (Bitmap)System.Drawing.Image.FromFile(fileName))
        {
            // The bitmap can be disposed right after conversion because Bitmap2Byte copies the
            // pixels into a newly allocated array; the timestamp is left at its default value.
            return ToImageData(bitmap, default(DateTime));
        }
    }

    public static void SaveImageData(ImageData image, string fileName)
    {
        if (string.IsNullOrEmpty(fileName))
            throw new ArgumentException("Null or empty string", "fileName");

        var directory = Path.GetDirectoryName(fileName);
        if (string.IsNullOrWhiteSpace(directory))
            throw new ArgumentException("Can't find directory of the file", "fileName");

        // Creates the target folder, including any missing parent folders, before writing.
        Directory.CreateDirectory(directory);

        // The whole image is copied through ImageRegionToBitmap into a 24bpp bitmap, which is
        // disposed once it has been saved.
        using (var bitmap = ImageConversion.ToBitmap(image))
        {
            bitmap.Save(fileName);
        }
    }

    public static ImageData ToImageData(this Bitmap bitmap, DateTime timestamp = default(DateTime))
    {
        int stride;
        // Only 24bppRgb bitmaps are copied raw and keep their own padded stride. Any other format
        // is read pixel by pixel into packed B,G,R bytes with stride Width*3, so the result is
        // always marked as 24 bits.
        var needFullDecode = bitmap.PixelFormat != PixelFormat.Format24bppRgb;
        var data = ImageConversion.Bitmap2Byte(bitmap, out stride, needFullDecode);
        return new ImageData(bitmap.Width, bitmap.Height, data, timestamp, 24, stride);
    }

    /// <summary>
    /// Возвращает 24-битное изображение без выравнивания в конце строк
    /// </summary>
    /// <param name="image"></param>
    /// <returns></returns>
    public static ImageData RemoveStridePadding(ImageData image)
    {
        // An already packed image is returned as is, not copied. For example, width 100 gives
        // stride 300 and needs no work, while width 101 with its aligned stride of 304 is repacked
        // to 303 bytes per row.
        if (image.Stride == image.Width * 3)
            return image;

        var width = image.Width;
        var height = image.Height;
        var data = ImageConversion.RemoveRowPadding(image.Data, image.Stride, width, height);

        return new ImageData(width, height, data, image.Timestamp, 24, width * 3);
    }

    public static ImageData Crop(this ImageData fullImage, Rectangle rect)
    {
        if (fullImage == null)
            throw new ArgumentNullException("fullImage");

        if (rect.X + rect.Width > fullImage.Width)
            throw new ArgumentOutOfRangeException("rect");

        if (rect.Y + rect.Height > fullImage.Height)
            throw new ArgumentOutOfRangeException("rect");

        if (rect.X < 0 || rect.Y < 0 || rect.Width <= 0 || rect.Height <= 0)
            throw new ArgumentOutOfRangeException("rect");

        // Given the checks above, equal sizes mean the rectangle starts at 0,0, so the same
        // instance is returned and later edits to the crop also change the source.
        if (fullImage.Width == rect.Width && fullImage.Height == rect.Height)
            return fullImage;

        var sourceStride = fullImage.Stride;
        var bytesPerPixel = fullImage.BitsPerPixel / 8;
        var rowLength = rect.Width * bytesPerPixel;
        // For a 640-pixel-wide 24-bit image with stride 1920, a rect at X=10, Y=2 starts at 2*1920
        // + 10*3 = 3870. Each row then copies Width*3 bytes and jumps one source stride.
        var sourcePos = rect.Y * sourceStride + rect.X * bytesPerPixel;
        var destPos = 0;
        var pieceData = new byte[rect.Height * rowLength];

        for (var row = 0; row < rect.Height; row++)
        {
            Buffer.BlockCopy(fullImage.Data, sourcePos, pieceData, destPos, rowLength);
            destPos += rowLength;
            sourcePos += sourceStride;
        }

        // The crop is packed: its stride equals rowLength, with no row padding.
        return new ImageData(rect.Width, rect.Height, pieceData, fullImage.Timestamp, fullImage.BitsPerPixel, rowLength);
    }

    /// <summary>
    /// Вырезает фрагмент, заданный в долях от размеров изображения
    /// </summary>
    /// <param name="image"></param>
    /// <param name="relativeRect"></param>
    /// <returns></returns>
    public static ImageData Crop(ImageData image, System.Windows.Rect relativeRect)
    {
        // The position is capped at size minus one and the size at the space left after it, so
        // the area stays inside the image.
        var x = (int)Math.Min(relativeRect.X * image.Width, image.Width - 1);
        var y = (int)Math.Min(relativeRect.Y * image.Height, image.Height - 1);
        // For a 640x480 image and the fractions (0.25, 0.5, 0.9, 0.9): x = 160, y = 240, width =
        // min(576, 480) = 480 and height = min(432, 240) = 240. A fraction small enough to
        // truncate the width or height to 0 makes the rectangle overload throw.
        var width = (int)Math.Min(relativeRect.Width * image.Width, image.Width - x);
        var height = (int)Math.Min(relativeRect.Height * image.Height, image.Height - y);

        return Crop(image, new Rectangle(x, y, width, height));
    }

    /// <summary>
    /// Возвращает 24-битную копию 32-битного изображения
    /// </summary>
    /// <param name="image32"></param>
    /// <returns></returns>
    public static ImageData Convert32BitTo24(ImageData image32)
    {
        if (image32 == null)
            throw new ArgumentNullException("image32");

        if (image32.BitsPerPixel != 32)
            throw new ArgumentOutOfRangeException("image32");

        // Only tightly packed 32-bit data is accepted: the stride must be exactly four bytes per
        // pixel, and Data must hold exactly Stride*Height bytes.
        if (image32.Stride != 4 * image32.Width)
            throw new ArgumentOutOfRangeException("image32");

        if (image32.Data.Length != image32.Stride * image32.Height)
            throw new ArgumentOutOfRangeException("image32");

        var width = image32.Width;
        var height = image32.Height;
        var stride32 = image32.Stride;
        var stride24 = (width*3);

        var data24 = new byte[(height*stride24)];

        for (var h = 0; h < height; h++)
        {
            var linePos32 = (h*stride32);
            var linePos24 = (h*stride24);

            for (var w = 0; w < width; w++)
            {
                var pixelPos24 = (linePos24 + w*3);
                var pixelPos32 = (linePos32 + w*4);

                // Copies the first three bytes of each four-byte pixel in their existing order and
                // drops the fourth.
                data24[pixelPos24] = image32.Data[pixelPos32];
                data24[pixelPos24 + 1] = image32.Data[pixelPos32 + 1];
                data24[pixelPos24 + 2] = image32.Data[pixelPos32 + 2];
            }
        }

        var result = new ImageData(image32.Width, image32.Height, data24, image32.Timestamp, 24, stride24);

        return result;
    }

    /// <summary>
    /// массив data совпадает с размером image
    /// для каждого элемента массива mask
    /// обнуляются байты пикселя в массиве data для FALSE
    /// </summary>
    /// <param name="image"></param>
    /// <param name="mask"></param>
    public static void ApplyMask(ImageData image, IReadOnlyList<bool> mask)
    {
        if (image == null)
            throw new ArgumentNullException("image");
        
        if (mask == null)
            throw new ArgumentNullException("mask");

        var maskCount = mask.Count;

        // The mask holds one entry per pixel, in row order.
        if(maskCount != image.Width * image.Height)
            throw new ArgumentOutOfRangeException("mask", "Mask should have same size as image area");

        var bytesPerPixel = image.BitsPerPixel / 8;

        // Edits image.Data in place; pixels with true entries are left untouched.
        for (var elementNum = 0; elementNum < maskCount; elementNum++)
        {
            if (!mask[elementNum])
            {
                // The offset is the mask index times bytes per pixel, without using Stride. For
                // example, entry 5 of a 24-bit image clears bytes 15 to 17.
                var pixelPosition = elementNum * bytesPerPixel;

                for (var b = 0; b < bytesPerPixel; b++)
                {
                    image.Data[pixelPosition + b] = 0;
                }
            }
        }
    }

    /// <summary>
    /// Обнуляет пиксели изображения, которые не входят в зону.
    /// Карта зоны растягивается на размер изображения.
    /// </summary>
    /// <param name="image"></param>
    /// <param name="zone"></param>
    public static void ApplyZone(ImageData image, ZoneBase zone)
    {
        if (image == null)
            throw new ArgumentNullException("image");

        if (zone == null)
            throw new ArgumentNullException("zone");
        
        int zoneWidth = zone.MapWidth;
        int zoneHeight = zone.MapHeight;

        // These are the ratios of image size to zone map size. For example, a 640-wide image over
        // a 32-wide map gives 20, so image column 639 maps to map column 31.
        var widthCorrection = (double)image.Width / zoneWidth;
        var heightCorrection = (double)image.Height/zoneHeight;
        var stride = image.Stride;

        for(var row = 0; row < image.Height; row++)
        {
            var pos = stride*row;

            for (var column = 0; column < image.Width; column++)
            {
                var currentRow = (int)(row / heightCorrection);

                // The clamp keeps the index inside the map in case the floating-point division
                // lands exactly on the map size.
                if (currentRow >= zoneHeight)
                    currentRow = zoneHeight - 1;

                var currentColumn = (int)(column / widthCorrection);

                if (currentColumn >= zoneWidth)
                    currentColumn = zoneWidth - 1;

                // The map is indexed [row, column], and a zero cell marks a pixel outside the
                // zone, whose three bytes are set to black.
                if (zone.Map[currentRow, currentColumn] == 0)
                {
                    image.Data[pos] = 0;
                    image.Data[pos + 1] = 0;
                    image.Data[pos + 2] = 0;
                }

                // Each pixel advances three bytes within its row, and each row starts again from
                // its own Stride offset, so row padding is skipped.
                pos += 3;
            }
        }
    }
}
