/*
 * Holds the analysis parameters for cameras with overlapping views: the scale limits on each axis,
 * a precise-mode flag, an optional perspective model, the camera layout, an analysis switch and a
 * minimum score. The two constants name a configuration folder and a classifier file.
 */
using CommonTools.Indexing;
using Gardalor.Analysis;

/// <summary>
/// Параметры анализа камер с перекрытием
/// </summary>
public class CascadeSettings
{
    public float MinScaleX = 0.01f;

    public float MaxScaleX = 1.0f;

    public float MinScaleY = 0.01f;

    public float MaxScaleY = 1.0f;

    public bool IsPreciseMode = false;

    public PerspectiveModel IntegralImageSource = null;

    public const string
        CameraConfigDir     = "cc";

    public const string
        ClassifierFileName = "cl.xml";

    public CamerasPositions CameraPositions =
        CamerasPositions.Overlapping;

    public IProcessingContext Features =
        new ScannerFactory();

    public IEncoderFactory
     Points =
        new PatternKernelLoader();

    // надо ли выполнять анализ
    public bool IsAnalysisEnabled       = true;

    public double MinScore = 0.0;

    public CascadeSettings()
    {
    }

    /// <summary>
    /// Copies the scale limits, mode, perspective model, camera layout and minimum score from the
    /// base settings. Analysis is always enabled here, and Features and Points keep their fresh
    /// default instances rather than being copied.
    /// </summary>
    public CascadeSettings(
        CascadeSettingsBase settings
    )
    {
        MinScaleY         = settings.MinScaleY;
        MaxScaleY         = settings.MaxScaleY;
        MinScaleX        = settings.MinScaleX;
        MaxScaleX         = settings.MaxScaleX;
        IsPreciseMode = settings.IsPreciseMode;
        IntegralImageSource = settings.IntegralImageSource;
        CameraPositions                   = settings.CameraPositions;
        IsAnalysisEnabled       = true;
        MinScore = settings.MinScore;
    }
}
