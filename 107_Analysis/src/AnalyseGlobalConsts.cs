/// <summary>
/// Groups public numeric constants shared across the analysis code as compile-time values.
/// </summary>
public class AnalyseGlobalConsts
{
    public const int BytesPerPixel = 3;

    public const double LowRatio = 0.1;

    public const double MinSideRatio = 0.2;

    public const double SmallHueBand = 18.0;

    public const double LargeHueBand = 53.0;
}
