// Stands in for the analysis bricks (the product's native computer vision library and its managed wrapper) in the form
// 008's OpticalFlowAnalyzer calls them: the rotated rectangle extractor, the dense optical flow calculator and the
// optical flow line processor. 043_Bricks holds another version of the wrapper (over interop structures nothing
// defines); this one does the work in managed code.
using System;
using System.Runtime.InteropServices;

/// <summary>A point as shares of a picture's width and height.</summary>
public struct WinPoint
{
    public float X;
    public float Y;
}

/// <summary>A point in a picture's pixels.</summary>
public struct ShortPoint
{
    public short X;
    public short Y;
}

/// <summary>The size in pixels of the rectangle cut around a line (Width along the line).</summary>
public struct LineData
{
    public short Width;
    public short Height;
}

public struct RectExtractorOptions
{
    public int LinedRectHitTestMode;
}

public struct RectExtractorInput
{
    public Image Frame;
    public ShortPoint Center;
    public LineData Size;
    public double AngleDegrees;
}

public struct RectExtractorOutput
{
    public Image Frame;
    internal GCHandle Pixels;
}

public struct FlowFilter
{
    /// <summary>Flow vectors shorter than this (pixels a frame) are taken for none.</summary>
    public float Threshold;
}

public struct FlowEstimation
{
    public FlowFilter Filter;
}

public struct OpticalFlowOptions
{
    public FlowEstimation Estimation;

    /// <summary>0 to 1: how small a change of the picture is taken for motion (1: the smallest).</summary>
    public float Sensitivity;
}

public struct OpticalFlowInput
{
    public Image Frame;
}

/// <summary>The flow of every pixel (pixels a frame), rows of Width values.</summary>
public struct OpticalFlowOutput
{
    public float[] FlowX;
    public float[] FlowY;
    public int Width;
    public int Height;
}

public struct LineProcessorOptions
{
}

public struct LineProcessorInput
{
    public OpticalFlowOutput Flow;
    public WinPoint Point1;
    public WinPoint Point2;
    public int ValueCount;
}

public struct LineProcessorOutput
{
    public float[] Values;
}

namespace Analysis.Bricks
{
    public abstract class SafeData<T> where T : struct
    {
        public T Target;
    }

    /// <summary>A picture in unmanaged memory: 8, 24 or 32 bits a pixel (the bytes a pixel are the row's bytes over its width).</summary>
    public class SafeImage : SafeData<Image>
    {
        public unsafe SafeImage(IntPtr data, int width, int height, int stride, ulong time)
        {
            Target = new Image { DataPointer = (byte*)data, Width = width, Height = height, Stride = stride, Time = time };
        }

        internal SafeImage(Image image)
        {
            Target = image;
        }

        public int Width => Target.Width;

        public int Height => Target.Height;

        /// <summary>The picture's grey levels (the mean of a pixel's colour bytes), row after row.</summary>
        internal unsafe float[] ToGrey()
        {
            var grey = new float[Width * Height];
            int bytesPerPixel = Math.Max(1, Math.Min(4, Target.Stride / Math.Max(1, Width)));
            int colours = Math.Min(bytesPerPixel, 3);
            for (int y = 0; y < Height; y++)
            {
                byte* row = Target.DataPointer + (long)y * Target.Stride;
                for (int x = 0; x < Width; x++)
                {
                    int sum = 0;
                    for (int c = 0; c < colours; c++)
                        sum += row[x * bytesPerPixel + c];
                    grey[y * Width + x] = sum / (float)colours;
                }
            }
            return grey;
        }
    }

    public class SafeRectExtractorData : SafeData<RectExtractorInput>
    {
        public SafeRectExtractorData(SafeImage frame, ShortPoint center, LineData size, double angleDegrees)
        {
            Target = new RectExtractorInput { Frame = frame.Target, Center = center, Size = size, AngleDegrees = angleDegrees };
        }
    }

    public class SafeRectExtractorResult : SafeData<RectExtractorOutput>
    {
        internal SafeRectExtractorResult(RectExtractorOutput target)
        {
            Target = target;
        }

        public SafeImage Frame => new SafeImage(Target.Frame);
    }

    public class SafeOFCData : SafeData<OpticalFlowInput>
    {
        public SafeOFCData(SafeImage frame)
        {
            Target = new OpticalFlowInput { Frame = frame.Target };
        }
    }

    public class SafeOFCResult : SafeData<OpticalFlowOutput>
    {
        internal SafeOFCResult(OpticalFlowOutput target)
        {
            Target = target;
        }
    }

