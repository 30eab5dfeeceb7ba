/*
 * Builds the per-channel plate recognition settings from the object passed in, falling back to a
 * fresh ChannelSettings when it is of another type or when any step throws. When plate analysis is
 * enabled, the country list is first migrated, either from the legacy UsedCountries list or from
 * the templates config on disk. The licensed series features then set fast mode and the available
 * feature ids, and the countries are filtered by those ids. After that, dynamic defaults that
 * depend on fast mode are applied, and any overrides in the dynamic params XML file are applied
 * last. CreateGeneralSettings separately reports the installed SDK version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AutoVPRSPlugin;
using AutoVPRSPlugin.Core.Settings;
using Localization.Strings.AutoVPRSPlugin;
using PlateRecognition.Common;
using PlateRecognition.Common.Settings.Vit.Feature;
using PlateRecognition.Server.Calvara.Features.FeatureXml;

internal static class ChannelSettingsLoader
{
    /// <summary>
    /// A feature that has a channels app and whose max fps equals exactly this value switches the
    /// channel into fast mode.
    /// </summary>
    private const int FastModeMaxFps = 25;

    public static ChannelSettings SetChannelSettings(object settings)
    {
        var defaultSetting = new ChannelSettings();

        try
        {
            var def = settings as ChannelSettings ?? defaultSetting;

            // With analysis disabled, the settings are returned untouched: no migration, feature
            // check or overrides.
            if (!def.PluginPlateAnaliseEnabled)
                return def;

            //Выполнено для перехода на новые настройки стран для VIT при переносе на другое железо
            if (!UpgradeCountriesSettings(def))
                UpgradeConfCountrySettings(def);

            // The order below matters. DefineCoordsSettings fills AvailableFeatures, which
            // CheckSelectedCountries filters on, and sets ModuleEnableFastMode, which
            // SetDynamicParams reads. ChangeSettings runs last so the file can override the
            // hardcoded dynamic values.
            var features = FeatureCollector.CollectSerieFeatures();
            DefineCoordsSettings(def, features);
            CheckSelectedCountries(def);
            SetDynamicParams(ref def);
            ChangeSettings(ref def);

            return def;
        }
        catch (Exception ex)
        {
            PlateRecognitionCommon.Logger.LogException(ex, "SetChannelSettings");
        }

        // Reached only after an exception, so a partly modified settings object is never returned.
        return defaultSetting;
    }

    private static void SetDynamicParams(ref ChannelSettings def)
    {
        def.DynamicDurationWithoutAccess = 2000000;
        def.DynamicOutputFrameCount = 6;
        // Fast mode narrows the comparable time window, for example 80000 instead of 400000.
        def.DynamicComparableTimeMax = def.ModuleEnableFastMode == true ? 80000 : 400000;
    }

    /// <summary>
    /// Настройки динамики из файла ChannelSettings.xml
    /// </summary>
    private static void ChangeSettings(ref ChannelSettings def)
    {
        if (File.Exists(SpecialPaths.DynamicParamsFilePath))
        {
            try
            {
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(ChannelSettings));
                ChannelSettings settingList;
                using (var fs = new FileStream(SpecialPaths.DynamicParamsFilePath, FileMode.Open, FileAccess.Read))
                {
                    settingList = (ChannelSettings)serializer.Deserialize(fs);
                    fs.Close();
                }

                var s = "Применили настройки динамики из файла ChannelSettings.xml: ";
                // A value of -1 in the file means "keep the current value" for these three fields.
                if (settingList.DynamicOutputTimeout != -1)
                {
                    def.DynamicOutputTimeout = settingList.DynamicOutputTimeout;
                    s += "DynamicOutputTimeout: " + settingList.DynamicOutputTimeout + "   ";
                }
                if (settingList.DynamicDurationWithoutAccess != -1)
                {
                    def.DynamicDurationWithoutAccess = settingList.DynamicDurationWithoutAccess;
                    s += "DynamicDurationWithoutAccess: " + settingList.DynamicDurationWithoutAccess + "   ";
                }
                if (settingList.DynamicComparableTimeMax != -1)
                {
                    def.DynamicComparableTimeMax = settingList.DynamicComparableTimeMax;
                    s += "DynamicComparableTimeMax: " + settingList.DynamicComparableTimeMax + "   ";
                }
                // Only a true value is copied, so the file can switch extra angle analysis on but
                // never off.
                if (settingList.PlateExtraAngleAnalise)
                {
                    def.PlateExtraAngleAnalise = settingList.PlateExtraAngleAnalise;
                    s += "PlateExtraAngleAnalise: " + settingList.PlateExtraAngleAnalise + "   ";
                }
                // Scale factors and pixel sizes are applied only when positive, so zero or a
                // negative value leaves the current setting.
                if (settingList.PlateScaleFactorWidth > 0)
                {
                    def.PlateScaleFactorWidth = settingList.PlateScaleFactorWidth;
                    s += "PlateScaleFactorWidth:" + settingList.PlateScaleFactorWidth + "   ";
                }
                if (settingList.PlateScaleFactorHeight > 0)
                {
                    def.PlateScaleFactorHeight = settingList.PlateScaleFactorHeight;
                    s += "PlateScaleFactorHeight:" + settingList.PlateScaleFactorHeight + "   ";
                }
                if (settingList.PlatePixSizeMin > 0)
                {
                    def.PlatePixSizeMin = settingList.PlatePixSizeMin;
                    s += "PlatePixSizeMin:" + settingList.PlatePixSizeMin + "   ";
                }
                if (settingList.PlatePixSizeMax > 0)
                {
                    def.PlatePixSizeMax = settingList.PlatePixSizeMax;
                    s += "PlatePixSizeMax:" + settingList.PlatePixSizeMax + "   ";
                }

                // These two are copied unconditionally. If the file omits them, they take whatever
                // the deserialized ChannelSettings holds by default, replacing the 6 frames set in
                // SetDynamicParams.
                def.DynamicOutputFrameCount = settingList.DynamicOutputFrameCount;
                s += "DynamicOutputFrameCount: " + settingList.DynamicOutputFrameCount + "   ";
                def.DynamicComparableSymbolsMin = settingList.DynamicComparableSymbolsMin;
                s += "DynamicComparableSymbolsMin: " + settingList.DynamicComparableSymbolsMin + "   ";

                PlateRecognitionCommon.Logger.LogInfo(s);
            }
            catch (Exception ex)
            {
                // A missing or unreadable file is only logged, and the values set before this call
                // stay in place.
                PlateRecognitionCommon.Logger.LogError("Не удалось считать ChannelSettings с диска " + ex);
            }
        }
    }

    private static void DefineCoordsSettings(ChannelSettings def, List<VitXmlFeature> features)
    {
        var availFeatures = features
            .Select(feature => FeatureExtensions.ParseId(feature));

        // Only the first feature with a channels app decides. For example, if that feature allows
        // 30 fps, fast mode is off even when a later one allows 25. With no such feature,
        // FirstOrDefault yields false.
        var featureFastMode = features
            .Where(feature => FeatureExtensions.HasChannelsApp(feature))
            .Select(feature => FeatureExtensions.GetMaxFps(feature) == FastModeMaxFps)
            .FirstOrDefault();

        def.ModuleEnableFastMode = featureFastMode;
        def.AvailableFeatures = availFeatures.ToList();
    }

    /// <summary>
    /// Returns true whenever a legacy UsedCountries list existed, even if no country could be
    /// converted, so the config-based upgrade is then skipped. Clearing UsedCountries makes a later
    /// call on the same object take the other branch.
    /// </summary>
    private static bool UpgradeCountriesSettings(ChannelSettings def)
    {
        if (def.UsedCountries == null)
            return false;

        var oldUsedCountries = def.UsedCountries;
        def.UsedCountries = null;
        def.AutoVPRSCountries = null;

        var usedStrList = "";
        var newCountries = new List<AutoVPRSCountry>();
        foreach (var oldCountry in oldUsedCountries)
        {
            try
            {
                var numbers = oldCountry.AutoTemplates;

                // Countries without templates are dropped from the new list, but a country whose
                // conversion throws does not stop the loop.
                if (!numbers.Any())
                    continue;

                var countryNum = oldCountry.CountryNumber;
                // Template numbers are joined with no separator, so templates 1 and 12 log as
                // "112".
                var numbersStr = numbers.Select(t => t.ToString()).Aggregate((i, j) => i + j);
                usedStrList += $"{countryNum}(templates:{numbersStr}) ";

                var newCountry = AutoCountryBuilder.BuildAutoCountry(countryNum, numbers);
                if (newCountry == null)
                    continue;

                newCountries.Add(newCountry);
            }
            catch (Exception ex)
            {
                PlateRecognitionCommon.Logger.LogError("UpgradeCountriesSettings" + ex);
            }
        }

        // The empty seed keeps Aggregate from throwing when no country was converted.
        var upgradeStrList = newCountries.Select(t => t.GetLoadedStr()).Aggregate("", (i, j) => i + j);
        PlateRecognitionCommon.Logger.LogInfo($"Upgrade UsedCountries: {usedStrList}" + Environment.NewLine +
                                              $"Upgraded AutoVPRSCountries: {upgradeStrList}");

        def.AutoVPRSCountries = newCountries;

        return true;
    }

    /// <summary>
    /// Runs only while the config-based countries are not yet in use. The list is emptied first, so
    /// a missing config or missing Countries leaves an empty list rather than stale entries.
    /// </summary>
    private static void UpgradeConfCountrySettings(ChannelSettings def)
    {
        if (def.UseConfCountrySettings)
            return;

        def.UseConfCountrySettings = false;
        def.AutoVPRSCountries = new List<AutoVPRSCountry>();

        var config = PluginTemplatesConfigReader.LoadFromDisk();
        if (config == null)
            return;

        var countries = config.Countries;
        if (countries == null)
            return;

        var modelCountries = new List<AutoVPRSCountry>();
        foreach (var confCountry in countries)
        {
            try
            {
                var templates = FeatureCountryExtensions.GetPlateTypes(confCountry);

                var modelCountry = AutoCountryBuilder.BuildAutoCountry(confCountry.IsoCode, templates);
                if (modelCountry == null)
                    continue;

                modelCountries.Add(modelCountry);
            }
            catch (Exception ex)
            {
                PlateRecognitionCommon.Logger.LogError("fewfregf regre" + ex);
            }
        }

        def.AutoVPRSCountries = modelCountries;
        // The flag becomes true only if at least one country was built, so a failed load is
        // attempted again on the next call.
        def.UseConfCountrySettings = modelCountries.Any();
    }

    /// <summary>
    /// Keeps only countries whose FeatureId appears in AvailableFeatures. For example, with
    /// features {3, 5}, countries for features 3 and 7 reduce to the one for 3.
    /// </summary>
    private static void CheckSelectedCountries(ChannelSettings def)
    {
        var availCountries = def.AutoVPRSCountries;

        def.AutoVPRSCountries = availCountries
            .Where(i => def.AvailableFeatures.Contains(i.FeatureId))
            .ToList();
    }

    public static GeneralSettings CreateGeneralSettings(object settings)
    {
        // The error version is reported unless the installed SDK version is confirmed as actual.
        var version = WindowPluginSettings.ErrorVersion;

        if (SpecialPaths.IsInstalledSdkVersionActual())
        {
            version = SpecialPaths.GetInstalledSdkVersion();
        }

        return new GeneralSettings
        {
            Version = version
        };
    }
}
