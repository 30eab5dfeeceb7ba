/*
 * Loads the index-comparison tuning values from a text file in the temp calibration folder under
 * the data directory, one "key = value" line at a time, into a new instance whose field
 * initializers serve as the defaults. A missing file, unknown keys and short lines leave the
 * defaults in place. Any read or parse error is logged, and the values assigned up to that point
 * are returned.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

using Gardalor.Analysis.ObjectIndexing;


// Читает параметры из файла: "Compare_Indexes_Param.txt"
public class CompareIndexParams
{
    private const string ParamsFileName = "Compare_Indexes_Param.txt";

    /// <summary>
    /// Always returns an instance, never null, so callers can use it directly even when the file is
    /// absent or unreadable.
    /// </summary>
    public static CompareIndexParams LoadFromFile()
    {
        var result = new CompareIndexParams();

        string path = Path.Combine(AppInfo.GetDataDirectory(), CalibrationFolder.TempFolder, ParamsFileName);
        try
        {
            // A missing file is not an error, so nothing is logged and only the defaults come
            // back.
            if (!File.Exists(path))
            {
                return result;
            }
            using (StreamReader streamReader = new StreamReader(path))
            {
                string text;
                while ((text = streamReader.ReadLine()) != null)
                {
                    // A line shorter than ten characters cannot hold a key prefix and is skipped
                    // before parsing.
                    if (text.Length < 10)
                    {
                        continue;
                    }
                    // Parsing runs before the key is checked, so every line of ten or more
                    // characters needs a number after "=". Otherwise the exception ends the loop,
                    // and fields assigned from earlier lines keep their new values.
                    double num = ParseValue(text);
                    // Keys match on their first ten characters only, so "minColorDistance = 12.5"
                    // gives the prefix "minColorDi" and sets MinColorDistance to 12.5.
                    switch (text.Substring(0, 10))
                    {
                        case "minColor_a":
                            result.MinColorA = num;
                            break;
                        case "minColor_b":
                            result.MinColorB = num;
                            break;
                        case "minColorDi":
                            result.MinColorDistance = num;
                            break;
                        case "maxColorDi":
                            result.MaxColorDistance = num;
                            break;
                        case "contrastGr":
                            result.ContrastGradient = num;
                            break;
                        case "colorWeigh":
                            result.ColorWeight = num;
                            break;
                        case "lightWeigh":
                            result.LightWeight = num;
                            break;
                        case "noEquivale":
                            result.NoEquivalenceThreshold = num;
                            break;
                        case "minPartCom":
                            result.MinPartCommon = num;
                            break;
                        case "normConsta":
                            result.NormConstant = num;
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Вывод сообщения о недоступности файла в одну строку
            Logger.Error(ex, "Ошибка чтения параметров сравнения индексов");
        }
        return result;
    }

    private static double ParseValue(string line)
    {
        System.Globalization.CultureInfo invariantCulture = System.Globalization.CultureInfo.InvariantCulture;
        // If the line has no "=", IndexOf gives -1 and Substring(0) keeps the whole line, which
        // then fails to parse.
        int num = line.IndexOf("=", StringComparison.Ordinal);
        line = line.Substring(num + 1);
        line = line.Trim();
        // The invariant culture makes "." the decimal separator whatever the system locale is.
        return double.Parse(line, invariantCulture);
    }

    public double MinColorA = 14.0;
    public double MinColorB = 18.0;
    public double MinColorDistance = 10.0;
    public double MaxColorDistance = 16.0;
    public double ContrastGradient = 1.8;
    public double ColorWeight = 2.0;
    public double LightWeight = 0.6;
    public double NoEquivalenceThreshold = 40.0;
    /// <summary>
    /// BaseWeight has no key in the file and no initializer, so it starts at 0.0.
    /// </summary>
    public double BaseWeight;
    public double MinPartCommon = 0.5;
    public double NormConstant = 380.0;
}