    public class SafeOFLineData : SafeData<LineProcessorInput>
    {
        /// <summary>The flow is sampled at valueCount points along the segment from point1 to point2 (shares of the flow's picture).</summary>
        public SafeOFLineData(SafeOFCResult fullFlow, WinPoint point1, WinPoint point2, int valueCount)
        {
            Target = new LineProcessorInput { Flow = fullFlow.Target, Point1 = point1, Point2 = point2, ValueCount = valueCount };
        }
    }

    public class SafeOFLineResult : SafeData<LineProcessorOutput>
    {
        internal SafeOFLineResult(LineProcessorOutput target)
        {
            Target = target;
        }

        public int FlowVectorSize => Target.Values == null ? 0 : Target.Values.Length;

        public float this[int index] => Target.Values[index];
    }

    public abstract class Initializable<OPT> where OPT : struct
    {
        protected OPT Options;

        public virtual void Initialize(OPT opt)
        {
            Options = opt;
        }
    }

    public abstract class Processor<OPT, INPT, OUTPT> : Initializable<OPT> where OPT : struct where INPT : struct where OUTPT : struct
    {
        public abstract SafeData<OUTPT> Process(SafeData<INPT> data);

        public virtual void DisposeResult(SafeData<OUTPT> res)
        {
        }
    }

    public abstract class Updatable<OPT, INPT, OUTPT> : Initializable<OPT> where OPT : struct where INPT : struct where OUTPT : struct
    {
        protected UpdateState state = UpdateState.Preparing;

        public abstract void Update(SafeData<INPT> data);

        /// <summary>Preparing until the processing has a result (Ready).</summary>
        public virtual UpdateState GetState()
        {
            return state;
        }

        public abstract SafeData<OUTPT> GetResult();
    }

