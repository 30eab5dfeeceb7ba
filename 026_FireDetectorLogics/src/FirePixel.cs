#region

using System;
using System.Collections.Generic;
using System.IO;

#endregion

/// <summary>
/// One reference colour loaded from the fire-pixel file; only Red, Green and Blue are filled by
/// TryLoadPixels.
/// </summary>
public class FirePixel
{
    #region Данные

    /// <summary>
    ///     R-компонент цвета RGB
    /// </summary>
    public Byte Red;

    /// <summary>
    ///     G-компонент цвета RGB
    /// </summary>
    public Byte Green;

    /// <summary>
    ///     B-компонент цвета RGB
    /// </summary>
    public Byte Blue;

    public Double Weight;

    public Double Threshold;

    #endregion

    #region Методы

    /// <summary>
    ///     Считать Rgb-компоненты пикселей огня из файла.
    /// </summary>
    /// <param name="filePath">Путь к файлу с Rgb-компонентами пикселей огня.</param>
    /// <param name="pixels">Возвращаемый список пикселей огня.</param>
    /// <returns>Признак успешного завершения выполнения функции.</returns>
    public static Boolean TryLoadPixels(String filePath, out List<FirePixel> pixels)
    {
        // Null on every failure path, so callers must test the return value before using the list.
        pixels = null;

        if (false == File.Exists(filePath))
        {
            Logger.Warning(String.Format("Не существует файла c Rgb компонентами пикселей огня: {0}", filePath));
            return false;
        } // end if.

        // The list is created only once the file exists, so a read error still leaves a partial
        // list in the out parameter.
        pixels = new List<FirePixel>();
        using (StreamReader s = new StreamReader(filePath))
        {
            try
            {
                while (!s.EndOfStream)
                {
                    String readField = s.ReadLine();
                    if (readField != null)
                    {
                        // Each line must hold at least three space-separated values; extra words
                        // are ignored, a shorter line throws IndexOutOfRangeException, which is
                        // not caught here.
                        String[] words = readField.Split(' ');

                        Byte r, g2, b;
                        // Byte.Parse throws FormatException on text or OverflowException above
                        // 255; only the first is caught and turned into false.
                        r = Byte.Parse(words[0]);
                        g2 = Byte.Parse(words[1]);
                        b = Byte.Parse(words[2]);
                        pixels.Add(new FirePixel
                        {
                            Red = r,
                            Green = g2,
                            Blue = b
                        });
                    } // end if.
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
                // The using block already disposes the reader, so this close is redundant but
                // harmless.
                s.Close();
            }
        } // end using StreamReader s.

        // An empty file still returns true with an empty list.
        return true;
    } // end static Boolean TryLoadPixels.

    #endregion
} // end class FirePixel.
