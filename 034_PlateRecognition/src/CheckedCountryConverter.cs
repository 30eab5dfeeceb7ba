/*
 * Turns a list of checked template numbers into a country description for the plate-recognition
 * plugin by matching each number against lines of a templates map file. Matched lines give the
 * mapped template number to add and an ISO code, which is looked up among the available plugin
 * features to set the feature id and library name. The file is read again for every template
 * number. Bad map lines are logged and skipped, and null is returned when there are no templates
 * or no available feature matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using AutoVPRSPlugin;
using AutoVPRSPlugin.Core.Settings;
using PlateRecognition.Common;
using PlateRecognition.Common.Settings.Vit.Feature;

public class CheckedCountryConverter
{
    /// <summary>
    /// Reads the templates map as UTF-8 lines; any read error is logged and gives an empty list, so
    /// no templates are matched.
    /// </summary>
    private static List<string> ReadFromDisk()
    {
        try
        {
            var temp = File.ReadAllLines(SpecialPaths.TemplatesMapFilePath, Encoding.UTF8);
            return temp.ToList();
        }
        catch (Exception exc)
        {
            PlateRecognitionCommon.Logger.LogException(exc, "TemplatesMapProvider Read From Disk");
            return new List<string>();
        }
    }

    /// <summary>
    /// Returns null at once for an empty template list, and also at the end if the feature id left
    /// by the lookups is not among the available features.
    /// </summary>
    public static AutoVPRSCountry ConvertToAutoCountry(CheckedCountries currentCountry)
    {
        if (currentCountry.AutoTemplates.Count < 1)
            return null;
        // Two map line shapes are accepted: "iso.mapped:template" and "iso.x.mapped:template".
        // Because the digit runs may be empty, a line such as ".:5" still matches, and int.Parse
        // then throws and the line is logged and skipped.
        var regFullTemplate = new Regex(@"^[0-9]*\.[0-9]*\:[0-9]*$");
        var regOnlyNumberTemplate = new Regex(@"^[0-9]*\.[0-9]*\.[0-9]*\:[0-9]*$");
        char[] charSeparators = { '.', ':' };
        var resultCountry = new AutoVPRSCountry { AutoTemplates = new List<int>() };
        var feaures = PluginFeaturesSdk.GetAvailableFeatures();        
        foreach (var temp in currentCountry.AutoTemplates)
        {
            foreach (var map in ReadFromDisk())
            {
                try
                {
                    // Splitting on '.' and ':' yields three parts for the short shape and four for
                    // the long one. For example, "643.12:5" with template 5 gives ISO 643 and adds
                    // 12.
                    var split = map.Split(charSeparators);
                    if (regFullTemplate.IsMatch(map))
                    {
                        if (!split[2].Equals(temp.ToString()))
                            continue;
                        var isoCodeLookFor = int.Parse(split[0]);
                        FillFeatureIdAndDlLName(feaures, isoCodeLookFor, resultCountry);
                        resultCountry.AutoTemplates.Add(int.Parse(split[1]));                        
                    }
                    else if (regOnlyNumberTemplate.IsMatch(map))
                    {
                        if (!split[3].Equals(temp.ToString()))
                            continue;
                        var isoCodeLookFor = int.Parse(split[0]);
                        FillFeatureIdAndDlLName(feaures, isoCodeLookFor, resultCountry);
                        resultCountry.AutoTemplates.Add(int.Parse(split[2]));
                    }
                }
                catch (Exception exc)
                {
                    PlateRecognitionCommon.Logger.LogException(exc, "GetNewCheckedCountry: " + map);
                }
            }
        }
        if (feaures.All(y => y.Id != resultCountry.FeatureId.ToString()))
            return null;
        return resultCountry;
    }

    /// <summary>
    /// Sets DllName and FeatureId from the sub-feature whose ISO code matches. The break ends only
    /// the sub-feature loop, so if several features match, the last one in list order sets the
    /// values.
    /// </summary>
    private static void FillFeatureIdAndDlLName(List<Feature> feaures, int isoCodeLookFor, AutoVPRSCountry resultCountry)
    {
        foreach (var feature in feaures)
        {
            foreach (var subFeature in feature.SubFeatures)
            {
                if (subFeature.CountryTemplates != null)
                {
                    if(subFeature.CountryTemplates.IsoCode == isoCodeLookFor)
                    {
                        resultCountry.DllName = subFeature.Name;
                        resultCountry.FeatureId = int.Parse(feature.Id);
                        break;
                    }
                }
            }
        }
    }
}
