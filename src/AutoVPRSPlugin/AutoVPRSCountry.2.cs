/*
 * Describes which plate-recognition country library and template numbers are loaded, and turns a
 * country's template numbers into compact load strings. GetLoadTemplateStrings takes the template
 * prefix from DllName, then CreateLoadTemplateStrings sorts a copy of AutoTemplates and collapses
 * consecutive numbers into ranges through CreateLoadTemplateString. CheckedCountries and
 * GeneralSettings are plain serializable settings holders. GeneralSettings keeps its OS type in an
 * int field so that field can be marked optional for serialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using PlateRecognition.Common;
using PlateRecognition.Settings;

namespace AutoVPRSPlugin
{
    [Serializable]
    [GardalorSerializable]
    public class AutoVPRSCountry
    {
        public int FeatureId;
        public string DllName;

        /// <summary>
        /// Template numbers may be in any order. GetLoadTemplateStrings needs at least one, and
        /// CreateLoadTemplateStrings reads only a sorted copy of them.
        /// </summary>
        public List<int> AutoTemplates = new List<int>();

        /// <summary>
        /// The country's library and its loaded templates, for the log ("vpwi-ab.dll[1,2]").
        /// </summary>
        public string GetLoadedStr()
        {
            return $"{DllName}[{string.Join(",", AutoTemplates)}]";
        }

        public IEnumerable<string> GetLoadTemplateStrings()
        {
            // Returning empty here guarantees that CreateLoadTemplateStrings never indexes element
            // 0 of an empty list.
            if (!this.AutoTemplates.Any())
            {
                PlateRecognitionCommon.Logger.LogError($"Error on GetLoadTemplateStrings. Country has not any templates. DllName: {DllName}");
                return Enumerable.Empty<string>();
            }

            var match = Regex.Match(DllName, @"vpwi-(?<rawPrefixTemplateName>[\w-]+).dll");

            if (!match.Success)
            {
                PlateRecognitionCommon.Logger.LogError($"Error on GetLoadTemplateStrings. Country DllName don't match on regex. DllName: {DllName}");
                return Enumerable.Empty<string>();
            }

            var rawPrefixTemplateName = match.Groups["rawPrefixTemplateName"].Value;
            // Dashes in the captured part become dots, so a DllName of vpwi-ab-cd.dll gives the
            // prefix ab.cd.
            var prefixTemplateName = rawPrefixTemplateName.Replace('-', '.');

            return CreateLoadTemplateStrings(prefixTemplateName);
        }

        private List<string> CreateLoadTemplateStrings(string prefixTemplateName)
        {
            // Sorting a copy leaves AutoTemplates in its stored order while runs of consecutive
            // numbers become adjacent.
            var sortedTemplates = new List<int>(this.AutoTemplates);
            sortedTemplates.Sort();

            var result = new List<string>();

            var previousTemplate = sortedTemplates[0];
            var currentStartTemplate = sortedTemplates[0];
            // Worked example: templates 5,1,2,3,7,8 sort to 1,2,3,5,7,8. The gap before 5 emits
            // [1-3], and the gap before 7 emits 5. The step after the loop then emits [7-8],
            // giving prefix.[1-3], prefix.5, prefix.[7-8].
            for (var index = 1; index < sortedTemplates.Count; index++)
            {
                var currentTemplate = sortedTemplates[index];
                if (previousTemplate != currentTemplate - 1)
                {
                    var loadTemplateString = CreateLoadTemplateString(prefixTemplateName, currentStartTemplate, previousTemplate);
                    result.Add(loadTemplateString);

                    currentStartTemplate = currentTemplate;
                }

                previousTemplate = currentTemplate;
            }

            // The last run never meets a gap inside the loop, so it is flushed here. With a single
            // template this is the only entry.
            var loadLastTemplateString = CreateLoadTemplateString(prefixTemplateName, currentStartTemplate, sortedTemplates.Last());
            result.Add(loadLastTemplateString);

            return result;
        }

        private string CreateLoadTemplateString(string prefixTemplateName, int currentStartTemplate, int previousTemplate)
        {
            // A run of one number is written without brackets, for example prefix.4 rather than
            // prefix.[4-4].
            if (currentStartTemplate != previousTemplate)
            {
                return $"{prefixTemplateName}.[{currentStartTemplate}-{previousTemplate}]";
            }

            return $"{prefixTemplateName}.{currentStartTemplate}";
        }
    }

    [Serializable]
    [GardalorSerializable]
    public class CheckedCountries
    {
        public int CountryNumber;
        public List<int> AutoTemplates;
    }

    [Serializable]
    [GardalorSerializable]
    public class GeneralSettings
    {
        /// <summary>The settings a new server starts with (the constructor's: the local Firebird).</summary>
        public static GeneralSettings GetDefaultSettings()
        {
            return new GeneralSettings();
        }

        /// <summary>
        /// Backing store for OSType as an int. Data saved without it deserializes to 0, which the
        /// getter casts to (OSType)0.
        /// </summary>
        [OptionalField]
        private int _osType;

        public GeneralSettings()
        {
            this.Password = "masterkey";
            this.User = "SYSDBA";
            this.Port = 3050;
            this.IpAddress = "127.0.0.1";
            this.Version = "";
            
            this.OSType = OSType.Windows;
        }

        /// <summary>
        /// Copies every property except ParkingZones, which stays null in the copy.
        /// </summary>
        public GeneralSettings(GeneralSettings generalSettings)
        {
            this.IsDedicated = generalSettings.IsDedicated;
            this.Password = generalSettings.Password;
            this.User = generalSettings.User;
            this.Port = generalSettings.Port;
            this.IpAddress = generalSettings.IpAddress;
            this.Version = generalSettings.Version;
            this.OSType = generalSettings.OSType;
        }

        public bool IsDedicated { get; set; }
        public string IpAddress { get; set; }
        public int Port { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string Version { get; set; }

        /// <summary>The parking zones (091's visualizer, counting report and Vit settings read them; null in data saved without them).</summary>
        public List<ParkingZoneSettings> ParkingZones { get; set; }

        public OSType OSType
        {
            get => (OSType)_osType;
            set => _osType = (int)value;
        }
    }
}
