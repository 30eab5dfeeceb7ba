/*
 * Scores a pixel 1 when its color, coarsened to 16 levels per channel, matches one of the colors
 * loaded from CaseFileName in ImagesFolder, and 0 otherwise.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common;

public class ColorCaseClassifier : ColorFeatureExtractor
{
    private readonly List<RgbPixel> _colors;

    private const byte _tolerant = 16;

    private readonly bool _isLoadSuccessful;

    /// <summary>
    /// The constructor reads this name once, so changing it later does not reload the colors.
    /// </summary>
    public string CaseFileName = "AllCasesColors.out";

    public ColorCaseClassifier()
    {
        string path = Path.Combine(ColorFeatureExtractor.ImagesFolder, CaseFileName);

        _isLoadSuccessful = RgbPixel.TryLoadPixels(path, out _colors);
    }

    public override bool IsAvailable()
    {
        return _isLoadSuccessful;
    }

    public override double ScorePixel(byte b, byte g, byte r)
    {
        // Integer division by 16 coarsens each channel; for example, r=200, g=90 and b=15 become
        // 12, 5 and 0.
        if (!_colors.Any(color => (int) r / _tolerant == color.Red && (int) g / _tolerant == color.Green && (int) b / _tolerant == color.Blue))
            return 0;
        return 1;
    }
}
