/*
 * Works out which licensed feature should take over after template recognition fails, using the
 * features enabled on a HASP key. BuildAutoCountry gets the usable features from FeatureCollector.
 * It then maps the failed template ids to version-map items and picks one feature group with its
 * template builds. FeatureCollector turns a key's enabled feature ids into SDK feature entries for
 * the key's vendor. HaspKeyReader separately queries the local license manager's feature table
 * over HTTP and parses it into HaspKeyInfo records, keeping only listed vendors.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using AutoVPRSPlugin;
using PlateRecognition;
using PlateRecognition.Server.Calvara.Features.FeatureXml;

/// <summary>
/// Field order and the fixed string sizes set the native layout, so reordering or resizing a field
/// shifts every later offset.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public class HaspNativeInfo
{
    public UInt32 StructSize;
    public UInt32 Flags;
    public Int32 ProductId;
    public Int32 SlotNumber;
    public Int32 LicenseType;
    public Int32 DriverVersion;
    public Int64 IssueTime;
    public Int64 ExpiryTime;
    public Int64 LastCheckTime;
    public UInt32 UsageCount;
    public UInt32 MaxUsers;
    public UInt32 CurrentUsers;
    public UInt32 Port;
    public double Ratio;
    public UInt32 CustomDataSize;
    public UInt32 Location;
    public Int32 Priority;
    public double Threshold;
    public double Score;
    public Int32 Level;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
    public string VendorCode = new String('a', 16);
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
    public string SerialNumber = new String('b', 20);
    public Int32 ErrorCode;
}

internal static class AutoCountryBuilder
{
    /// <summary>
    /// Returns null for no failed ids, no matching map items, an unknown feature, or a feature
    /// missing from the collected list. Example: failed ids {5,7} map to items Revision 5 (Major
    /// 10, Build 3) and Revision 7 (Major 10, Build 4). These give FeatureId 10 with AutoTemplates
    /// [3,4].
    /// </summary>
    public static AutoVPRSCountry BuildAutoCountry(int failResultState, List<int> failTemplateIds)
    {
        if (!failTemplateIds.Any())
        {
            return null;
        }

        var featureXmls = FeatureCollector.CollectSerieFeatures();
        var templatesIdMap = VersionMapParser.ParseVersionMap(TemplatesMapReader.ReadTemplateLines()).Values.Where(item => failTemplateIds.Contains(item.Revision)).ToList();
        if (!templatesIdMap.Any())
        {
            return null;
        }

        // Items are grouped by Major, which serves as the feature id. Only the first group the
        // dictionary yields is used, and templates belonging to other features are dropped.
        var templatesIdMapByAutochangeFeature = templatesIdMap.GroupBy(templatesMapItem => templatesMapItem.Major).ToDictionary(grouping => grouping.Key, grouping => grouping.ToList());
        if (!templatesIdMapByAutochangeFeature.Any())
        {
            return null;
        }

        var featureGroup = templatesIdMapByAutochangeFeature.First();
        var featureId = featureGroup.Key;
        var featureToSwitch = FeatureExtensions.GetFeatureById(featureXmls, featureId);
        if (featureToSwitch == null)
        {
            return null;
        }

        var dllName = FeatureExtensions.GetTemplatesAppName(featureToSwitch);
        // The Build values of the chosen group become the template list handed to the country.
        var vprsTemplates = featureGroup.Value.Select(templatesMapItem => templatesMapItem.Build).ToList();
        var autoVprsCountry = new AutoVPRSCountry
        {
            FeatureId = featureId,
            DllName = dllName,
            AutoTemplates = vprsTemplates
        };

        // The result is kept only if one collected feature parses to the same id.
        if(featureXmls.All(i=> FeatureExtensions.ParseId(i) != autoVprsCountry.FeatureId))
        {
            return null;
        }
        
        return autoVprsCountry;
    }
}

public static class FeatureCollector
{
    /// <summary>
    /// Each missing prerequisite (no key, no key dictionary, no vendor section, no features) ends
    /// the method early with an empty list rather than null.
    /// </summary>
    public static List<VitXmlFeature> CollectSerieFeatures()
    {
        var featureXmls = new List<VitXmlFeature>();
        var vitHasp = HaspKeySelector.GetHaspKeyInfo();
        if (vitHasp == null)
        {
            return featureXmls;
        }

        var enabledIds = vitHasp.GetEnabledFeatureNames();
        var configurationSdk = PluginFeaturesReader.GetFeaturesSdkMap();
        if (configurationSdk.KeysDictionary == null)
        {
            return featureXmls;
        }

        // The SDK section is picked by matching its Id against the key's vendor string.
        var section = configurationSdk.KeysDictionary.FirstOrDefault(i => i.Id == vitHasp.Vendor);
        if (section == null)
        {
            return featureXmls;
        }

        var features = section.Features;
        if (!features.Any())
        {
            return featureXmls;
        }

        // First pass: features that are not disabled and whose own id is enabled on the key.
        var enabledSdkFeatures = features.Where(i => !i.Disabled && enabledIds.Contains(i.Id));
        featureXmls.AddRange(enabledSdkFeatures);
        // Second pass: for each country group enabled on the key, it adds every non-disabled
        // feature that has a templates app and matches the group.
        foreach (var item in SdkCountryGroup.All.Where(i => enabledIds.Contains(i.Id)))
        {
            var enabledCameraFeatures = features.Where(i => !i.Disabled && FeatureExtensions.HasTemplatesApp(i) && item.IsMatch(i));
            featureXmls.AddRange(enabledCameraFeatures);
        }

        // Distinct drops features added by both passes, according to the feature type's equality.
        return featureXmls.Distinct().ToList();
    }
}

internal static class HaspKeyReader
{
    const string HaspFeaturesUrl = "http://127.0.0.1:1947/int/tab_feat.html HTTP/1.1\r\nHost: localhost\r\nConnection: Close\r\n\r\n";

    /// <summary>
    /// A null response stream yields an empty list. Any error while requesting or parsing surfaces
    /// as a CarException, so callers see no other exception types.
    /// </summary>
    public static List<HaspKeyInfo> ReadHaspKeys()
    {
        HttpWebRequest webRequest;
        try
        {
            webRequest = (HttpWebRequest)WebRequest.Create(HaspFeaturesUrl);
            var responseStream = webRequest.GetResponse().GetResponseStream();
            try
            {
                var haspSystemKeys = responseStream == null ? new List<HaspKeyInfo>() : ParseHaspKeys(responseStream);

                // Only keys whose vendor is in AllowedVendors are returned.
                return haspSystemKeys.Where(systemHaspKey => AllowedVendors.Contains(systemHaspKey.Vendor)).ToList();
            }
            finally
            {
                if (responseStream != null)
                    responseStream.Dispose();
            }
        }
        catch (Exception)
        {
            throw new CarException("Не удалось прочитать информацию о hasp-ключах.");
        }
    }
    
    /// <summary>
    /// Each {...} block in the response, matched lazily across newlines, is one record. Braces and
    /// newlines are stripped, the text is split on "," between quotes, and then on ":" into
    /// unquoted key/value pairs. Example:
    /// {"haspid":"12","isloc":"1","ven":"V","typ":"T","fid":"500","unusable":"0"} gives key 12 with
    /// usable feature 500.
    /// </summary>
    private static List<HaspKeyInfo> ParseHaspKeys(Stream responseStream)
    {
        using (var streamReader = new StreamReader(responseStream))
        {
            var responseString = streamReader.ReadToEnd();

            var reKey = new Regex(@"\{(.|\n)*?\}");
            var matchesKey = reKey.Matches(responseString);
            var complexesInfos = new List<Dictionary<string, string>>();
            foreach (var matchKey in matchesKey)
            {
                var matchString = matchKey.ToString();

                var reCleanKey = new Regex(@"(\n|\}|\{)*");
                var matchStringCleaned = reCleanKey.Replace(matchString, "");

                var systemKeysInfo = new Dictionary<string, string>();
                var reSplitTergKey = new Regex("\",\"");
                var parts = reSplitTergKey.Split(matchStringCleaned);
                foreach (var i in parts)
                {
                    var reSplitSys = new Regex("\":\"");
                    var prms = reSplitSys.Split(i);
                    // A piece without a quoted ":" separator is ignored.
                    if (prms.Length > 1)
                    {
                        var key = prms[0].Replace("\"", "");
                        var value = prms[1].Replace("\"", "");
                        // A key that repeats within one record makes Add throw, which the caller
                        // turns into a CarException.
                        systemKeysInfo.Add(key, value);
                    }
                }
                complexesInfos.Add(systemKeysInfo);
            }

            var ccKeys = new List<HaspKeyInfo>();
            // Records lacking haspid, ven or typ are skipped, as are records whose isloc is not
            // "1".
            foreach (var systemHaspKeyInfo in complexesInfos)
            {
                var systemHaspKey = new HaspKeyInfo();
                if (!systemHaspKeyInfo.ContainsKey("haspid")) 
                    continue;
                if (!systemHaspKeyInfo.ContainsKey("isloc") || systemHaspKeyInfo["isloc"] != "1")
                    continue;

                systemHaspKey.KeyId = systemHaspKeyInfo["haspid"];
                if (!systemHaspKeyInfo.ContainsKey("ven"))
                    continue;

                var ven = systemHaspKeyInfo["ven"];
                if (!systemHaspKeyInfo.ContainsKey("typ"))
                    continue;

                var typ = systemHaspKeyInfo["typ"];
                // The first record seen for a key id creates the key entry and fixes its vendor
                // and protection type. Later records with the same id only add features to that
                // entry.
                var isContained = ccKeys.Any(i => i.KeyId == systemHaspKey.KeyId);
                if (ccKeys.Count <= 0 || !isContained)
                {
                    systemHaspKey = new HaspKeyInfo
                        {
                            KeyId = systemHaspKey.KeyId,
                            Vendor = ven,
                            Features = new List<HaspFeatureInfo>(),
                            ProtectionType = typ
                        };
                    ccKeys.Add(systemHaspKey);
                }

                if (!ccKeys.Any())
                    continue;

                var curCcKey = ccKeys.First(i => i.KeyId == systemHaspKey.KeyId);
                if (!systemHaspKeyInfo.ContainsKey("fid"))
                    continue;

                var fid = systemHaspKeyInfo["fid"];
                int fidIntVal;
                // A feature is recorded only if fid parses to a positive integer and an unusable
                // value is present.
                if (string.IsNullOrEmpty(fid) || !int.TryParse(fid, out fidIntVal) || fidIntVal <= 0
                    || !systemHaspKeyInfo.ContainsKey("unusable"))
                    continue;

                var unusable = systemHaspKeyInfo["unusable"];
                var haspFeatureInfo = new HaspFeatureInfo
                    {
                        FeatureId = fid,
                        UnusableFlag = int.Parse(unusable)
                    };
                curCcKey.Features.Add(haspFeatureInfo);
            }

            return ccKeys;
        }
    }

    private static readonly List<string> AllowedVendors = new List<string> { "107392", "106763" }; 
}

internal static class HaspInfoExtensions
{
    /// <summary>
    /// Lists only features whose UnusableFlag is not 1. Example: features 500 (0) and 501 (1) yield
    /// "Hasp: Vendor (V); Id (12); ProtectionType (T); Features ( 500 )".
    /// </summary>
    public static string ToDisplayString(this HaspKeyInfo haspKeyInfo)
    {
        var line = "Hasp: ";
        line += String.Format("Vendor ({0})", haspKeyInfo.Vendor);
        line += String.Format("; Id ({0})", haspKeyInfo.KeyId);
        line += String.Format("; ProtectionType ({0})", haspKeyInfo.ProtectionType);
        line += "; Features ( ";

        foreach (var featureInfo in haspKeyInfo.Features)
        {
            if (featureInfo.UnusableFlag != 1)
            {
                line += String.Format("{0} ", featureInfo.FeatureId);
            }
        }

        line += ")";

        return line;
    }
}

/// <summary>
/// UnusableFlag 1 excludes the feature from enabled lists and display output, and any other value
/// counts as usable.
/// </summary>
public class HaspFeatureInfo
{
    public string FeatureId;
    public int UnusableFlag;
}

public class HaspKeyInfo
{
    public string Vendor;
    public string KeyId;
    public string ProtectionType;
    public List<HaspFeatureInfo> Features; // Формат fid:intVal, например: 500:0
    
    /// <summary>
    /// The same rule as the display string applies: every feature except those flagged 1. Features
    /// must be non-null, which parsed keys guarantee by creating the list.
    /// </summary>
    public List<string> GetEnabledFeatureNames()
    {
        return Features.Where(haspFeatureInfo => haspFeatureInfo.UnusableFlag != 1).Select(haspFeatureInfo => haspFeatureInfo.FeatureId.ToString(CultureInfo.InvariantCulture)).ToList();
    }
}
