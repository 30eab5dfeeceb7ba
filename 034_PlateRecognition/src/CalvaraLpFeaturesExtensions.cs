/*
 * Extension helpers read the objects deserialized from the plate-recognition features XML. Each
 * app entry is classified by its Type text ("general", "templates" or "channels", ignoring case).
 * Feature-level queries combine those checks over the feature's AppFeatures list, and any null
 * list counts as having no apps. Country codes and names are always taken from the first app
 * entry. A plugin key is cut out of a templates app's dll file name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PlateRecognition.Server.Calvara.Features.FeatureXml;

public static class FeatureCountryExtensions
{
    /// <summary>
    /// Select throws on a null AllowedPlateTemplates, so callers should check HasAllowedTemplates
    /// first.
    /// </summary>
    public static List<int> GetPlateTypes(this CalvaraXmlFeatureCountry i)
    {
        return i.AllowedPlateTemplates.Select(calvaraXmlPlateTemplate => calvaraXmlPlateTemplate.PlateType).ToList();
    }

    public static bool HasInverseTemplates(this CalvaraXmlFeatureCountry i)
    {
        return i.InversePlateTemplates != null && i.InversePlateTemplates.Any();
    }

    public static bool HasAllowedTemplates(this CalvaraXmlFeatureCountry i)
    {
        return i.AllowedPlateTemplates != null && i.AllowedPlateTemplates.Any();
    }
}

public static class FeatureExtensions
{
    /// <summary>
    /// This is the "no usable value" result of ParseId and GetFirstCountryIsoCode.
    /// </summary>
    private const int DefaultMinusOne = -1;

    /// <summary>
    /// A missing or non-numeric id gives -1, because int.TryParse fails on null as well as on bad
    /// text.
    /// </summary>
    public static int ParseId(this CalvaraXmlFeature i)
    {
        if (!int.TryParse(i.Id, out var index))
        {
            return DefaultMinusOne;
        }

        return index;
    }

    /// <summary>
    /// The templates app only has to exist somewhere in the list, while the code compared is the
    /// first app's country. A countryCode of -1 would therefore match a templates feature whose
    /// first app has no country.
    /// </summary>
    public static CalvaraXmlFeature FindFeatureByCountryCode(this List<CalvaraXmlFeature> i, int countryCode)
    {
        return i.FirstOrDefault(v => v.HasTemplatesApp() && v.GetFirstCountryIsoCode() == countryCode);
    }

    /// <summary>
    /// A null list gives false, but an empty list gives true, because All over no elements is true.
    /// </summary>
    public static bool AllAppsGeneral(this CalvaraXmlFeature i)
    {
        if (i.AppFeatures != null)
        {
            return i.AppFeatures.All(subFeature => subFeature.IsGeneralApp());
        }

        return false;
    }

    public static bool HasChannelsApp(this CalvaraXmlFeature i)
    {
        if (i.AppFeatures != null)
        {
            return i.AppFeatures.Any(subFeature => subFeature.IsChannelsApp());
        }

        return false;
    }

    public static bool HasTemplatesApp(this CalvaraXmlFeature i)
    {
        if (i.AppFeatures != null)
        {
            return i.AppFeatures.Any(subFeature => subFeature.IsTemplatesApp());
        }

        return false;
    }

    /// <summary>
    /// Both early returns give -1: when there is no app entry at all, and when the first app has no
    /// country element.
    /// </summary>
    public static int GetFirstCountryIsoCode(this CalvaraXmlFeature i)
    {
        var fisrtAppFeature = i.AppFeatures?.FirstOrDefault();

        if (fisrtAppFeature == null)
        {
            return -1;
        }

        var calvaraXmlFeatureCountry = fisrtAppFeature.CalvaraXmlFeatureCountry;
        if (calvaraXmlFeatureCountry == null)
        {
            return DefaultMinusOne;
        }

        return calvaraXmlFeatureCountry.IsoCode;
    }

    /// <summary>
    /// The name comes from the first app entry, which need not be the templates app found by the
    /// check.
    /// </summary>
    public static string GetTemplatesAppName(this CalvaraXmlFeature i)
    {
        if (!i.HasTemplatesApp())
        {
            return string.Empty;
        }

        return GetFirstAppFeatureName(i);
    }

    /// <summary>
    /// As with the templates name, this returns the first app's name even if the channels app is
    /// further down the list.
    /// </summary>
    public static string GetChannelsAppName(this CalvaraXmlFeature i)
    {
        if (!i.HasChannelsApp())
        {
            return string.Empty;
        }

        return GetFirstAppFeatureName(i);
    }

    /// <summary>
    /// Names are returned only when every app is "general". Empty names are dropped and duplicates
    /// removed in first-seen order, so names "a", "", "a", "b" give ["a", "b"].
    /// </summary>
    public static List<string> GetCountryFeatures(this CalvaraXmlFeature i)
    {
        var result = new List<string>();

        if (!i.AllAppsGeneral())
        {
            return result;
        }

        var features = i.AppFeatures;

        if (features == null)
        {
            return result;
        }

        result = features.Where(subFeature => !string.IsNullOrEmpty(subFeature.Name)).Select(subFeature => subFeature.Name).Distinct().ToList();
        return result;
    }

    /// <summary>
    /// HasChannelsApp guarantees a non-empty list, so Max cannot throw. Apps that are not channels
    /// apps count as 0, so two channels apps with "4" and "8" give 8.
    /// </summary>
    public static int GetMaxChannels(this CalvaraXmlFeature i)
    {
        if (!i.HasChannelsApp())
        {
            return 0;
        }

        return i.AppFeatures.Max(subFeature => subFeature.GetChannelCount());
    }

    /// <summary>
    /// This mirrors GetMaxChannels: non-channels apps and unparsable Fps text count as 0 in the
    /// maximum.
    /// </summary>
    public static int GetMaxFps(this CalvaraXmlFeature i)
    {
        if (!i.HasChannelsApp())
        {
            return 0;
        }

        return i.AppFeatures.Max(subFeature => subFeature.GetFps());
    }

    private static string GetFirstAppFeatureName(CalvaraXmlFeature i)
    {
        var fisrtAppFeature = i.AppFeatures?.FirstOrDefault();

        if (fisrtAppFeature == null)
        {
            return string.Empty;
        }

        return fisrtAppFeature.Name;
    }

    /// <summary>The feature whose id parses to the given one, or null (the auto-change's switch target).</summary>
    public static CalvaraXmlFeature GetFeatureById(List<CalvaraXmlFeature> i, int featureId)
    {
        return i.FirstOrDefault(v => v.ParseId() == featureId);
    }
}

public static class FeatureAppExtensions
{
    /// <summary>
    /// These are the Type values the three Is*App checks compare against, ignoring case with the
    /// invariant culture.
    /// </summary>
    private const string Settings = "general";
    private const string Template = "templates";
    private const string Video_analytics = "channels";

    public static bool IsChannelsApp(this CalvaraXmlFeatureApp i)
    {
       return  string.IsNullOrEmpty(i.Type) == false && string.Equals(i.Type, Video_analytics, StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// Returns 0 for a non-channels app, an empty value or non-numeric text, so one bad entry
    /// cannot break GetMaxChannels.
    /// </summary>
    public static int GetChannelCount(this CalvaraXmlFeatureApp i)
    {
        if (!i.IsChannelsApp())
        {
            return 0;
        }

        if (string.IsNullOrEmpty(i.Channels))
        {
            return 0;
        }

        if (!int.TryParse(i.Channels, out var channels))
        {
            return 0;
        }

        return channels;
    }

    public static int GetFps(this CalvaraXmlFeatureApp i)
    {
        if (!i.IsChannelsApp())
        {
            return 0;
        }

        if (string.IsNullOrEmpty(i.Fps))
        {
            return 0;
        }

        if (!int.TryParse(i.Fps, out var channels))
        {
            return 0;
        }

        return channels;
    }

    public static bool IsGeneralApp(this CalvaraXmlFeatureApp i)
    {
        return string.IsNullOrEmpty(i.Type) == false && string.Equals(i.Type, Settings, StringComparison.InvariantCultureIgnoreCase);
    }

    public static bool IsTemplatesApp(this CalvaraXmlFeatureApp i)
    {
        return string.IsNullOrEmpty(i.Type) == false && string.Equals(i.Type, Template, StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// For "vpwi-rks-foo.dll", stripping the leading prefix and the trailing ".dll" leaves
    /// "rks-foo". The first dash segment "rks" is then remapped to "rk". Both patterns are
    /// case-sensitive.
    /// </summary>
    public static string GetPluginKey(this CalvaraXmlFeatureApp i)
    {
        if (!i.IsTemplatesApp())
        {
            return string.Empty;
        }

        if (string.IsNullOrEmpty(i.Name))
        {
            return string.Empty;
        }

        // Проверяем имя dll-библиотеки
        var dllName = Regex.Replace(i.Name, "^vpwi-", string.Empty);
        dllName = Regex.Replace(dllName, "\\.dll$", string.Empty);

        // Split always yields at least one element, so uniCode is never null here.
        var names = dllName.Split('-');
        var uniCode = names.FirstOrDefault();
        return CorrectCountryCode(uniCode);
    }

    /// <summary>
    /// Only the two listed three-letter codes are rewritten, and any other value passes through
    /// unchanged.
    /// </summary>
    private static string CorrectCountryCode(string originalIcaoCode)
    {
        if (originalIcaoCode == "rks")
        {
            originalIcaoCode = "rk";
        }

        if (originalIcaoCode == "abh")
        {
            originalIcaoCode = "ab";
        }

        return originalIcaoCode;
    }
}
