/*
 * Describes a video decoding engine by its GpuVideoDecoderTypes value and turns that value into a
 * fixed set of figures: a display name, a Boolean exposed as SupportsHighDefinition, the largest
 * frame size, a stream count and a throughput. Create hands the type to the private constructor,
 * whose switch fills the read-only fields once; the public properties only read them back. The
 * throughput comes from CostMemOperation, which combines a frame multiplier, a reference frame
 * size and a fixed rate of 25. Two engines count as equal when their type values match, whatever
 * their other fields hold.
 */
using System;
using System.Text;
using Gardalor;
using Decoders.Windows.Format.CodecWrapper.Gpu;

#region Description of the internal instance of a GPU Video Decoder type

internal class DecoderEngine : IEquatable<DecoderEngine>
{
    /// <summary>
    /// The only field Equals compares; each constructor sets it once.
    /// </summary>
    private readonly GpuVideoDecoderTypes Id;

    /// <summary>
    /// The only way to reach the type-driven constructor, which is private; each call builds a new
    /// instance.
    /// </summary>
    public static DecoderEngine Create(GpuVideoDecoderTypes gpuType)
    { return new DecoderEngine(gpuType); }

    public string Name { get { return nameSuffix; } }

    public bool SupportsHighDefinition { get { return gpu; } }

    public int MaxWidth { get { return MaxSize.Width; } }

    public int MaxHeight { get { return MaxSize.Height; } }

    /// <summary>
    /// Returns decodingCost as the switch set it for the type, for example 8 for PureVideoGen5
    /// through Gen8.
    /// </summary>
    public int MaxStreams { get { return decodingCost; } }

    /// <summary>
    /// Returns the figure CostMemOperation worked out at construction, not a measured rate.
    /// </summary>
    public double MegapixelsPerSecond { get { return memOperationCost; } }

    /// <summary>
    /// Compares only the decoder type, so two instances built for the same type are equal; other
    /// must not be null, because its Id is read directly.
    /// </summary>
    public bool Equals(DecoderEngine other)
    { return Id.Equals(other.Id); }

    /// <summary>
    /// Both dimensions must be positive and no larger than the stored maximum; with a 1920x1080
    /// limit, 1920x1080 passes while 3840x2160 or 0x720 fails.
    /// </summary>
    public bool IsResolutionSupported(int w, int h)
    { return ((w > 0) && (h > 0) && (w <= MaxWidth) && (h <= MaxHeight)); }

    #region Private part (storage & construction)

    /// <summary>
    /// Passed as the gpuFps argument of every CostMemOperation call in the switch.
    /// </summary>
    private const Int32 maxCpuAllowedDecodedFramesCost = 25;

    private static readonly Int32Size matBlackMaxSize = new Int32Size(3840, 2160);

    private static readonly Int32Size maxSize720 = new Int32Size(1280, 720);

    private static readonly Int32Size maxSize1080 = new Int32Size(1920, 1080);

    private readonly string nameSuffix;

    private readonly bool gpu;

    private readonly Int32Size MaxSize;

    private readonly int decodingCost;

    private readonly double memOperationCost;

    /// <summary>
    /// Sets the same values as the switch's default branch, but Create never calls this
    /// constructor.
    /// </summary>
    public DecoderEngine()
    {
        Id = GpuVideoDecoderTypes.Unknown;
        nameSuffix = "Unknown/NoEngine";
        gpu = false;
        MaxSize = Int32Size.Empty;
        decodingCost = 0;
        memOperationCost = 0.0;
    }

