/*
 * Holds fixed sizes and thresholds, a helper that enlarges a size, and a mapping from a
 * sensitivity level to an OpticalFlowOptions with a matching filter threshold and sensitivity.
 */
using System;
using Gardalor.Analysis.TrackerNS;


public static class FlowConstants
{
    public const int FrameWidth = 160;
    public const int FrameHeight = 120;
    public const int ThumbnailSize = 100;
    public const int MinBlobSize = 8;
    /// <summary>
    /// FlowTracker.AreConnected joins two cells only when their distance is strictly below this
    /// value.
    /// </summary>
    public const double MaxDistance = 4;
    public const int MinMagnitude = 1;
    public const int FilterSize = 3;
    public const int FrameStep = 1;
    public const int RowCount = 30;

    public static System.Windows.Size InflateSize(System.Windows.Size size)
    {
        // Each side is scaled by 1.15 and given a small offset, so 100 x 100 becomes 115.02 x
        // about 115.027.
        double width = size.Width * 1.15 + 0.02;
        double height = size.Height * 1.15 + 0.02666666666666667;

        return new System.Windows.Size(width, height);
    }

    public static OpticalFlowOptions AssignOpticalFlowOptions(OpticalFlowSensitivity sensitivity)
    {
        var options = new OpticalFlowOptions();

        // Sensitivity rises from 0.1 to 1 across the levels, while the filter threshold stops
        // rising at 1 from Medium on; any other enum value throws ArgumentException.
        switch (sensitivity)
        {
            case OpticalFlowSensitivity.Low:
                options.Estimation.Filter.Threshold = 0.1f;
                options.Sensitivity = 0.1f;
                break;
            case OpticalFlowSensitivity.MediumLow:
                options.Estimation.Filter.Threshold = 0.4f;
                options.Sensitivity = 0.4f;
                break;
            case OpticalFlowSensitivity.Medium:
                options.Estimation.Filter.Threshold = 1f;
                options.Sensitivity = 0.6f;
                break;
            case OpticalFlowSensitivity.MediumHigh:
                options.Estimation.Filter.Threshold = 1f;
                options.Sensitivity = 0.7f;
                break;
            case OpticalFlowSensitivity.High:
                options.Estimation.Filter.Threshold = 1f;
                options.Sensitivity = 1f;
                break;
            default:
                throw new ArgumentException("Неподдерживаемое значение " + sensitivity);
        }

        return options;
    }
}
