/*
 * Helpers for a counting pipeline: shrinking frames to analysis size, converting 3-byte-per-pixel
 * images to grayscale or to a Bitmap, smoothing numeric series with clipped moving averages, and
 * writing series, counts and padded file names. The methods share no state. Each call works only
 * on its arguments, apart from the fixed log file that WriteNumOfPeopleToFile appends to.
 */
using System;
using System.Drawing;
using System.IO;
using Gardalor;
using Gardalor.Analysis;

public static class ImageUtils
{
    public static ImageData DownscaleForAnalysis(ImageData imageData)
    {
        // Each ratio is the source size over the analysis size, rounded and clamped to at least 1.
        // Example: 1280x720 gives ratios 4 and 3 and a 320x240 result. Width 400 rounds 1.25 to 1
        // and stays 400. Width 100 rounds to 0, which the clamp lifts to 1.
        var heightRatio = Math.Max(1, (int)Math.Round(imageData.Size.Height / 240.0 / 2.0 * 2.0));
        var widthRatio = Math.Max(1, (int) Math.Round(imageData.Size.Width / 320.0 /2.0 * 2.0));
        var newImageSize = new Size {Width = imageData.Size.Width / widthRatio, 
                                     Height=imageData.Size.Height/ heightRatio};

        var resiziedImage = ImageResizer.ResizeBilinear_8u_C3_Bitmap(imageData,
                                                                     newImageSize,
                                                                     IppScaleQuality.Low);
        return resiziedImage;
    }

    /// <summary>
    /// Assumes tightly packed 3-byte pixels: pixel i starts at byte i*3, and Stride is ignored.
    /// Each pixel's bytes are handed to the converter in reverse storage order.
    /// </summary>
    public static byte[] ToGrayscaleBytes(ImageData imageData)
    {
        var srcWidthInPixels = imageData.Size.Width;
        var srcHeighInPixels = imageData.Size.Height;
        
        var dstComponentsSize = srcWidthInPixels * srcHeighInPixels;
        var srcData = imageData.Data;

        var ret = new byte[dstComponentsSize];
        for (int i = 0; i < dstComponentsSize; i++)
        {
            int pos = i * 3;
            ret[i] = (byte)GrayscaleConverter.RgbToByte(srcData[pos + 2], srcData[pos + 1], srcData[pos], 0);
        }
        return ret;
    }

    public static Bitmap ToBitmap(ImageData imageData)
    {
        var datapixels = imageData.Data;
        int height = imageData.Size.Height;
        int width = imageData.Size.Width;

        return BitmapFactory.ConvertIppBitmap_8u_C3_Bitmap(width, height, datapixels);
    }

    /// <summary>
    /// BitPerPixel and Stride are copied from the source unchanged. Only Data is replaced with the
    /// converter's output.
    /// </summary>
    public static ImageData ConvertToThreeChannel(ImageData imageData)
    {
        var image = new ImageData
                       {
                           BitPerPixel = imageData.BitPerPixel,
                           Size = imageData.Size,
                           Stride = imageData.Stride,
                           Timestamp = imageData.Timestamp
                       };

        var byteData = imageData.Data;
        var width = imageData.Size.Width;
        var height = imageData.Size.Height;

        var pBR = ImageConverter.ConvertByteDataToRGB(width, height, byteData, 3);
        image.Data = pBR;
        return image;
    }

    public static void SaveSeriesToFile (double[] array1, double[] array2, string filenameToPrint, string addr)
    {

        // The two strings are concatenated with no separator, so addr must already end in one.
        string filename = addr + filenameToPrint;
        var stream = new StreamWriter(filename);
        try
        {
            // Writes one line per index of array1, as "index; a; b". array2 must be at least as
            // long as array1.
            for (int i = 0; i < array1.Length; i++)
            {
                stream.WriteLine(Convert.ToString(i) + "; " + Convert.ToString(array1[i]) + "; " + Convert.ToString(array2[i]));
               
            }
        }
        finally
        {
            stream.Close();
        }
    }


