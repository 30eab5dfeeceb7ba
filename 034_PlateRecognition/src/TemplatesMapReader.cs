/*
 * Reads the templates map file as UTF-8 lines. Any failure, such as a missing file, is logged and
 * gives an empty list, which ParseVersionMap turns into an empty map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PlateRecognition.Common;
using PlateRecognition.Common.Settings.Vit.Feature;

public static class TemplatesMapReader
{
    public static List<string> ReadTemplateLines()
    {

        try
        {
            var lines = File.ReadAllLines(SpecialPaths.TemplatesMapFilePath, Encoding.UTF8);

            return lines.ToList();
        }
        catch (Exception e)
        {
            PlateRecognitionCommon.Logger.LogException(e, "TemplatesMapProvider Read From Disk");
            return new List<string>();
        }
    }
}
