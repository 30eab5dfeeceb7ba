/*
 * Declares the data carriers and contracts of the frame-analysis pipeline. A per-frame context
 * bundles motion, region and image data. Mask-producing stages, filters and chains exchange
 * AlarmDetection values. A detector session turns a context into an alarm event. The raw frame
 * structs carry unmanaged pointers and contain no logic.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.ContentAnalysis;
using Gardalor.Localization;
using Gardalor.RealTimeFrameProviding;

public class FrameAnalysisContext
{
    public readonly MotionMap Motion;
    /// <summary>
    /// Unlike the other two fields, this one is not readonly, so the region frame can be replaced
    /// after the context is built.
    /// </summary>
    public RawColorFrame Roi;

    public readonly ImageData Frame;
    
    public FrameAnalysisContext(MotionMap motion, RawColorFrame roi, ImageData frame)
    {
        Motion = motion;
        Roi = roi;
        Frame = frame;
        
    }
}

public class DetectorAlarmEvent
{
    public readonly RawEvent DetectorEvent;

    public readonly bool IsAlarmEvent;

    public DetectorAlarmEvent(RawEvent detectorEvent, bool isAlarmEvent)
    {
        DetectorEvent = detectorEvent;
        IsAlarmEvent = isAlarmEvent;
    }
}

interface IRegionProvider
{
    System.Collections.Generic.List<System.Windows.Int32Rect> GetRegions(AlarmDetection body);
}

public interface IMotionFilter
{
    AlarmDetection Process(RawColorFrame p0, AlarmDetection p1, AlarmDetection p2, AlarmDetection p3, AlarmDetection p4, AlarmDetection p5);
}

public interface IChain
{
    bool IsInBounds(int p0, int p1);
    AlarmDetection CreateMask(RawColorFrame p0);
    AlarmDetection Blend(RawColorFrame p0, AlarmDetection p1);
    AlarmDetection Subtract(RawColorFrame p0, AlarmDetection p1);
    AlarmDetection BuildMask(MotionMap p0);
    AlarmDetection Diff(ImageData p0, AlarmDetection p1, ImageData p2, AlarmDetection p3);
    AlarmDetection Filter(RawColorFrame p0, AlarmDetection p1, AlarmDetection p2, AlarmDetection p3, AlarmDetection p4, AlarmDetection p5);
    Int32Rect ToRect(AlarmDetection p0);
    bool IsEmpty(AlarmDetection p0);
}

internal interface IStageProcessor
{
    AlarmDetection Apply(RawColorFrame p0);
}

/// <summary>
/// Sequential layout with 8-byte packing fixes the field order and alignment, so the struct matches
/// an unmanaged struct with the same fields when it is passed by pointer.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public unsafe struct RawColorFrame
{
    public byte* Data;//указатель на данные

    public int Width;

    public int Height;

    /// <summary>
    /// Bytes per row can exceed the pixel bytes because of padding. Row y therefore starts at Data
    /// + y * Stride, not at Data + y * Width.
    /// </summary>
    public int Stride;//смещение для перехода на новую строку данных
}

/// <summary>
/// Uses the same fixed layout as RawColorFrame: a raw pointer paired with its length in a single
/// unmanaged-compatible struct.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public unsafe struct ScanlineBuffer
{
    public byte* Pointer;

    public int Length;
}

public struct NormalizedBox
{
    public double MinX;

    public double MinY;

    public double MaxX;

    public double MaxY;
}

/// <summary>
/// Sessions are disposable, so whoever creates a session must dispose it once detection is
/// finished.
/// </summary>
public interface IDetectorSession : IDisposable
{
    bool Fits(Size p0);
    DetectorAlarmEvent Detect(FrameAnalysisContext p0);
}