    DecoderEngine(GpuVideoDecoderTypes gpuType)
    {
        Id = gpuType;
        // Each branch assigns the readonly fields; a branch that only breaks leaves them at their
        // type defaults.
        switch (Id)
        {
            // For these types only Id is assigned: gpu stays false, nameSuffix stays null,
            // decodingCost and memOperationCost stay 0, and MaxSize keeps its type's default
            // rather than Int32Size.Empty.
            case GpuVideoDecoderTypes.Unknown:
            case GpuVideoDecoderTypes.NoEngine:
            case GpuVideoDecoderTypes.Uvd4:
            case GpuVideoDecoderTypes.Uvd5:
            case GpuVideoDecoderTypes.Uvd6:
            case GpuVideoDecoderTypes.S3Chromotion:
                break;

            case GpuVideoDecoderTypes.Uvd:
                gpu = true;
                nameSuffix = "Universal_Video_Decoder";
                MaxSize = maxSize1080;
                decodingCost = 2;
                // 25 fps × 1280×720 pixels × 2 = 46.08 megapixels per second; Uvd2 and Uvd3 below
                // get the same figure.
                memOperationCost = CostMemOperation(2, maxSize720, maxCpuAllowedDecodedFramesCost);
                break;

            case GpuVideoDecoderTypes.Uvd2:
                gpu = true;
                nameSuffix = "Universal_Video_Decoder 2";
                MaxSize = maxSize1080;
                decodingCost = 2;
                memOperationCost = CostMemOperation(2, maxSize720, maxCpuAllowedDecodedFramesCost);
                break;

            case GpuVideoDecoderTypes.Uvd3:
                gpu = true;
                nameSuffix = "Universal_Video_Decoder 3";
                MaxSize = maxSize1080;
                decodingCost = 2;
                memOperationCost = CostMemOperation(2, maxSize720, maxCpuAllowedDecodedFramesCost);
                break;

            case GpuVideoDecoderTypes.PureVideoGen2:
                gpu = true;
                nameSuffix = "The Second Generation PureVideo HD";
                MaxSize = maxSize1080;
                decodingCost = 4;
                // 25 × 1920×1080 × 2 = 103.68 megapixels per second, the same figure as Gen3,
                // IntelQuickSync and IntelClearVideo below.
                memOperationCost = CostMemOperation(2, maxSize1080, maxCpuAllowedDecodedFramesCost);
                break;

            // Gen3 and Gen3Plus share one branch and so one name and set of figures, though Equals
            // still tells them apart by Id.
            case GpuVideoDecoderTypes.PureVideoGen3Plus:
            case GpuVideoDecoderTypes.PureVideoGen3:
                gpu = true;
                nameSuffix = "The Third Generation PureVideo HD";
                MaxSize = maxSize1080;
                decodingCost = 4;
                memOperationCost = CostMemOperation(2, maxSize1080, maxCpuAllowedDecodedFramesCost);
                break;

            case GpuVideoDecoderTypes.PureVideoGen4:
                gpu = true;
                nameSuffix = "The Fourth Generation PureVideo HD";
                MaxSize = maxSize1080;
                decodingCost = 6;
                // A multiplier of 3 gives 25 × 1920×1080 × 3 = 155.52 megapixels per second.
                memOperationCost = CostMemOperation(3, maxSize1080, maxCpuAllowedDecodedFramesCost);
                break;

            // These four types share one name; they allow 3840x2160 frames, yet the cost still
            // uses the 1080 frame: 25 × 1920×1080 × 4 = 207.36.
            case GpuVideoDecoderTypes.PureVideoGen8:
            case GpuVideoDecoderTypes.PureVideoGen7:
            case GpuVideoDecoderTypes.PureVideoGen6:
            case GpuVideoDecoderTypes.PureVideoGen5:
                gpu = true;
                nameSuffix = "The Fifth Generation PureVideo HD";
                MaxSize = matBlackMaxSize;
                decodingCost = 8;
                memOperationCost = CostMemOperation(4, maxSize1080, maxCpuAllowedDecodedFramesCost);
                break;

            case GpuVideoDecoderTypes.IntelQuickSync:
                // This branch sets gpu to false, so SupportsHighDefinition reports false even
                // though the other figures match IntelClearVideo.
                gpu = false;
                nameSuffix = "Intel Quick Sync First Generation";
                MaxSize = maxSize1080;
                decodingCost = 4;
                memOperationCost = CostMemOperation(2, maxSize1080, maxCpuAllowedDecodedFramesCost);
                break;

            case GpuVideoDecoderTypes.IntelClearVideo:
                gpu = true;
                nameSuffix = "Intel Clear Video HD First Generation";
                MaxSize = maxSize1080;
                decodingCost = 4;
                memOperationCost = CostMemOperation(2, maxSize1080, maxCpuAllowedDecodedFramesCost);
                break;

            case GpuVideoDecoderTypes.IntelQuickSync2:
                gpu = true;
                nameSuffix = "Intel Quick Sync Second Generation";
                MaxSize = matBlackMaxSize;
                decodingCost = 16;
                // A multiplier of 8 gives 25 × 1920×1080 × 8 = 414.72 megapixels per second,
                // shared with the third generation below.
                memOperationCost = CostMemOperation(8, maxSize1080, maxCpuAllowedDecodedFramesCost);
                break;

            case GpuVideoDecoderTypes.IntelQuickSync3:
                gpu = true;
                nameSuffix = "Intel Quick Sync Third Generation (Haswell)";
                MaxSize = matBlackMaxSize;
                decodingCost = 16;
                memOperationCost = CostMemOperation(8, maxSize1080, maxCpuAllowedDecodedFramesCost);
                break;

            // Reached for any type value that no case above names.
            default:
                // Unknown/NoEngine
                gpu = false;
                nameSuffix = "Unknown/NoEngine";
                MaxSize = Int32Size.Empty;
                decodingCost = 0;
                memOperationCost = 0.0;
                break;
        }
    }

    /// <summary>
    /// Returns gpuFps × height × width × multiplier divided by one million; a zero or negative
    /// multiplier returns 0 before the size is read.
    /// </summary>
    private static double CostMemOperation(int multiplier, Int32Size size, double gpuFps)
    {
        if (multiplier <= 0)
            return 0.0;
        // return the throughput in megapixels per second
        return (((gpuFps * (size.Height * size.Width)) * multiplier) / 1000000.0);
    }

    #endregion Private part (storage & construction)

}

#endregion
