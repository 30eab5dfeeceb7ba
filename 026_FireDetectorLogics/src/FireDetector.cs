/*
 * Holds the data types and contracts for a fire detection pipeline. WeightSet keeps three 24x24
 * matrices of doubles and saves or loads them as one flat binary block. RgbPixel reads reference
 * colours from a text file, and FirePixelClassifier scores single pixels as 1 or 0 using fixed
 * bounds on a colour conversion. AnalysisContext carries the motion map, raw frame and image into
 * IDetectionSession.DetectEvent, which answers with a DetectionResult. The two Pack=8 structs
 * describe unmanaged buffers by pointer and size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.RealTimeFrameProviding;
using Localization;
using MacroscopSDK;
using SmokeFireDetector;
using Common;

public class WeightSet 
{
    /// <summary>
    /// Every size check, loop and file offset below uses this value. The step fields are computed
    /// once at type initialisation, so later changes to MatrixSize or the bounds do not update
    /// them.
    /// </summary>
    public static int MatrixSize = 24;
    public static double ValueMax = 110;
    public static double ValueMin = -110;
    public static double ScaleMax = 100;
    public static double ScaleMin = 0;
    /// <summary>
    /// (110 - (-110)) / 24 = 220 / 24, about 9.17 per cell; ScaleStep is likewise 100 / 24, about
    /// 4.17.
    /// </summary>
    public static double ValueStep = (ValueMax - ValueMin) / MatrixSize;
    public static double ScaleStep = (ScaleMax - ScaleMin) / MatrixSize;

    private double[,] matrixA;
    private double[,] matrixB;
    private double[,] matrixC;

    /// <summary>
    /// Leaves all three matrices null, so SaveMatrices returns false until LoadMatrices fills them.
    /// </summary>
    public WeightSet() {}

    /// <summary>
    /// Stores the arrays by reference only when all six dimensions equal MatrixSize. On any
    /// mismatch it returns without an error and the matrices stay null.
    /// </summary>
    public WeightSet(double[,] firstMatrix, double[,] secondMatrix, double[,] thirdMatrix)
    {
      if (firstMatrix.GetLength(0) != MatrixSize || 
          firstMatrix.GetLength(1) != MatrixSize || 
          secondMatrix.GetLength(0) != MatrixSize || 
          secondMatrix.GetLength(1) != MatrixSize ||
          thirdMatrix.GetLength(0) != MatrixSize ||
          thirdMatrix.GetLength(1) != MatrixSize)
        return;
      matrixA = firstMatrix;
      matrixB = secondMatrix;
      matrixC = thirdMatrix;
    }

    public double[,] MatrixA
    {
      get
      {
        return matrixA;
      }
    }

    public double[,] MatrixB
    {
      get
      {
        return matrixB;
      }
    }

    public double[,] MatrixC
    {
      get
      {
        return matrixC;
      }
    }

    /// <summary>
    /// Serialises A, then B, then C, each row by row, as 24 x 24 x 3 = 1728 doubles of 8 bytes,
    /// 13824 bytes in all. This is the order LoadMatrices reads back. Returns false without
    /// touching the file if any matrix is null.
    /// </summary>
    public bool SaveMatrices(string path)
    {
      if (matrixA == null || 
          matrixB == null ||
          matrixC == null)
        return false;
      byte[] bytes;
      // The block is built in memory first, so the file is opened only once the whole payload
      // exists.
      using (MemoryStream memoryStream = new MemoryStream())
      {
        using (BinaryWriter binaryWriter = new BinaryWriter((Stream) memoryStream))
        {
          for (int row = 0; row < MatrixSize; ++row)
          {
            for (int column = 0; column < MatrixSize; ++column)
              binaryWriter.Write(matrixA[row, column]);
          }
          for (int row = 0; row < MatrixSize; ++row)
          {
            for (int column = 0; column < MatrixSize; ++column)
              binaryWriter.Write(matrixB[row, column]);
          }
          for (int row = 0; row < MatrixSize; ++row)
          {
            for (int column = 0; column < MatrixSize; ++column)
              binaryWriter.Write(matrixC[row, column]);
          }
        }
        memoryStream.Flush();
        bytes = memoryStream.ToArray();
      }
      try
      {
        // Write(byte[]) emits the raw bytes with no length prefix, which keeps the file layout
        // identical to the in-memory block.
        using (FileStream fileStream = new FileStream(path, FileMode.OpenOrCreate))
        {
          using (BinaryWriter binaryWriter = new BinaryWriter((Stream) fileStream))
            binaryWriter.Write(bytes);
        }
        return true;
      }
      catch (Exception)
      {
        // Any exception from opening or writing the file is reported only as false.
        return false;
      }
    }

    /// <summary>
    /// Reads the 1728 doubles in the same A, B, C row-major order that SaveMatrices writes. New
    /// zeroed arrays replace the old ones before the file opens. A missing file, or one shorter
    /// than 13824 bytes, throws to the caller instead of returning false, so true is the only value
    /// this method returns.
    /// </summary>
    public bool LoadMatrices(string path)
    {
      matrixA = new double[MatrixSize, MatrixSize];
      matrixB = new double[MatrixSize, MatrixSize];
      matrixC = new double[MatrixSize, MatrixSize];
      using (FileStream fileStream = new FileStream(path, FileMode.Open))
      {
        using (BinaryReader binaryReader = new BinaryReader((Stream) fileStream))
        {
          for (int row = 0; row < MatrixSize; ++row)
          {
            for (int column = 0; column < MatrixSize; ++column)
              matrixA[row, column] = binaryReader.ReadDouble();
          }
          for (int row = 0; row < MatrixSize; ++row)
          {
            for (int column = 0; column < MatrixSize; ++column)
              matrixB[row, column] = binaryReader.ReadDouble();
          }
          for (int row = 0; row < MatrixSize; ++row)
          {
            for (int column = 0; column < MatrixSize; ++column)
              matrixC[row, column] = binaryReader.ReadDouble();
          }
        }
      }
      return true;
    }
}

public class RgbPixel
{
    public byte Red;
    public byte Green;
    public byte Blue;
    public double Hue;
    public double Saturation;

    /// <summary>
    /// Expects one pixel per line as three decimal byte values separated by single spaces, for
    /// example "255 128 0". Only Red, Green and Blue are set, so Hue and Saturation stay 0. A
    /// missing file logs a warning and leaves pixels null.
    /// </summary>
    public static bool TryLoadPixels(string path, out List<RgbPixel> pixels)
    {
      pixels = null;
      if (!File.Exists(path))
      {
        DiagnosticLog.Warn(string.Format("Не существует файла c Rgb компонентами пикселей огня: {0}", (object) path));
        return false;
      }
      pixels = new List<RgbPixel>();
      using (StreamReader streamReader = new StreamReader(path))
      {
        try
        {
          while (!streamReader.EndOfStream)
          {
            string line = streamReader.ReadLine();
            if (line != null)
            {
              // An empty line splits to a single empty string, so byte.Parse throws
              // FormatException and the whole load fails. Only IO and format errors are caught, so
              // a value above 255 or a line with fewer than three parts throws out of the method.
              string[] parts = line.Split(' ');
              byte red = byte.Parse(parts[0]);
              byte green = byte.Parse(parts[1]);
              byte blue = byte.Parse(parts[2]);
              pixels.Add(new RgbPixel()
              {
                Red = red,
                Green = green,
                Blue = blue
              });
            }
          }
        }
        catch (IOException ex)
        {
          DiagnosticLog.LogError((Exception) ex, "Ошибка при чтении Rgb-компонентов пикселей огня");
          // On failure pixels keeps the entries read so far rather than null.
          return false;
        }
        catch (FormatException ex)
        {
          DiagnosticLog.LogError((Exception) ex, "Ошибка при чтении Rgb-компонентов пикселей огня");
          return false;
        }
        finally
        {
          streamReader.Close();
        }
      }
      return true;
    }
}

public class FirePixelClassifier : ColorFeatureExtractor
{
    public override bool IsAvailable()
    {
      return true;
    }

    public override double ScorePixel(byte red, byte green, byte blue)
    {
      double first;
      double second;
      double third;
      // The converter takes channels in blue, green, red order, hence the reversed arguments.
      ColorConverter.ConvertBgr((double) blue, (double) green, (double) red, out first, out second, out third);
      // This is computed before the range test. If second is 0, the double division yields
      // infinity or NaN rather than throwing, and the second >= 5 test then rejects the pixel.
      double ratio = third / second;
      // A pixel scores 1 only when second lies in [5, 40], third lies in [5, 60], and third /
      // second is strictly between 1 and 1.8. For example, second 20 and third 30 give a ratio of
      // 1.5 and score 1, while third 40 gives 2.0 and scores 0.
      return second >= 5.0 && second <= 40.0 && third >= 5.0 && third <= 60.0 && ratio > 1.0 && ratio < 1.8 ? 1.0 : 0.0;
    }
}

public class AnalysisContext
{
    public readonly MotionMap motionMap;
    /// <summary>
    /// Unlike the other two fields, this one is writable, so the frame descriptor can be replaced
    /// after construction.
    /// </summary>
    public PixelBufferDescriptor pixelHeader;
    public readonly ImageData image;

    public AnalysisContext(MotionMap motionMap, PixelBufferDescriptor pixelMatrix, ImageData grayF0ForSvm)
    {
        this.motionMap = motionMap;
        pixelHeader = pixelMatrix;
        image = grayF0ForSvm;
    }
}

public class DetectionResult
{
    public readonly RawEvent DetectorEvent;
    public readonly bool IsAlarm;

    // Public constructors
    public DetectionResult(RawEvent detectorEvent, bool isAlarmEvent)
    {
        DetectorEvent = detectorEvent;
        IsAlarm = isAlarmEvent;
    }
}

/// <summary>
/// Sequential layout with 8-byte packing fixes field order and alignment for passing to unmanaged
/// code. The struct holds only the pointer, not the pixel memory.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct PixelBufferDescriptor
{
    public unsafe byte* Data;
    public int Width;
    public int Height;
    public int Stride;
}

public interface IImageProcessor
{
  DoubleMatrix ProcessFrame(PixelBufferDescriptor frame, DoubleMatrix matrix1, DoubleMatrix matrix2, DoubleMatrix matrix3, DoubleMatrix matrix4, DoubleMatrix matrix5);
}

internal interface IFireFrameConverter
{
  DoubleMatrix ConvertFrame(PixelBufferDescriptor frame);
}

public interface IMotionAnalysis
{
  bool IsValidPoint(int x, int y);

  DoubleMatrix ComputeMotion(PixelBufferDescriptor frame);

  DoubleMatrix ApplyMask(PixelBufferDescriptor frame, DoubleMatrix mask);

  DoubleMatrix Subtract(PixelBufferDescriptor frame, DoubleMatrix matrix);

  DoubleMatrix BuildMaskFromMotion(MotionMap motionMap);

  DoubleMatrix Blend(ImageData firstImage, DoubleMatrix firstWeights, ImageData secondImage, DoubleMatrix secondWeights);

  DoubleMatrix ProcessPixels(PixelBufferDescriptor frame, DoubleMatrix matrix1, DoubleMatrix matrix2, DoubleMatrix matrix3, DoubleMatrix matrix4, DoubleMatrix matrix5);

  Int32Rect GetBoundingRect(DoubleMatrix matrix);

  bool HasMotion(DoubleMatrix matrix);
}

internal interface IRegionLocator
{
  List<Int32Rect> FindRegions(DoubleMatrix matrix);
}

/// <summary>
/// Extends IDisposable, so whoever creates a session is expected to dispose it when finished.
/// </summary>
public interface IDetectionSession : IDisposable
{
    bool IsValidSize(Size size);

    DetectionResult DetectEvent(AnalysisContext context);
}

public struct FireNormalizedRect
{
    public double X;
    public double Y;
    public double Width;
    public double Height;
}

/// <summary>
/// Uses the same packing as PixelBufferDescriptor: a raw pointer plus a Length count, with the
/// bytes themselves held elsewhere.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct ByteBuffer
{
    public unsafe byte* Data;
    public int Length;
}
