/*
 * Loads fire-pixel color samples from a text file in which each line holds three space-separated
 * byte values for red, green and blue. The result is reported through a bool return plus an out
 * list, and each failure is logged. Luminance and Contrast are not set by the loader and stay at
 * zero.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Gardalor.Analysis;
using Gardalor.Localization;

public class FirePixel
{
    public byte Red;
    public byte Green;
    public byte Blue;

    public double Luminance;

    public double Contrast;

    /// <summary>
    /// The out list is null only when the file does not exist. If a read or parse error occurs, it
    /// keeps the pixels added before the failing line, but the method returns false.
    /// </summary>
    public static bool TryLoadPixels(string p, out List<FirePixel> p1)
    {
        p1 = null;
        if (!File.Exists(p))
        {
            Logger.Warning(string.Format("Не существует файла c Rgb компонентами пикселей огня: {0}", p));
            return false;
        }

        p1 = new List<FirePixel>();
        using (var sr = new StreamReader(p))
        {
            try
            {
                while (!sr.EndOfStream)
                {
                    var line = sr.ReadLine();
                    if (line != null)
                    {
                        // Tokens after the third are ignored, so "255 128 0 x" gives Red 255,
                        // Green 128 and Blue 0. An empty line parses "" and raises
                        // FormatException, which fails the whole load.
                        var lines = line.Split(' ');
                        var r = byte.Parse(lines[0]);
                        var g = byte.Parse(lines[1]);
                        var b = byte.Parse(lines[2]);

                        p1.Add(
                            new FirePixel()
                            {
                                Red = r,
                                Green = g,
                                Blue = b,
                            });
                    }
                }
            }
            catch (IOException ex)
            {
                Logger.Error(ex, "Ошибка при чтении Rgb-компонентов пикселей огня");
                return false;
            }
            catch (FormatException ex)
            {
                Logger.Error(ex, "Ошибка при чтении Rgb-компонентов пикселей огня");
                return false;
            }
            finally
            {
                sr.Close();
            }
        }
        return true;
    }
}
