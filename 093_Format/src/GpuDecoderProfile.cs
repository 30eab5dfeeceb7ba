/*
 * Describes the hardware video decoding engine of a GPU by its decoder type: the maximum frame
 * size, reference frame count, a throughput figure and whether the engine is supported.
 * FromDecoderType is the only public way to get a filled profile; it runs a switch that sets all
 * values at once from fixed constants. The parameterless constructor gives an empty, unsupported
 * profile. Instances are immutable, and SupportsResolution and Equals read only the stored fields.
 */
using System;
using Decoders.Windows.Format.CodecWrapper.Gpu;

internal class GpuDecoderProfile : IEquatable<GpuDecoderProfile>
{
    /// <summary>
    /// Frame rate used for every throughput figure in the switch below.
    /// </summary>
    private const int DefaultFrameRate = 25;
    private readonly GpuVideoDecoderTypes _decoderType;
    private readonly FrameSize _maxResolution;
    private readonly int _referenceFrames;
    private readonly string _name;
    private readonly bool _isSupported;
    /// <summary>
    /// Frame rate times pixel count times a per-type factor, divided by one million; see
    /// CalculateThroughput.
    /// </summary>
    private readonly double _maxThroughput;

    public GpuDecoderProfile()
    {
        _decoderType = GpuVideoDecoderTypes.Unknown;
        _isSupported = false;
        _name = "Unknown/NoEngine";
        _maxResolution = FrameSize.Empty;
        _referenceFrames = 0;
        _maxThroughput = 0;
    }

    /// <summary>
    /// Each call builds a new instance; two profiles from the same type are equal under Equals but
    /// are not the same object.
    /// </summary>
    private GpuDecoderProfile(GpuVideoDecoderTypes type)
    {
        _decoderType = type;

        switch (_decoderType)
        {
            case GpuVideoDecoderTypes.Uvd:
                _isSupported = true;
                _name = "Universal_Video_Decoder";
                _maxResolution = Resolution1080p;
                _referenceFrames = 2;
                // 25 × 1280 × 720 × 2 / 1,000,000 = 46.08, the value shared by all three Uvd
                // types.
                _maxThroughput = CalculateThroughput(2,
                    Resolution720p, DefaultFrameRate);
                break;
            case GpuVideoDecoderTypes.Uvd2:
                _isSupported = true;
                _name = "Universal_Video_Decoder 2";
                _maxResolution = Resolution1080p;
                _referenceFrames = 2;
                _maxThroughput = CalculateThroughput(2,
                    Resolution720p, DefaultFrameRate);
                break;
            case GpuVideoDecoderTypes.Uvd3:
                _isSupported = true;
                _name = "Universal_Video_Decoder 3";
                _maxResolution = Resolution1080p;
                _referenceFrames = 2;
                _maxThroughput = CalculateThroughput(2,
                    Resolution720p, DefaultFrameRate);
                break;
            case GpuVideoDecoderTypes.PureVideoGen2:
                _isSupported = true;
                _name = "The Second Generation PureVideo HD";
                _maxResolution = Resolution1080p;
                _referenceFrames = 4;
                // 25 × 1920 × 1080 × 2 / 1,000,000 = 103.68; factor 3 gives 155.52, factor 4 gives
                // 207.36 and factor 8 gives 414.72.
                _maxThroughput = CalculateThroughput(2,
                    Resolution1080p, DefaultFrameRate);
                break;
            case GpuVideoDecoderTypes.PureVideoGen3:
            // Gen3 and Gen3Plus get identical values, yet Equals still tells them apart because it
            // compares the stored type.
            case GpuVideoDecoderTypes.PureVideoGen3Plus:
                _isSupported = true;
                _name = "The Third Generation PureVideo HD";
                _maxResolution = Resolution1080p;
                _referenceFrames = 4;
                _maxThroughput = CalculateThroughput(2,
                    Resolution1080p, DefaultFrameRate);
                break;
            case GpuVideoDecoderTypes.PureVideoGen4:
                _isSupported = true;
                _name = "The Fourth Generation PureVideo HD";
                _maxResolution = Resolution1080p;
                _referenceFrames = 6;
                _maxThroughput = CalculateThroughput(3,
                    Resolution1080p, DefaultFrameRate);
                break;
            case GpuVideoDecoderTypes.PureVideoGen5:
            case GpuVideoDecoderTypes.PureVideoGen6:
            case GpuVideoDecoderTypes.PureVideoGen7:
                _isSupported = true;
                _name = "The Fifth Generation PureVideo HD";
                _maxResolution = Resolution4K;
                _referenceFrames = 8;
                _maxThroughput = CalculateThroughput(4,
                    Resolution1080p, DefaultFrameRate);
                break;
            case GpuVideoDecoderTypes.IntelClearVideo:
                _isSupported = true;
                _name = "Intel Clear Video HD First Generation";
                _maxResolution = Resolution1080p;
                _referenceFrames = 4;
                _maxThroughput = CalculateThroughput(2,
                    Resolution1080p, DefaultFrameRate);
                break;
            case GpuVideoDecoderTypes.IntelQuickSync:
                // The only type in the switch that gets full limits but is marked unsupported.
                _isSupported = false;
                _name = "Intel Quick Sync First Generation";
                _maxResolution = Resolution1080p;
                _referenceFrames = 4;
                _maxThroughput = CalculateThroughput(2,
                    Resolution1080p, DefaultFrameRate);
                break;
            case GpuVideoDecoderTypes.IntelQuickSync2:
                _isSupported = true;
                _name = "Intel Quick Sync Second Generation";
                _maxResolution = Resolution4K;
                _referenceFrames = 16;
                _maxThroughput = CalculateThroughput(8,
                    Resolution1080p, DefaultFrameRate);
                break;
            case GpuVideoDecoderTypes.IntelQuickSync3:
                _isSupported = true;
                _name = "Intel Quick Sync Third Generation (Haswell)";
                _maxResolution = Resolution4K;
                _referenceFrames = 16;
                _maxThroughput = CalculateThroughput(8,
                    Resolution1080p, DefaultFrameRate);
                break;
            // These types assign nothing, so every field except _decoderType keeps its default
            // value: IsSupported is false, ReferenceFrames and MaxThroughput are 0, and Name is
            // null rather than the "Unknown/NoEngine" set by the default branch and the public
            // constructor.
            case GpuVideoDecoderTypes.Unknown:
            case GpuVideoDecoderTypes.NoEngine:
            case GpuVideoDecoderTypes.Uvd4:
            case GpuVideoDecoderTypes.Uvd5:
            case GpuVideoDecoderTypes.Uvd6:
            case GpuVideoDecoderTypes.S3Chromotion:
                break;
            default:
                _isSupported = false;
                _name = "Unknown/NoEngine";
                _maxResolution = FrameSize.Empty;
                _referenceFrames = 0;
                _maxThroughput = 0;
                break;
        }
    }

