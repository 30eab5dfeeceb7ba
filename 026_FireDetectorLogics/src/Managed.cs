/*
 * Wraps a native smoke detector and a managed fire-detection pipeline behind IDetectionSession so
 * that each can be fed one frame at a time. SmokeDetector loads a classifier through
 * NativeDetector's P/Invoke entry points and maps the score it returns to Nothing, Warning or
 * Alarm. FireDetector chains the stages of an IMotionAnalysis over the current and previous frames
 * and reports fire whenever HasMotion finds it in the resulting boxes. Both expect IsValidSize
 * before DetectEvent, and both turn state transitions into visualisation or alarm events through a
 * private _ProcessNewState.
 */
using Gardalor;
using Gardalor.Analysis;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;

/// <summary>
/// Static P/Invoke bindings to the native detector library, all using the StdCall convention; the
/// detector handle is passed by ref so the native side can write it during init.
/// </summary>
public class NativeDetector
{
    public const string LibraryName = "sfd64.dll";

    /// <summary>
    /// SmokeDetector treats a return value of 0 as success; the classifier path arrives as a
    /// BufferSpan holding a pointer and a byte length.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
    public extern static int InitBigDetector(ref IntPtr detector, int width, int height, ref BufferSpan parameters);

    [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
    public extern static void ProcessBigDetector(ref IntPtr detector, ref PixelBufferDescriptor image);

    [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
    public extern static void GetResultBigDetector(ref IntPtr detector, ref DetectorResult output);

    [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
    public extern static void ClearBigDetector(ref IntPtr detector);

    [DllImport(LibraryName, CallingConvention = CallingConvention.StdCall)]
    public extern unsafe static void TransformBGR2Lab(ref PixelBufferDescriptor image, byte* data);
}

/// <summary>
/// Sequential layout with 8-byte packing mirrors the struct that GetResultBigDetector fills; a
/// default instance is all zeros, so its Score is 0 and its rectangle is empty at the origin.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 8)]
public struct DetectorResult
{
    public double Score;
    public double X;
    public double Y;
    public double Width;
    public double Height;

    public Rect ToRect()
    {
        return new Rect(X, Y, Width, Height);
    }
}

/// <summary>
/// Drives the native smoke detector: one handle per instance, created in IsValidSize and released
/// in Dispose.
/// </summary>
public class SmokeDetector : IDisposable, IDetectionSession
{
    private IntPtr _detector;
    /// <summary>
    /// The previous frame's state, compared in _ProcessNewState to tell a transition from a repeat.
    /// </summary>
    private SmokeFireDetectorLogic.DetectorState _lastState;

    /// <summary>
    /// Set only in IsValidSize; DetectEvent reads a native result only once more than _timeInterval
    /// (one minute) has passed since then, and until then the score stays 0.
    /// </summary>
    private DateTime _lastFrameOnResultTime;
    private readonly TimeSpan _timeInterval = TimeSpan.FromMinutes(1);

    /// <summary>
    /// Scores in [0.7, 0.85) give Warning, scores of 0.85 or more give Alarm, and anything below
    /// 0.7 is Nothing.
    /// </summary>
    private const double SMOKE_THRESHOLD_VISUALIZATION = 0.7;
    private const double SMOKE_THRESHOLD_ALARM = 0.85;

    public const string ClassifierName = "SmokeClassifier";

    private const int SMOKE_LEVEL = 0;

    /// <summary>
    /// Despite its name, this initialises the native detector for the given frame size and returns
    /// true only when InitBigDetector returns 0.
    /// </summary>
    public bool IsValidSize(Size size)
    {
        // Starting the handle at zero lets Dispose skip ClearBigDetector if init never sets it.
        _detector = new IntPtr();
        _lastState = SmokeFireDetectorLogic.DetectorState.Nothing;

        var path = Path.Combine(AppInfoHolder.AppInfo.AppPath, SmokeFireDetectorAnalyst.ResourcesPath, ClassifierName);

        var ctorParams = new BufferSpan();
        ctorParams.Length = path.Length;

        // Each UTF-16 char is cast to one byte, keeping only its low 8 bits; no terminator is
        // added, so the native side relies on Length.
        var pathInBytes = new Byte[ctorParams.Length];

        for (int i = 0; i < ctorParams.Length; ++i)
        {
            pathInBytes[i] = (Byte)path[i];
        }

        bool initialized;

        unsafe
        {
            // The array is pinned only for the duration of InitBigDetector, so the native side
            // must not keep the pointer after the call.
            fixed (byte* p = pathInBytes)
            {
                ctorParams.Data = p;

                int width = (int)Math.Round(size.Width);
                int height = (int)Math.Round(size.Height);

                initialized = NativeDetector.InitBigDetector(ref _detector, width, height, ref ctorParams) == 0;
            }
        }

        _lastFrameOnResultTime = DateTime.Now;

        return initialized;
    }

    /// <summary>
    /// Every frame goes to the native detector, but a result is read only after the one-minute
    /// wait; without a read, the zeroed output maps to Nothing.
    /// </summary>
    public DetectionResult DetectEvent(AnalysisContext input)
    {
        NativeDetector.ProcessBigDetector(ref _detector, ref input.pixelHeader);

        DetectorResult unmanagedOutput = new DetectorResult();

        if (DateTime.Now.Subtract(_lastFrameOnResultTime) > _timeInterval)
        {
            NativeDetector.GetResultBigDetector(ref _detector, ref unmanagedOutput);
        }

        var state = SmokeFireDetectorLogic.DetectorState.Nothing;

        // Example: 0.75 gives Warning, 0.85 or 0.9 gives Alarm, and 0.5 stays Nothing.
        if (unmanagedOutput.Score >= SMOKE_THRESHOLD_VISUALIZATION && unmanagedOutput.Score < SMOKE_THRESHOLD_ALARM)
        {
            state = SmokeFireDetectorLogic.DetectorState.Warning;
        }
        else if (unmanagedOutput.Score >= SMOKE_THRESHOLD_ALARM)
        {
            state = SmokeFireDetectorLogic.DetectorState.Alarm;
        }

        return _ProcessNewState(state, unmanagedOutput.ToRect());
    }


    /// <summary>
    /// A repeated Nothing yields no event, entering Alarm from any other state yields a
    /// SmokeAlarmEvent flagged as an alarm, and every other case yields a SmokeVisualisatorEvent.
    /// Example: the states Nothing, Warning, Alarm, Alarm give no event, a visualisation, an alarm
    /// and then a visualisation.
    /// </summary>
    private DetectionResult _ProcessNewState(SmokeFireDetectorLogic.DetectorState currentState, Rect rect)
    {
        bool isStayed = (currentState == _lastState);

        _lastState = currentState;

        if (isStayed && currentState == SmokeFireDetectorLogic.DetectorState.Nothing)
        {
            return new DetectionResult(null, false);
        }

        Gardalor.RealTimeFrameProviding.RawEvent rawEvent = new SmokeFireDetectorLogic.SmokeVisualisatorEvent(rect, currentState);
        var expert = false;

        if (isStayed == false && currentState == SmokeFireDetectorLogic.DetectorState.Alarm)
        {
            rawEvent = new SmokeFireDetectorLogic.SmokeAlarmEvent(rect);
            expert = true;
        }

        return new DetectionResult(rawEvent, expert);
    }

    /// <summary>
    /// Releases the native detector only when a handle was obtained.
    /// </summary>
    public void Dispose()
    {
        if (_detector != IntPtr.Zero)
        {
            NativeDetector.ClearBigDetector(ref _detector);
        }
    }
}

/// <summary>
/// Runs an IMotionAnalysis pipeline on each frame and reports fire as the Alarm state; it raises an
/// alarm event on entering Alarm only when more than 30 seconds have passed since the last fire
/// frame.
/// </summary>
public class FireDetector : IDisposable, IDetectionSession
{
    private bool _fireDetected = false;
    private readonly IMotionAnalysis _fireDetector;
    private readonly FireDebugWriter _logger;
    private Int32Rect _boundingBox;
    private int _width;
    private int _height;
    /// <summary>
    /// The previous frame and its transform, fed to Blend together with the current ones; both are
    /// null on the first frame.
    /// </summary>
    private ImageData _previousImage;
    private DoubleMatrix _previousLuvTransform;
    /// <summary>
    /// One accumulating stopwatch per timed stage, in the order ComputeMotion, ApplyMask, Subtract;
    /// they are never reset, so their totals cover every frame since construction.
    /// </summary>
    private Stopwatch[] _stopWatches;

    private SmokeFireDetectorLogic.DetectorState _lastState;
    private DateTime _lastFrameOnResultTime;
    private readonly TimeSpan _timeInterval = TimeSpan.FromSeconds(30);
    private const int FRAME_HISTORY = 3;

    public FireDetector(IMotionAnalysis fireDetector, SmokeFireDetector.Server.FireDetectorLogics.FireDebugFlag debugFlag)
    {
        _fireDetector = fireDetector;
        _logger = new FireDebugWriter(debugFlag);

        _stopWatches = new Stopwatch[FRAME_HISTORY];
        for (int i = 0; i < FRAME_HISTORY; ++i)
        {
            _stopWatches[i] = new Stopwatch();
        }
    }

    /// <summary>
    /// Stores the rounded frame size, clears the fire flag and sets the alarm timer to
    /// DateTime.MinValue so that the first fire always raises an alarm; the result comes from
    /// IsValidPoint on that size.
    /// </summary>
    public bool IsValidSize(Size size)
    {
        _fireDetected = false;
        _width = (int)Math.Round(size.Width);
        _height = (int)Math.Round(size.Height);
        _lastFrameOnResultTime = DateTime.MinValue;
        return _fireDetector.IsValidPoint(_width, _height);
    }

    public DetectionResult DetectEvent(AnalysisContext input)
    {
        // Re-runs IsValidSize when the incoming frame size differs from the stored one, which
        // keeps the normalisation below in step with the frame.
        Adjust(input.pixelHeader.Width, input.pixelHeader.Height);

        _stopWatches[0].Start();
        var luvTransform = _fireDetector.ComputeMotion(input.pixelHeader);
        _stopWatches[0].Stop();

        var frameDifference = _fireDetector.BuildMaskFromMotion(input.motionMap);

        _stopWatches[1].Start();
        var processedFrameDifference = _fireDetector.ApplyMask(input.pixelHeader, luvTransform);
        _stopWatches[1].Stop();

        _stopWatches[2].Start();
        var intersection = _fireDetector.Subtract(input.pixelHeader, luvTransform);
        _stopWatches[2].Stop();

        // Blend combines the previous and current frames; the previous pair is overwritten only
        // after every stage has run.
        var processedIntersection = _fireDetector.Blend(_previousImage, _previousLuvTransform, input.image, luvTransform);
        var boundingBoxes = _fireDetector.ProcessPixels(input.pixelHeader, luvTransform, processedFrameDifference, intersection, processedIntersection, frameDifference);
        _boundingBox = _fireDetector.GetBoundingRect(boundingBoxes);
        _fireDetected = _fireDetector.HasMotion(boundingBoxes);

        _logger.DumpDebugImages(input.pixelHeader, luvTransform, processedFrameDifference, intersection, boundingBoxes, _boundingBox);

        _previousImage = input.image;
        _previousLuvTransform = luvTransform;

        // Normalises the bounding box to fractions of the frame. Example: X 32 and Width 64 on a
        // 320-wide frame give 0.1 and 0.2.
        Rect rect = new Rect()
        {
            X = _boundingBox.X / (double)_width,
            Y = _boundingBox.Y / (double)_height,
            Width = _boundingBox.Width / (double)_width,
            Height = _boundingBox.Height / (double)_height
        };

        return _ProcessNewState(_fireDetected, rect);
    }

    /// <summary>
    /// A repeated absence yields no event and continuous fire refreshes the alarm timer. A
    /// transition into fire yields a FireAlarmEvent flagged as an alarm only when more than 30
    /// seconds have passed since the last fire frame, otherwise a FireVisualisatorEvent, and the
    /// frame where fire disappears yields a visualisation with Nothing. Example: fire seen, lost
    /// for 10 seconds and seen again gives one alarm, then only visualisations.
    /// </summary>
    private DetectionResult _ProcessNewState(bool fireFindedNow, Rect rect)
    {
        // The Alarm state is reused here to mean that fire is present.
        var currentState = fireFindedNow ? SmokeFireDetectorLogic.DetectorState.Alarm : SmokeFireDetectorLogic.DetectorState.Nothing;

        bool isStayed = (currentState == _lastState);

        _lastState = currentState;

        if (isStayed && currentState == SmokeFireDetectorLogic.DetectorState.Nothing)
        {
            return new DetectionResult(null, false);
        }

        if (isStayed && currentState == SmokeFireDetectorLogic.DetectorState.Alarm)
        {
            _lastFrameOnResultTime = DateTime.UtcNow;
        }

        Gardalor.RealTimeFrameProviding.RawEvent rawEvent = new SmokeFireDetectorLogic.FireVisualisatorEvent(rect, currentState);

        var expert = false;

        if (isStayed == false && currentState == SmokeFireDetectorLogic.DetectorState.Alarm)
        {
            if (DateTime.UtcNow - _lastFrameOnResultTime > _timeInterval)
            {
                rawEvent = new SmokeFireDetectorLogic.FireAlarmEvent(rect);
                expert = true;
            }
            // Updated on every transition into Alarm, even when no alarm was raised, so the
            // 30-second window restarts from here.
            _lastFrameOnResultTime = DateTime.UtcNow;
        }

        return new DetectionResult(rawEvent, expert);
    }

    public double[] GetTimeConsumption()
    {
        // Each entry is one stage's share of the total measured time, so the entries add up to 1
        // once any time has been measured; before that every entry is 0.
        double[] taskTimeRelative = new double[FRAME_HISTORY];

        // Example: 30, 10 and 60 elapsed ticks total 100 and give 0.3, 0.1 and 0.6.
        long allTaskTime = 0;
        for (int i = 0; i < FRAME_HISTORY; ++i)
        {
            allTaskTime += _stopWatches[i].ElapsedTicks;
        }

        if (allTaskTime == 0)
        {
            return taskTimeRelative;
        }

        for (int i = 0; i < FRAME_HISTORY; ++i)
        {
            taskTimeRelative[i] = _stopWatches[i].ElapsedTicks / (double)allTaskTime;
        }

        return taskTimeRelative;
    }

    /// <summary>
    /// The return value of IsValidSize is ignored here, and _lastState and the previous frame are
    /// kept across the resize.
    /// </summary>
    private void Adjust(int width, int height)
    {
        if (width == _width && height == _height)
        {
            return;
        }

        IsValidSize(new Size(width, height));
    }

    public void Dispose()
    {
    }
}

/// <summary>
/// Holds Width*Height doubles in Data; neither constructor allocates Markers.
/// </summary>
public class DoubleMatrix
{
    public const double Epsilon = 0.01;
    public int Width;
    public int Height;
    public double[] Data;
    public int[] Markers;

    public DoubleMatrix(int argWidth, int argHeight)
    {
        Width = argWidth;
        Height = argHeight;
        Data = new double[Width * Height];
    }

    /// <summary>
    /// Copies Width, Height and the Data values into a new array; Markers is left null rather than
    /// shared.
    /// </summary>
    public DoubleMatrix(DoubleMatrix map)
    {
        Width = map.Width;
        Height = map.Height;
        Data = new double[Width * Height];
        Array.Copy(map.Data, Data, map.Data.Length);
    }
}
