/*
 * Holds feature data and the parameters for comparing indexes. FeatureVectors is a plain container
 * of per-feature arrays plus class, part and side indices that start at -1. IndexComparisonParams
 * starts from built-in defaults, and Load overrides them from a key=value text file in the
 * plugin's common directory. When the file is absent the defaults are returned unchanged, and any
 * read or parse error is logged.
 */
using System;
using System.Globalization;
using System.IO;

public class FeatureVectors
{
    public double[] ColorHistogram;
    public double[] EdgeHistogram;
    public double[] TextureFeatures;
    public double[] Mean;

    public double[] Variance;
    public double[] Skewness;
    public double[] Kurtosis;

    public double[] Energy;
    public double[] Entropy;
    public double[] Contrast;
    public double[] Correlation;

    public double[] Homogeneity;
    public double[] Hue;
    public double[] Saturation;

    public double[] Brightness;

    //gradient
    public double[] Gradient;

    public int ClassIndex = -1;
    public int PartIndex = -1;
    public int SideIndex = -1; 
}
public class IndexComparisonParams
{
    const string PARAMEYERS_FILE_NAME = "Compare_Indexes_Param.txt";

    public double ScaleFactor;

    public static IndexComparisonParams Load()
    {
        var settings = new IndexComparisonParams();
        var filepath = Path.Combine(AppInfo.GetCommonPluginsDir(), ClassifierParameters.GUID, PARAMEYERS_FILE_NAME);

        try
        {
            // A missing file is not treated as an error; the defaults come back as they are.
            if (!File.Exists(filepath)) return settings;

            using (var stream = new StreamReader(filepath))
            {
                string line;
                while ((line = stream.ReadLine()) != null)
                {
                    if (line.Length < 10) continue;
                    // The value is parsed before the key is matched, so a line with an unknown key
                    // still needs a valid number; a failed parse stops reading, and the settings
                    // keep whatever earlier lines set.
                    var value = ReadValue(line);
                    // Keys are matched by their first ten characters; a line shorter than ten
                    // characters is skipped.
                    var o = line.Substring(0, 10);
                    // A later line with the same key overwrites an earlier one; e.g.
                    // "minColorDistance=12" matches the case "minColorDi".
                    switch (o)
                    {
                        case "minColor_a":
                            settings.MinColorA = value;
                            break;
                        case "minColor_b":
                            settings.MinColorB = value;
                            break;
                        case "minColorDi":
                            settings.MinColorDistance = value;
                            break;
                        case "maxColorDi":
                            settings.MaxColorDistance = value;
                            break;
                        case "contrastGr":
                            settings.ContrastGradient = value;
                            break;
                        case "colorWeigh":
                            settings.ColorWeight = value;
                            break;
                        case "lightWeigh":
                            settings.LightWeight = value;
                            break;
                        case "noEquivale":
                            settings.NoEquivalence = value;
                            break;
                        case "minPartCom":
                            settings.MinPartCompareRatio = value;
                            break;
                        case "normConsta":
                            settings.NormConstant = value;
                            break;
                    }
                }
            }
        }
        catch (Exception e)
        {
            ErrorLogger.LogException(e, "Ошибка чтения параметров сравнения индексов");
        }
        return settings;
    }

    private static double ReadValue(string line)
    {
        var current = CultureInfo.InvariantCulture;
        var i = line.IndexOf("=", StringComparison.Ordinal);
        line = line.Substring(i + 1);
        line = line.Trim();
        return double.Parse(line, current);
    }

    /// <summary>
    /// These initial values remain whenever the file is absent or lacks a key.
    /// </summary>
    public double MinColorA = 14;
    public double MinColorB = 18;
    public double MinColorDistance = 10;
    public double MaxColorDistance = 16;

    public double ContrastGradient = 1.8;
    public double ColorWeight = 2;
    public double LightWeight = 0.6;
    public double NoEquivalence = 40;
    public double MinPartCompareRatio = 0.5;
    public double NormConstant = 380;
}
