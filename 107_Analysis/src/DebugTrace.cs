/*
 * Static helpers that append trace lines to a log file and save bitmaps under one fixed temp
 * directory, without letting I/O errors escape.
 */
using System;
using System.Drawing;
using System.IO;

public class DebugTrace
{
    public const string TempDirectory = "c:/temp/";
    private const string TraceLogFileName = "_trace.log";
    private const string NegativeImageFolder = "TmpNegImg";
    private const string FailedImageFolder = "FailPosImg";
    private static readonly string TraceLogPath = Path.Combine(TempDirectory, TraceLogFileName);
    public static readonly string NegativeImagePath = Path.Combine(TempDirectory, NegativeImageFolder);
    public static readonly string FailedImagePath = Path.Combine(TempDirectory, FailedImageFolder);
    /// <summary>
    /// Any exception from the append is ignored, so tracing never throws to the caller; the
    /// directory is not created here.
    /// </summary>
    public static void WriteLog(string message)
    {
        try
        {
            File.AppendAllText(TraceLogPath, message + Environment.NewLine);
        }
        catch (Exception)
        { }
    }
    public static void SaveImage(System.Drawing.Image image)
    {
        // A random name keeps saved images from overwriting each other; a failed save is written
        // to the trace log instead.
        string path = Path.Combine(FailedImagePath, Path.GetRandomFileName()) + ".bmp";
        try
        {
            image.Save(path);
        }
        catch (Exception ex)
        {
            WriteLog(ex.ToString());
        }
    }
}
