/*
 * Completes a ChannelSettings object for plate analysis and builds GeneralSettings carrying the
 * SDK version. When analysis is enabled, LoadChannelSettings fills the country list from the
 * legacy UsedCountries or, failing that, from the license template configuration. It then drops
 * countries whose feature is not licensed, sets dynamic timing defaults and lets an XML file
 * override them. The order matters: LoadAvailableFeatures, called during filtering, decides
 * ModuleEnableFastMode, which SetDynamicParameters reads next, and the file values come last so
 * they win over the defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using AutoVPRSPlugin;
using AutoVPRSPlugin.Core.Settings;
using PlateRecognition.Common.Settings.Vit.Feature;
using PlateRecognitionCommon = PlateRecognition.Common.PlateRecognitionCommon;

public static class ChannelSettingsLoader
{
    /// <summary>
    /// Compared as text with the fps of the license sub-feature of type channels; a match turns
    /// fast mode on.
    /// </summary>
    private const string CalvaraFpsParameter = "25";

    /// <summary>
    /// Установка настроек Auto Plugin.
    /// </summary>
    /// <param name="oldObj">Предыдущие настройки Auto Plugin.</param>
    /// <returns>Новые настройки Auto Plugin.</returns>
    public static ChannelSettings LoadChannelSettings(object oldObj)
    {
        var channelSettings = new ChannelSettings();
        try
        {
            // A non-null argument that is not a ChannelSettings makes the cast yield null, and
            // null is what gets returned.
            if (oldObj != null)
            {
                channelSettings = oldObj as ChannelSettings;
            }

            // With analysis disabled, the object is returned untouched.
            if (channelSettings != null && channelSettings.PluginPlateAnaliseEnabled)
            {
                // The license template configuration is used only when there is no legacy
                // UsedCountries list to migrate.
                if (!UpgradeUsedCountries(ref channelSettings))
                {
                    SetLicenseBasedTemplateConfiguration(ref channelSettings);
                }

                FilterAutoVPRSCountriesByAvailableFeatures(ref channelSettings);

                SetDynamicParameters(ref channelSettings);

                SetDynamicParametersFromDisk(ref channelSettings);
            }
        }
        catch (Exception ex)
        {
            // Errors are logged and the object is returned as far as it was completed, so later
            // steps may not have run.
            PlateRecognitionCommon.Logger.LogException(ex, "SetChannelSettings");
        }

        return channelSettings;
    }

    private static void SetDynamicParameters(ref ChannelSettings settings)
    {
        // All times are in microseconds: 2000000 is 2 s, 400000 is 0.4 s and 80000 is 0.08 s.
        const long DynamicOutputTimeoutMcsecs = 2000000;
        const long DynamicComparableTimeMaxSlowMcsecs = 400000;
        const long DynamicComparableTimeMaxFastMcsecs = 80000;

        const uint DynamicOutputFrameCount = 6;

        // The 2 s value goes to DynamicDurationWithoutAccess; DynamicOutputTimeout is left as it
        // was.
        settings.DynamicDurationWithoutAccess = DynamicOutputTimeoutMcsecs;
        settings.DynamicOutputFrameCount = DynamicOutputFrameCount;
        // Only true selects the fast value; both false and null pick 0.4 s, and null is the state
        // LoadAvailableFeatures leaves when no channels sub-feature exists.
        settings.DynamicComparableTimeMax = settings.ModuleEnableFastMode == true
            ? DynamicComparableTimeMaxFastMcsecs
            : DynamicComparableTimeMaxSlowMcsecs;
    }

    private static void SetDynamicParametersFromDisk(ref ChannelSettings settings)
    {
        // Without the file, the defaults set in code stay.
        if (!File.Exists(SpecialPaths.DynamicParamsFilePath))
        {
            return;
        }
        try
        {
            ChannelSettings channelSettings;
            XmlSerializer serializer = new XmlSerializer(typeof(ChannelSettings));
            using (FileStream file = new FileStream(SpecialPaths.DynamicParamsFilePath, FileMode.Open, FileAccess.Read))
            {
                channelSettings = (ChannelSettings)serializer.Deserialize(file);
                file.Close();
            }
            string logMessage = "Применили настройки динамики из файла ChannelSettings.xml: ";

            // A value of -1 in the file means keep the current value for these three fields.
            if (channelSettings.DynamicOutputTimeout != -1)
            {
                settings.DynamicOutputTimeout = channelSettings.DynamicOutputTimeout;
                logMessage = $"{logMessage}DynamicOutputTimeout: {channelSettings.DynamicOutputTimeout}   ";
            }
            if (channelSettings.DynamicDurationWithoutAccess != -1)
            {
                settings.DynamicDurationWithoutAccess = channelSettings.DynamicDurationWithoutAccess;
                logMessage = $"{logMessage}DynamicDurationWithoutAccess: {channelSettings.DynamicDurationWithoutAccess}   ";
            }

            if (channelSettings.DynamicComparableTimeMax != -1)
            {
                settings.DynamicComparableTimeMax = channelSettings.DynamicComparableTimeMax;
                logMessage = $"{logMessage}DynamicComparableTimeMax: {channelSettings.DynamicComparableTimeMax}   ";
            }

            // Frame count and minimum symbol count have no -1 sentinel and are always taken from
            // the file once it has been read.
            settings.DynamicOutputFrameCount = channelSettings.DynamicOutputFrameCount;
            logMessage = $"{logMessage}DynamicOutputFrameCount: {channelSettings.DynamicOutputFrameCount}   ";

            settings.DynamicComparableSymbolsMin = channelSettings.DynamicComparableSymbolsMin;
            logMessage = $"{logMessage}DynamicComparableSymbolsMin: {channelSettings.DynamicComparableSymbolsMin}   ";

            PlateRecognitionCommon.Logger.LogError(logMessage);
        }
        catch (Exception ex)
        {
            // A read or parse failure is logged before any field is copied, so the settings keep
            // the values set in code.
            PlateRecognitionCommon.Logger.LogError($"Не удалось считать ChannelSettings с диска {ex}");
        }
    }

    /// <summary>
    /// Получить настрйоки Auto Plugin.
    /// </summary>
    /// <param name="obj">Объект типа GeneralSettings.</param>
    /// <returns>Разобранные настройки GeneralSettings.</returns>
    public static GeneralSettings LoadGeneralSettings(object obj)
    {
        // The localized error text is used as the version when the SDK version file is absent;
        // otherwise the file's whole text is used as it is.
        string version = Localization.Strings.AutoVPRSPlugin.WindowPluginSettings.ErrorVersion;

        if (File.Exists(SpecialPaths.SdkVersionFilePath))
        {
            version = File.ReadAllText(SpecialPaths.SdkVersionFilePath);
        }

        var generalSettings = new GeneralSettings()
        {
            Version = version
        };

        return generalSettings;
    }

    public static bool UpgradeUsedCountries(ref ChannelSettings channelSettings)
    {
        // With no legacy list, false tells the caller to use the license template configuration.
        if (channelSettings.UsedCountries == null)
        {
            return false;
        }

        string message = "Upgrade UsedCountries: ";
        string messageAutoVPRSCountries = "Upgraded AutoVPRSCountries: ";

        if (channelSettings.AutoVPRSCountries == null)
        {
            channelSettings.AutoVPRSCountries = new List<AutoVPRSCountry>();
        }

        // The migrated list replaces any existing AutoVPRSCountries entries.
        channelSettings.AutoVPRSCountries.Clear();

        foreach (var usedCountry in channelSettings.UsedCountries)
        {
            // Builds the log text; for example, templates A and B become ' A B ' with a leading
            // space.
            string autoTemplates =
                usedCountry.AutoTemplates.Aggregate(" ", (current, autoTemplate) => current + autoTemplate + " ");

            message = message + $"{usedCountry.CountryNumber}(templates:{autoTemplates}) ";

            var autoVPRSCountry = CheckedCountryConverter.ConvertToAutoCountry(usedCountry);
            // Countries the converter cannot map come back as null and are dropped, but they still
            // appear in the UsedCountries log line.
            if (autoVPRSCountry != null)
            {
                channelSettings.AutoVPRSCountries.Add(autoVPRSCountry);
                messageAutoVPRSCountries = messageAutoVPRSCountries + $"{autoVPRSCountry.GetLoadedStr()} ";
            }
        }
        PlateRecognitionCommon.Logger.LogInfo(message);
        PlateRecognitionCommon.Logger.LogInfo(messageAutoVPRSCountries);

        // Clearing the legacy list makes the migration one-time: the next load returns false here
        // and takes the template route.
        channelSettings.UsedCountries = null;

        return true;
    }

    /// <summary>
    /// Установка конфигурации шаблонов в зависимости от лицензии.
    /// </summary>
    /// <param name="channelSettings">Настройки канала.</param>
    private static void SetLicenseBasedTemplateConfiguration(ref ChannelSettings channelSettings)
    {
        // Once a template configuration has been applied, later loads keep the stored country
        // list.
        if (channelSettings.UseConfCountrySettings)
        {
            return;
        }

        var confTemplatesConfig = PluginTemplatesConfigReader.LoadFromDisk();

        // Without a configuration on disk, the existing list is kept.
        if (confTemplatesConfig != null)
        {
            if (channelSettings.AutoVPRSCountries == null)
            {
                channelSettings.AutoVPRSCountries = new List<AutoVPRSCountry>();
            }

            channelSettings.AutoVPRSCountries.Clear();

            foreach (var countryTemplate in confTemplatesConfig.Countries)
            {
                try
                {
                    var autoTemplates = countryTemplate.AllowedPlateTemplates
                        .Select(template => template.PlateType).ToList();
                    var autoVPRSCountry = CheckedCountryConverter.ConvertToAutoCountry(new CheckedCountries()
                    {
                        CountryNumber = countryTemplate.IsoCode,
                        AutoTemplates = autoTemplates
                    });

                    if (autoVPRSCountry == null)
                    {
                        continue;
                    }

                    channelSettings.AutoVPRSCountries.Add(autoVPRSCountry);
                }
                catch (Exception e)
                {
                    // A country that fails to convert is logged and skipped, and the remaining
                    // ones are still added.
                    PlateRecognitionCommon.Logger.LogError($"fewfregf regre{e}");
                }
            }
        }

        // The flag is set only when at least one country was added, so an empty result lets the
        // next load try the configuration again.
        channelSettings.UseConfCountrySettings = channelSettings.AutoVPRSCountries.Any();
    }


    private static void FilterAutoVPRSCountriesByAvailableFeatures(ref ChannelSettings channelSettings)
    {
        LoadAvailableFeatures(ref channelSettings);

        List<AutoVPRSCountry> toRemove = new List<AutoVPRSCountry>();

        // A country is kept only when its FeatureId matches a licensed feature id; for example,
        // features 3 and 7 keep a country with FeatureId 3 and drop one with 5. Removals are
        // collected first because the list cannot change while it is being enumerated.
        foreach (AutoVPRSCountry autoVPRSCountry in channelSettings.AutoVPRSCountries)
        {
            bool toAdd = false;
            foreach (int availableFeature in channelSettings.AvailableFeatures)
            {
                if (availableFeature == autoVPRSCountry.FeatureId)
                {
                    toAdd = true;
                }
            }

            if (!toAdd)
            {
                toRemove.Add(autoVPRSCountry);
            }
        }

        foreach (AutoVPRSCountry autoVPRSCountry in toRemove)
        {
            channelSettings.AutoVPRSCountries.Remove(autoVPRSCountry);
        }
    }


    public static void LoadAvailableFeatures(ref ChannelSettings channelSettings)
    {
        List<Feature> licenseFeatures = PluginFeaturesSdk.GetAvailableFeatures();

        // Feature ids are parsed with int.Parse, so a non-numeric id throws, and that exception
        // reaches the catch in LoadChannelSettings.
        List<int> resultAvailableFeatures = licenseFeatures.Select(availableFeature => int.Parse(availableFeature.Id)).ToList();
        channelSettings.AvailableFeatures = resultAvailableFeatures;
        // Reset to null first so fast mode reflects only the current license; it stays null when
        // no channels sub-feature exists.
        channelSettings.ModuleEnableFastMode = default(bool?);

        const string fpsType = "channels";

        foreach (Feature f in licenseFeatures)
        {
            foreach (SubFeature subFeature in f.SubFeatures)
            {
                if (subFeature.SubType == fpsType)
                {
                    // The first channels sub-feature decides the mode and ends the search.
                    channelSettings.ModuleEnableFastMode = subFeature.Fps == CalvaraFpsParameter;
                    return;
                }
            }
        }
    }

}
