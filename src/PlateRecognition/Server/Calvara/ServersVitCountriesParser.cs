/*
 * Builds the list of countries the plate-recognition module may use by scanning a folder tree of
 * country directories, each named with a bracketed number and then a name. A top-level directory
 * is either a country itself or a group whose subdirectories are countries under that head. Each
 * country gets a feature id and library name from the first key dictionary read from disk. The
 * constructor then keeps the countries whose feature is available, loads their PNG templates, and
 * serves template bytes by country and template code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using AutoVPRSPlugin;
using AutoVPRSPlugin.Core.Settings;
using PlateRecognition.Common;
using PlateRecognition.Common.Settings.Vit.Feature;

namespace PlateRecognition.Server.Calvara
{
    /// <summary>
    /// All lookups happen in the constructor, so the allowed list is fixed once the object is
    /// built.
    /// </summary>
    [Serializable]
    public class ServersVitCountriesParser
    {
        private readonly PluginFeaturesSdk _keyFeatures;
        private readonly List<VitCountry> _allowedCountries = new List<VitCountry>();
        private readonly List<VitCountry> _allCountries = new List<VitCountry>();

        public ServersVitCountriesParser()
        {
            _keyFeatures = PluginFeaturesSdk.ReadFromDisk();
            FindAllCountriesAndHisFullPathes();
            // For each available feature, only the first scanned country with that feature id is
            // kept. Its Templates are filled from the PNG files in its folder.
            var allowedFeatures = PluginFeaturesSdk.GetAvailableFeatures();
            if (allowedFeatures != null)
                foreach (var feature in allowedFeatures)
                {
                    foreach (var allCountry in _allCountries)
                    {
                        if (feature.Id == allCountry.FeatureId.ToString())
                        {
                            var templates = GetTemplatesForCountry(allCountry);
                            var newCountry = allCountry;
                            newCountry.Templates = templates;
                            _allowedCountries.Add(newCountry);
                            break;
                        }
                    }
                }
        }

        public List<VitCountry> GetAllAllowedCountries
        {
            get { return _allowedCountries; }
        }

        /// <summary>
        /// countryCode is compared with CountryNumber written in invariant culture, and the file
        /// name must equal templateCode plus ".png" exactly. The result is null when either lookup
        /// fails.
        /// </summary>
        public byte[] GetTemplateBytes(string countryCode, string templateCode)
        {
            var currentCountry = _allowedCountries.FirstOrDefault(y => y.CountryNumber.ToString(System.Globalization.CultureInfo.InvariantCulture) == countryCode);
            if (currentCountry == null)
                return null;
            var di = new DirectoryInfo(currentCountry.FullPath);
            var currentFileInfo = di.GetFiles().FirstOrDefault(y => y.Name == templateCode + ".png");
            if (currentFileInfo != null)
                return File.ReadAllBytes(currentFileInfo.FullName);
            return null;
        }


        /// <summary>
        /// Returns everything after the first space. For "(12) Name" the space is at 4 and the
        /// length is 9, so Substring(5, 4) gives "Name". With no space the index is -1 and the
        /// whole name is returned.
        /// </summary>
        private string GetCountryNameFromDirName(string dirName)
        {
            int firstWhileSpace = dirName.IndexOf(" ", StringComparison.Ordinal);
            var lenght = dirName.Length - firstWhileSpace;
            return dirName.Substring(firstWhileSpace + 1, lenght - 1);
        }

        /// <summary>
        /// Reads the digits between the leading character and the first ")". For "(12) Name", ")"
        /// is at 3, so Substring(1, 2) gives 12. A name without ")" or with non-digits throws, and
        /// the scan's catch handles it.
        /// </summary>
        private int GetCountryNumberFromDirName(string dirName)
        {
            int firstRBracket = dirName.IndexOf(")", StringComparison.Ordinal);
            return int.Parse(dirName.Substring(1, firstRBracket - 1));
        }

        /// <summary>
        /// A nested country is matched by its head's number and a top-level one (head -1) by its
        /// own number. Returns 0 when no sub-feature matches.
        /// </summary>
        private int GetFeatureId(VitCountry currentCountry)
        {
            foreach (var feature in _keyFeatures.KeysDictionary.First().Features)
            {
                foreach (var subFeature in feature.SubFeatures)
                {
                    if (subFeature.CountryTemplates != null)
                    {
                        int head = currentCountry.CountryHeadNumber == -1
                            ? currentCountry.CountryNumber
                            : currentCountry.CountryHeadNumber;
                        if (subFeature.CountryTemplates.IsoCode == head)
                        {
                            return int.Parse(feature.Id);
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Only the feature whose id equals the country's FeatureId is searched. A top-level
        /// country matches on its own ISO code. A nested one needs the head's ISO code and a
        /// 1-based sub-feature position equal to its CountryNumber, counting sub-features without
        /// templates too. Returns an empty string when nothing matches.
        /// </summary>
        private string GetDllName(VitCountry currentCountry)
        {
            foreach (var feature in _keyFeatures.KeysDictionary.First().Features)
            {
                if (feature.Id == currentCountry.FeatureId.ToString())
                {
                    var featureCounter = 0;
                    foreach (var subFeature in feature.SubFeatures)
                    {
                        featureCounter++;
                        if (subFeature.CountryTemplates != null)
                        {
                            // A head value of -1 marks a top-level country, as set by the scan
                            // below.
                            if (currentCountry.CountryHeadNumber == -1)
                            {
                                if(subFeature.CountryTemplates.IsoCode != currentCountry.CountryNumber)
                                    continue;
                                return subFeature.Name;
                            }
                            
                            if (subFeature.CountryTemplates.IsoCode == currentCountry.CountryHeadNumber &&
                                    featureCounter == currentCountry.CountryNumber)
                            {                                
                                return subFeature.Name;
                            }
                        }                        
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// GetFeatureId must run before GetDllName, because GetDllName filters by the FeatureId it
        /// sets.
        /// </summary>
        private void FindAllCountriesAndHisFullPathes()
        {            
            try
            {
                var mainTypesDir = new DirectoryInfo(SpecialPaths.TypesForDocsFolderPath);
                foreach (var dir in mainTypesDir.GetDirectories())
                {
                    // Errors are caught per subdirectory, per top-level directory and for the
                    // whole scan. One bad folder is logged and skipped while the rest are still
                    // read.
                    try
                    {
                        // A directory with subdirectories is treated as a head. Its own number and
                        // name become CountryHeadNumber and CountryHeadName for each inner
                        // country.
                        if (dir.GetDirectories().Any())
                        {
                            foreach (var innerDir in dir.GetDirectories())
                            {
                                try
                                {
                                    var currentCountry = new VitCountry
                                    {
                                        CountryName = GetCountryNameFromDirName(innerDir.Name),
                                        CountryNumber = GetCountryNumberFromDirName(innerDir.Name),
                                        CountryHeadNumber = GetCountryNumberFromDirName(dir.Name),
                                        CountryHeadName = GetCountryNameFromDirName(dir.Name),
                                        FullPath = innerDir.FullName
                                    };
                                    currentCountry.FeatureId = GetFeatureId(currentCountry);
                                    currentCountry.DllName = GetDllName(currentCountry);
                                    _allCountries.Add(currentCountry);
                                }
                                catch(Exception exc)
                                {
                                    PlateRecognitionCommon.Logger.LogError("Не удалось прочитать папку страны для модуля автономеров" + exc);
                                }
                            }
                        }
                        else
                        {
                            VitCountry currentCountry = new VitCountry
                            {
                                CountryName = GetCountryNameFromDirName(dir.Name),
                                CountryNumber = GetCountryNumberFromDirName(dir.Name),
                                CountryHeadNumber = -1,
                                FullPath = dir.FullName
                            };
                            currentCountry.FeatureId = GetFeatureId(currentCountry);
                            currentCountry.DllName = GetDllName(currentCountry);
                            _allCountries.Add(currentCountry);
                        }
                    }
                    catch (Exception exc)
                    {
                        PlateRecognitionCommon.Logger.LogError("Не удалось прочитать папку страны для модуля автономеров" + exc);
                    }
                }
            }
            catch (Exception exc)
            {
                PlateRecognitionCommon.Logger.LogError("Не удалось прочитать папку со странами для автономеров" + exc);
            }
        }

        /// <summary>
        /// Each PNG is decoded and re-encoded into PNG bytes, and its template number is parsed
        /// from the file name with ".png" removed. A file that fails to load or has a non-numeric
        /// name is logged and skipped. A folder error leaves the list as it is, possibly empty.
        /// </summary>
        private List<VitAutoTemplate> GetTemplatesForCountry(VitCountry vitCountry)
        {
            var templates = new List<VitAutoTemplate>();
            try
            {
                var templatesDir = new DirectoryInfo(vitCountry.FullPath);
                var filesInfo = templatesDir.GetFiles("*.png");
                foreach (var fileInfo in filesInfo)
                {
                    try
                    {
                        BitmapSource image = new BitmapImage(new Uri(fileInfo.FullName));                        
                        byte[] imageBytes;
                        using (MemoryStream memStream = new MemoryStream())
                        {
                            var encoder = new PngBitmapEncoder();
                            var bitm = BitmapFrame.Create(image);
                            encoder.Frames.Add(bitm);
                            encoder.Save(memStream);
                            imageBytes = memStream.ToArray();
                        }
                        var currentTemplate = new VitAutoTemplate
                        {
                            TemplateNumber = int.Parse(fileInfo.Name.Replace(".png", "")),
                            TemplateImage = imageBytes
                        };
                        templates.Add(currentTemplate);
                    }
                    catch (Exception exc)
                    {
                        PlateRecognitionCommon.Logger.LogError("fe3wr4tf5g54gh523rgrtbh" + exc);
                    }
                }
            }
            catch (Exception exc)
            {
                PlateRecognitionCommon.Logger.LogError("Не удалось прочитать шаблон автономера" + exc);
            }
            return templates;
        }
    }
}