    /// <summary>
    /// Keeps samples whose magnitude is between 2 and 20 inclusive and zeroes the rest. Example: -5
    /// stays, while 1.5 and 25 become 0. The result is then smoothed with a window reaching 4
    /// samples each side.
    /// </summary>
    public static double[] Output_noise_removal(double[] array1)
    {

        var arrayLength = array1.Length;
        var arrayOut    = new double[arrayLength];
        double[] arrayOut1;

        for (var i = 0; i < arrayLength; i++)
        {
            if (Math.Abs(array1[i]) < 2 || Math.Abs(array1[i]) > 20)
                arrayOut[i] = 0;
            else
            {
                arrayOut[i] = array1[i];
            }
        }
        arrayOut1 = Convolve(arrayOut, 4); // LOW PASS FILTER
        return arrayOut1;
    }

    /// <summary>
    /// Centred moving average over [i-filtWidth, i+filtWidth], clipped to the array. The divisor
    /// counts only the samples actually inside the array. Example: length 10, width 4: i=0 averages
    /// indices 0..4 (scale 0.2), and i=5 averages 1..9 (scale 1/9). An empty array returns an empty
    /// array.
    /// </summary>
    public static double[] Convolve(double[] array1, int filtWidth)
    {

        var arrayLength = array1.Length;
        var arrayOut    = new double[arrayLength];

        for (var i = 0; i < arrayLength; i++)
        {

            arrayOut[i] = 0;
            var startInd = i - filtWidth > 0 ? i - filtWidth : 0;
            var endInd   = i + filtWidth < arrayLength ? i + filtWidth : arrayLength - 1;
            var scale    = 1.0 / (endInd - startInd + 1);
            for (int n = startInd; n < endInd + 1; n++)
            {
                arrayOut[i] += array1[n]*scale;
            }
        }

        return arrayOut;
    }

    /// <summary>
    /// Gives the same result as Convolve. It sums the part left of i, then i itself, then the part
    /// right of i, all with the same clipped divisor.
    /// </summary>
    public static double[] WindowedAverage(double[] array1, int filtWidth)
    {
        var arrayLength = array1.Length;
        var arrayOut = new double[arrayLength];

        for (var i = 0; i < arrayLength; i++)
        {

            arrayOut[i] = 0;
            var startInd = i - filtWidth > 0 ? i - filtWidth : 0;
            var endInd = i + filtWidth < arrayLength ? i + filtWidth : arrayLength - 1;

            for (int n = startInd; n < i; n++)
            {

                double scale = 1.0 / (endInd - startInd + 1);
                arrayOut[i] += scale * array1[n];

            }
            arrayOut[i] += array1[i] / (endInd - startInd + 1);

            for (int n = i + 1; n < endInd + 1; n++)
            {
                double scale = 1.0 / (endInd - startInd + 1);
                arrayOut[i] += scale * array1[n];
            }
        }

        return arrayOut;
    }

    public static void  WriteNumOfPeopleToFile(int valIn, int valOut, int frameSize, int patchCount)
    {
       var pathToFile = "D:\\CustomersCounter\\data\\NumOfPeople.txt";
       // Opens in append mode, so each call adds one "frameSize+patchCount; in; out" line to a
       // fixed absolute path.
       var file = new StreamWriter(pathToFile, true);
       file.WriteLine(Convert.ToString(frameSize + patchCount) + "; " + Convert.ToString(valIn) + "; " + Convert.ToString(valOut));
       file.Close();
    }

    /// <summary>
    /// Pads num to six digits. Example: 42 gives name + "000042" + str. For 100000 or more no
    /// branch matches, and name is returned alone, without num or str.
    /// </summary>
    public static string BuildPaddedFileName(string name, int num, string str)
    {
        var filename = name;

        if (num < 10)
        {
          filename = name + "00000" + Convert.ToString(num) + str;
        }
        if (num > 9 & num < 100)
        {
          filename = name = name + "0000" + Convert.ToString(num) + str;
        }
        if (num > 99 & num < 1000)
        {
          filename = name + "000" + Convert.ToString(num) + str;
        }
        if (num > 999 & num < 10000)
        {
          filename = name + "00" + Convert.ToString(num) + str;
        }
        if (num > 9999 & num < 100000)
        {
          filename = name + "0" + Convert.ToString(num) + str;
        }
        return filename;
    }
}