    /// <summary>
    /// Cuts the rectangle of the given size, centred on the given pixel and turned by the given angle, out of a picture
    /// as a grey picture of its own (its rows along the rectangle's width), sampling the nearest pixels.
    /// </summary>
    public sealed class CVRectExtractor : Processor<RectExtractorOptions, RectExtractorInput, RectExtractorOutput>
    {
        public override unsafe SafeData<RectExtractorOutput> Process(SafeData<RectExtractorInput> data)
        {
            var input = data.Target;
            var grey = new SafeImage(input.Frame).ToGrey();
            int width = Math.Max(1, (int)input.Size.Width), height = Math.Max(1, (int)input.Size.Height);
            var pixels = new byte[width * height];
            double angle = input.AngleDegrees * Math.PI / 180.0, cos = Math.Cos(angle), sin = Math.Sin(angle);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    double u = x - width / 2.0, v = y - height / 2.0;
                    int sx = (int)Math.Round(input.Center.X + u * cos - v * sin);
                    int sy = (int)Math.Round(input.Center.Y + u * sin + v * cos);
                    if (sx >= 0 && sy >= 0 && sx < input.Frame.Width && sy < input.Frame.Height)
                        pixels[y * width + x] = (byte)grey[sy * input.Frame.Width + sx];
                }
            }
            var pin = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            var frame = new Image { DataPointer = (byte*)pin.AddrOfPinnedObject(), Width = width, Height = height, Stride = width, Time = input.Frame.Time };
            return new SafeRectExtractorResult(new RectExtractorOutput { Frame = frame, Pixels = pin });
        }

        public override void DisposeResult(SafeData<RectExtractorOutput> res)
        {
            if (res != null && res.Target.Pixels.IsAllocated)
                res.Target.Pixels.Free();
        }
    }

    /// <summary>
    /// The dense optical flow between the last two pictures it was given: each pixel's motion (from the previous picture
    /// to the last) is the shift, within SearchRadius pixels, that best matches the block around it (least sum of
    /// absolute differences); where the block changed less than the noise level (from the sensitivity), or no shift
    /// matches clearly better than none, or the motion is under the options' threshold, there is none. Values chosen:
    /// blocks of 7x7 pixels, shifts up to 5 pixels, computed on every second pixel of every second row.
    /// </summary>
    public sealed class CVDenseOpticalFlowCalculator : Updatable<OpticalFlowOptions, OpticalFlowInput, OpticalFlowOutput>
    {
        private const int Window = 3;
        private const int SearchRadius = 5;
        private const int Step = 2;

        private float[] _previous;
        private int _width, _height;
        private OpticalFlowOutput _result;

        public override void Update(SafeData<OpticalFlowInput> data)
        {
            var image = new SafeImage(data.Target.Frame);
            var current = image.ToGrey();
            if (_previous == null || image.Width != _width || image.Height != _height)
            {
                _previous = current;
                _width = image.Width;
                _height = image.Height;
                state = UpdateState.Preparing;
                return;
            }
            _result = ComputeFlow(_previous, current);
            _previous = current;
            state = UpdateState.Ready;
        }

        public override SafeData<OpticalFlowOutput> GetResult()
        {
            return new SafeOFCResult(_result);
        }

        private OpticalFlowOutput ComputeFlow(float[] previous, float[] current)
        {
            var flowX = new float[_width * _height];
            var flowY = new float[_width * _height];
            float noise = 2f + (1f - Math.Max(0f, Math.Min(1f, Options.Sensitivity))) * 10f;
            int area = (2 * Window + 1) * (2 * Window + 1);
            for (int y = 0; y < _height; y += Step)
            {
                for (int x = 0; x < _width; x += Step)
                {
                    float still = BlockDifference(previous, current, x, y, 0, 0);
                    if (still / area < noise)
                        continue;
                    float best = still;
                    int bestX = 0, bestY = 0;
                    for (int dy = -SearchRadius; dy <= SearchRadius; dy++)
                    {
                        for (int dx = -SearchRadius; dx <= SearchRadius; dx++)
                        {
                            float difference = BlockDifference(previous, current, x, y, dx, dy);
                            if (difference < best)
                            {
                                best = difference;
                                bestX = dx;
                                bestY = dy;
                            }
                        }
                    }
                    if (best > still * 0.8f || Math.Sqrt(bestX * bestX + bestY * bestY) < Options.Estimation.Filter.Threshold)
                        continue;
                    for (int fy = y; fy < Math.Min(y + Step, _height); fy++)
                    {
                        for (int fx = x; fx < Math.Min(x + Step, _width); fx++)
                        {
                            flowX[fy * _width + fx] = -bestX;
                            flowY[fy * _width + fx] = -bestY;
                        }
                    }
                }
            }
            return new OpticalFlowOutput { FlowX = flowX, FlowY = flowY, Width = _width, Height = _height };
        }

        /// <summary>How much the block around (x, y) of the current picture differs from the previous picture's shifted by (dx, dy).</summary>
        private float BlockDifference(float[] previous, float[] current, int x, int y, int dx, int dy)
        {
            float sum = 0;
            for (int wy = -Window; wy <= Window; wy++)
            {
                int cy = Clamp(y + wy, _height), py = Clamp(y + wy + dy, _height);
                for (int wx = -Window; wx <= Window; wx++)
                {
                    int cx = Clamp(x + wx, _width), px = Clamp(x + wx + dx, _width);
                    sum += Math.Abs(current[cy * _width + cx] - previous[py * _width + px]);
                }
            }
            return sum;
        }

        private static int Clamp(int value, int size)
        {
            return value < 0 ? 0 : value >= size ? size - 1 : value;
        }
    }

    /// <summary>
    /// The flow across a line: at each of the requested points along it, the mean flow of the 3x3 pixels there projected
    /// on the line's normal (positive to the left of the line's direction, as GeometryHelpers.ProjectOnLine gives it).
    /// </summary>
    public sealed class CVOpticalFlowLineProcessor : Processor<LineProcessorOptions, LineProcessorInput, LineProcessorOutput>
    {
        public override SafeData<LineProcessorOutput> Process(SafeData<LineProcessorInput> data)
        {
            var input = data.Target;
            var flow = input.Flow;
            var values = new float[Math.Max(0, input.ValueCount)];
            double x1 = input.Point1.X * flow.Width, y1 = input.Point1.Y * flow.Height;
            double x2 = input.Point2.X * flow.Width, y2 = input.Point2.Y * flow.Height;
            double length = Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1));
            if (length == 0 || flow.FlowX == null)
                return new SafeOFLineResult(new LineProcessorOutput { Values = values });
            double ux = (x2 - x1) / length, uy = (y2 - y1) / length;
            for (int i = 0; i < values.Length; i++)
            {
                double t = values.Length == 1 ? 0.5 : i / (double)(values.Length - 1);
                int cx = (int)(x1 + (x2 - x1) * t), cy = (int)(y1 + (y2 - y1) * t);
                double sumX = 0, sumY = 0;
                int count = 0;
                for (int y = cy - 1; y <= cy + 1; y++)
                {
                    for (int x = cx - 1; x <= cx + 1; x++)
                    {
                        if (x < 0 || y < 0 || x >= flow.Width || y >= flow.Height)
                            continue;
                        sumX += flow.FlowX[y * flow.Width + x];
                        sumY += flow.FlowY[y * flow.Width + x];
                        count++;
                    }
                }
                if (count > 0)
                    values[i] = (float)((ux * sumY - uy * sumX) / count);
            }
            return new SafeOFLineResult(new LineProcessorOutput { Values = values });
        }
    }
}
