/*
 * Finds the local licence key to use and publishes its vendor, id, protection type and feature
 * list through static fields. The static constructor runs LoadKey once. LoadKey calls
 * ReadHaspKeys, which fetches a page over HTTP from a local port, cuts it into brace-delimited
 * records of quoted name/value pairs and groups them into HaspKey objects. LoadKey then keeps the
 * known vendors and the keys with a usable feature, orders them and publishes the first.
 * GetEnabledFeatureIds and GetModulePath read that state under the same lock. A failure in the
 * constructor surfaces as a TypeInitializationException on first use of the class.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using PlateRecognition.Common;
using PlateRecognition.Common.Settings.Vit.Feature;

public static class HaspKeyLoader
{
    public static string KeyId;
    public static string CurrentVendor;
    public static string CurrentProtectionType;
    public static List<HaspFeature> CurrentFeatures;
    /// <summary>
    /// Guards the Current* fields and KeyId; it is created in the static constructor before that
    /// constructor takes the lock.
    /// </summary>
    private static readonly object SyncRoot;
    private const string HaspFeaturesRequest = "http://127.0.0.1:1947/int/tab_feat.html HTTP/1.1\r\nHost: localhost\r\nConnection: Close\r\n\r\n";

    static HaspKeyLoader()
    {
        SyncRoot = new object();
        lock (SyncRoot)
        {
            CurrentVendor = string.Empty;
            KeyId = string.Empty;
            CurrentFeatures = null;
            LoadKey();
        }
    }

    /// <summary>
    /// Keeps every feature whose Unusable is not 1, so values other than 0 and 1 also count as
    /// enabled here. A new list is returned, so callers can change it without touching
    /// CurrentFeatures.
    /// </summary>
    public static List<string> GetEnabledFeatureIds()
    {
        var result = new List<string>();
        lock (SyncRoot)
        {
            result.AddRange(CurrentFeatures
                .Where(haspKeyFeature => haspKeyFeature.Unusable != 1)
                .Select(haspKeyFeature => haspKeyFeature.Id
                    .ToString(CultureInfo.InvariantCulture)));
        }
        return result;
    }

    /// <summary>
    /// Maps the loaded vendor to one of two folders from SpecialPaths; any other vendor throws.
    /// LoadKey keeps only keys of these same two vendors, so after a successful load one of the
    /// cases matches.
    /// </summary>
    public static string GetModulePath()
    {
        string result;
        lock (SyncRoot)
        {
            switch (CurrentVendor)
            {
                case "107392":
                    result = SpecialPaths.EoawtFolderPath;
                    break;
                case "106763":
                    result = SpecialPaths.AaotbFolderPath;
                    break;
                default:
                    throw new Exception(string.Format("Get module patch, Hasp Key Unknown vendor: {0}",
                        CurrentVendor));
            }
        }
        return result;
    }

    /// <summary>
    /// Parses without an HTML or JSON parser. The lazy regex takes each {...} block, and the (.|\n)
    /// alternation lets a block span lines. Braces and newlines are stripped, the text is split on
    /// "," between quotes, each part is split on ":", and the remaining quotes are removed.
    /// Example: {"haspid":"5","isloc":"1"} gives haspid=5 and isloc=1. Parts without a ":"
    /// separator are dropped. A name repeated in one block makes Dictionary.Add throw.
    /// </summary>
    private static List<HaspKey> ReadHaspKeys()
    {
        try
        {
            var httpWReq = WebRequest.Create(HaspFeaturesRequest);
            var response = httpWReq.GetResponse();
            using (var stream = response.GetResponseStream())
            {
                // An empty list leads LoadKey to its "no suitable keys" exception.
                if (stream == null)
                    return new List<HaspKey>();
                using (var strreader = new StreamReader(stream))
                {
                    var dong = strreader.ReadToEnd();
                    var regex = new Regex("\\{(.|\\n)*?\\}");
                    var matches = regex.Matches(dong);

                    var itemKeys = new List<Dictionary<string, string>>();
                    foreach (var item in matches)
                    {
                        var itemKey = item.ToString();
                        var regexIgnore = new Regex("(\\n|\\}|\\{)*");
                        var sisForSource = regexIgnore.Replace(itemKey, "");
                        var keyItem = new Dictionary<string, string>();
                        var regexSplit = new Regex("\",\"");
                        foreach (var split in regexSplit.Split(sisForSource))
                        {
                            var sisForKey = split;
                            var regexSymbolSplit = new Regex("\":\"");
                            var stuffForKey = regexSymbolSplit.Split(sisForKey);
                            if (stuffForKey != null && stuffForKey.Length > 1)
                            {
                                var keyName = stuffForKey[0].Replace("\"", "");
                                var keyValue = stuffForKey[1].Replace("\"", "");
                                keyItem.Add(keyName, keyValue);
                            }
                        }
                        itemKeys.Add(keyItem);
                    }

                    var result = new List<HaspKey>();
                    // Only records with isloc equal to "1" and with ven and typ present are used,
                    // including feature records. The first such record for a haspid creates the
                    // key, and any fid it carries is ignored. Later records with the same haspid
                    // add a feature only when they carry both fid and unusable.
                    foreach (var item in itemKeys)
                    {
                        var haspId = string.Empty;
                        if (item.ContainsKey("haspid") && item.ContainsKey("isloc") && item["isloc"] == "1" &&
                            item.ContainsKey("haspid"))
                        {
                            haspId = item["haspid"];
                            if (!item.ContainsKey("ven")) continue;
                            var vendorId = item["ven"];
                            if (!item.ContainsKey("typ")) continue;
                            var protectionType = item["typ"];
                            // A new HaspKey is created only when no key with this id is in the
                            // list yet.
                            var existKey = result.Any(y => y.Id == haspId);
                            if (result.Count <= 0 || !existKey)
                            {
                                var haspKeyClass = new HaspKey
                                {
                                    Id = haspId,
                                    Vendor = vendorId,
                                    Features = new List<HaspFeature>(),
                                    ProtectionType = protectionType
                                };
                                result.Add(haspKeyClass);
                            }
                            else if (existKey)
                            {
                                var haspKeyClass = result.First(y => y.Id == haspId);
                                if (item.ContainsKey("fid"))
                                {
                                    var featureId = item["fid"];
                                    if (item.ContainsKey("unusable"))
                                    {
                                        var featureOutdated = item["unusable"];
                                        var haspKeyFeature = new HaspFeature
                                        {
                                            Id = featureId,
                                            Unusable = int.Parse(featureOutdated)
                                        };
                                        haspKeyClass.Features.Add(haspKeyFeature);
                                    }
                                }
                            }
                        }
                    }
                    return result.ToList();
                }
            }
        }
        catch (Exception)
        {
            // Every failure, from a missing local service to a parse error, becomes this single
            // exception with a fixed message. The original exception is not attached as the inner
            // exception.
            throw new Exception("Не удалось прочитать информацию о hasp-ключах.");
        }
    }

    private static void LoadKey()
    {
        var allowedKeys = new List<HaspKey>();
        var vendorsId = new List<string>
        {
            "107392",
            "106763"
        };
        lock (SyncRoot)
        {
            var keys = ReadHaspKeys();
            // Walking the vendor list in order puts the first vendor's keys ahead of the second's
            // in allowedKeys. Each key has one vendor, so none is added twice.
            foreach (var vendorId in vendorsId)
            {
                if (keys != null)
                    allowedKeys.AddRange(keys.Where(itemKey => itemKey.Vendor == vendorId));
            }
            if (allowedKeys.Count == 0)
            {
                throw new Exception("Не найдены подходящие hasp-ключи.");
            }
            var correctKeys = new List<HaspKey>();
            // A key qualifies only if at least one feature has Unusable exactly 0. Keys that got
            // no feature records are dropped here.
            correctKeys.AddRange(allowedKeys.Where(itemKey => itemKey.Features.Any(key => key.Unusable == 0)));
            if (correctKeys.Count == 0)
            {
                throw new Exception("Все найденные hasp-ключи просрочены.");
            }
            if (correctKeys.Count > 1)
            {
                var hasCorrectCountText =
                    string.Format("Подходящих hasp-ключей найдено больше одного: {0}.", correctKeys.Count);
                hasCorrectCountText += "Пытаемся загрузить первый.";
                PlateRecognitionCommon.Logger.LogError(hasCorrectCountText);
            }

            // Keys whose type contains "HL" go before "SL" ones. Among two SL keys, one containing
            // "AdminMode" goes first. Example: "SL" versus "SL-AdminMode" returns 1, so the
            // AdminMode key leads. All other pairs compare equal. List.Sort is not stable, so
            // equal keys may not keep the vendor order built above.
            correctKeys.Sort((k1, k2) =>
            {
                var protection1 = k1.ProtectionType;
                var protection2 = k2.ProtectionType;
                if (protection1.Contains("SL") && protection2.Contains("HL"))
                    return 1;
                if (protection1.Contains("HL") && protection2.Contains("SL"))
                    return -1;
                if (protection1.Contains("HL") && protection2.Contains("HL"))
                    return 0;
                if (protection1.Contains("SL") && protection2.Contains("SL"))
                {
                    if (!protection1.Contains("AdminMode") && protection2.Contains("AdminMode"))
                        return 1;
                    if (protection1.Contains("AdminMode") && !protection2.Contains("AdminMode"))
                        return -1;
                }
                return 0;
            });

            var sb = new StringBuilder();
            foreach (var key in correctKeys)
            {
                var keyStr = FormatKey(key);
                sb.AppendLine(keyStr);
            }
            // Logs every candidate in final priority order before one is chosen.
            PlateRecognitionCommon.Logger.LogInfo(string.Format("Key load priority:{0}", sb));

            var keyClass = correctKeys.FirstOrDefault();
            if (keyClass == null)
            {
                throw new Exception("Ошибка при загрузке hasp-клчюа");
            }
            var strKeyClass = FormatKey(keyClass);
            PlateRecognitionCommon.Logger.LogInfo(string.Format("Used Key:{0}", strKeyClass));

            // All four values come from the same key and are set inside the lock. Readers that
            // take SyncRoot therefore see a consistent set.
            CurrentVendor = keyClass.Vendor;
            KeyId = keyClass.Id;
            CurrentProtectionType = keyClass.ProtectionType;
            CurrentFeatures = keyClass.Features;
        }
    }

    /// <summary>
    /// Builds a one-line description such as "Hasp: Vendor (V); Id (K); ProtectionType (HL);
    /// Features ( 1 2 )". It lists only features whose Unusable is not 1, the same rule
    /// GetEnabledFeatureIds uses.
    /// </summary>
    private static string FormatKey(HaspKey y)
    {
        var result = "Hasp: ";
        result += string.Format("Vendor ({0})", y.Vendor);
        result += string.Format("; Id ({0})", y.Id);
        result += string.Format("; ProtectionType ({0})", y.ProtectionType);
        result += "; Features ( ";
        foreach (var key in y.Features)
        {
            if (key.Unusable != 1)
            {
                result += string.Format("{0} ", key.Id);
            }
        }
        result += ")";
        return result;
    }
}