    public string Name
    {
        get
        {
            return _name;
        }
    }

    public bool IsSupported
    {
        get
        {
            return _isSupported;
        }
    }

    public int MaxWidth
    {
        get
        {
            return _maxResolution.Width;
        }
    }

    public int MaxHeight
    {
        get
        {
            return _maxResolution.Height;
        }
    }

    public int ReferenceFrames
    {
        get
        {
            return _referenceFrames;
        }
    }

    public double MaxThroughput
    {
        get
        {
            return _maxThroughput;
        }
    }

    public bool Equals(GpuDecoderProfile other)
    {
        // Only the decoder type is compared; a null argument gives false.
        return !ReferenceEquals(other, null) && _decoderType.Equals(other._decoderType);
    }

    public bool SupportsResolution(int width, int height)
    {
        // Each dimension is checked against its own limit, so a 1080×1920 frame fails a 1920×1080
        // profile because its height exceeds 1080. A 3840×2160 frame passes only the
        // PureVideoGen5/6/7 and IntelQuickSync2/3 profiles. A width or height of zero or less is
        // always rejected.
        return (width > 0 && height > 0 && width <= MaxWidth && height <= MaxHeight);
    }

    public static GpuDecoderProfile FromDecoderType(GpuVideoDecoderTypes type)
    {
        return new GpuDecoderProfile(type);
    }

    private static double CalculateThroughput(int bitsPerPixel, FrameSize res, double freq)
    {
        // Gives 0 for a zero or negative factor instead of a negative or zero product.
        if (bitsPerPixel <= 0)
            return 0;

        // Floating-point arithmetic from freq onward keeps a large pixel count times the factor
        // from overflowing int.
        return freq*res.Height*res.Width*bitsPerPixel/1000000.0;
    }

    private static readonly FrameSize Resolution4K = new FrameSize(3840, 2160);
    private static readonly FrameSize Resolution720p = new FrameSize(1280, 720);
    private static readonly FrameSize Resolution1080p = new FrameSize(1920, 1080);
}
