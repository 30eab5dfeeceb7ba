/*
 * Builds the list of plate-recognition countries from the directory tree under
 * SpecialPaths.TypesForDocsFolderPath and serves their PNG templates. The constructor runs the
 * steps in a fixed order. It first loads the key features, which GetFeatureId and GetDllName read.
 * It then scans the directories into _allCountries, keeps only the countries whose FeatureId is
 * among the collected series features, and loads templates for those. Each directory name supplies
 * a country number in parentheses and a name after the first space.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using AutoVPRSPlugin;
using PlateRecognition.Common;
using PlateRecognition.Common.Settings.Vit.Feature;
using PlateRecognition.Server.Calvara.Features.FeatureXml;

namespace PlateRecognition.Server.Calvara.Engine
{
	[Serializable]
	class ServersVitCountriesParser
	{
		#region Fields
		/// <summary>
		/// Set before the directory scan, because every VitCountry built during the scan reads this
		/// field to get its FeatureId and DllName.
		/// </summary>
		private readonly VitXmlPluginFeaturesSdk _keyFeatures;
		/// <summary>
		/// Filled only at the end of the constructor. It stays empty if the scan finds nothing or
		/// if CollectSerieFeatures returns null.
		/// </summary>
		private readonly List<VitCountry> _allowedCountries = new List<VitCountry>();
		private readonly List<VitCountry> _allCountries = new List<VitCountry>();
		#endregion

		#region Constructor
		public ServersVitCountriesParser()
		{
			_keyFeatures = PluginFeaturesReader.GetKeyFeaturesFromFile();
		    FindAllCountriesAndHisFullPathes();
			var features = FeatureCollector.CollectSerieFeatures();
            // If the series features are null, construction stops with no allowed countries, even
            // though _allCountries is already filled.
            if (features == null) return;

		    // This query is lazy, so the filter below runs the Where and Select again for each
		    // country it checks.
		    var possibleFeatures = features.Where(feature => feature.HasTemplatesApp()).Select(feature => feature.ParseId());
            var allowedCountries = _allCountries.Where(i => possibleFeatures.Contains(i.FeatureId)).ToList();
		    foreach (VitCountry vitCountry in allowedCountries)
		    {
		        vitCountry.Templates = ReadTemplatesForCountryFromDisk(vitCountry);
		    }
			_allowedCountries.AddRange(allowedCountries);
		    
		}
		#endregion

		#region Публичные методы
		/// <summary>
		/// Returns the internal list itself, so any change a caller makes to it changes this
		/// parser's state.
		/// </summary>
		public List<VitCountry> GetAllAllowedCountries
		{
			get { return _allowedCountries; }
		}
		 
		/// <summary>
		/// countryCode must be the invariant decimal form of CountryNumber, so "12" matches but
		/// "012" does not. The file is read fresh from disk, not taken from the re-encoded
		/// Templates. The method returns null when the country is not allowed or when no file is
		/// named exactly templateCode + ".png".
		/// </summary>
		public byte[] GetTemplateBytes(string countryCode, string templateCode)
		{
            var vitCountry = _allowedCountries.FirstOrDefault(i => i.CountryNumber.ToString(CultureInfo.InvariantCulture) == countryCode);
            if (vitCountry == null) return null;

		    // GetFiles throws if the country folder was removed after construction; nothing here
		    // catches that.
		    var directoryInfo = new DirectoryInfo(vitCountry.FullPath);

		    if (directoryInfo.GetFiles().FirstOrDefault(i => i.Name == (templateCode + ".png")) is FileInfo fileInfo)
		    {
		        return File.ReadAllBytes(fileInfo.FullName); 
            }

            return null;
		} 
		#endregion

		#region Приватные методы
		/// <summary>
		/// Takes everything after the first space. For "(12) Alpha", endIndex is 4 and lenght is 6,
		/// so Substring(5, 5) gives "Alpha". With no space, endIndex is -1 and the whole name is
		/// returned.
		/// </summary>
		private string GetCountryNameFromDirName(string dirName)
		{
			var endIndex = dirName.IndexOf(" ", StringComparison.Ordinal);
			var lenght = dirName.Length - endIndex;
			var countryName = dirName.Substring(endIndex + 1, lenght - 1);
			return countryName;
		}

		/// <summary>
		/// Reads the digits between the leading character and ")". "(12) Alpha" gives "12", which
		/// parses to 12. Without ")" the Substring length becomes negative and throws. The caller's
		/// catch then skips that directory.
		/// </summary>
		private int GetCountryNumberFromDirName(string dirName)
		{
			var endIndex = dirName.IndexOf(")", StringComparison.Ordinal);
			var countryNumberString = dirName.Substring(1, endIndex - 1);
			return int.Parse(countryNumberString); 
		}

		/// <summary>
		/// Only the first key group is consulted. A country whose ISO code has no matching feature
		/// with a templates app gets 0.
		/// </summary>
		private int GetFeatureId(VitCountry currentCountry)
		{
			var defaultAutonomerGroup = _keyFeatures.KeysDictionary.FirstOrDefault();
			if (defaultAutonomerGroup == null) return 0;
			var features = defaultAutonomerGroup.Features;
			if (!features.Any()) return 0;
			var isoCode = currentCountry.GetIsoCode();
            var countryFeature = features.FirstOrDefault(i => i.HasTemplatesApp() && i.GetFirstCountryIsoCode() == isoCode);
		    return countryFeature?.ParseId() ?? 0;
		}

		/// <summary>
		/// Matches on both FeatureId and ISO code, so FeatureId has to be set before this runs.
		/// That is why the scan assigns FeatureId first.
		/// </summary>
		private string GetDllName(VitCountry currentCountry)
		{
			var defaultAutonomerGroup = _keyFeatures.KeysDictionary.FirstOrDefault();
			if (defaultAutonomerGroup == null) return String.Empty;
			var features = defaultAutonomerGroup.Features;
			if (!features.Any()) return String.Empty;
			var countryFeature = features.FirstOrDefault(i => i.HasTemplatesApp()  && i.ParseId() == currentCountry.FeatureId 
            && i.GetFirstCountryIsoCode() == currentCountry.GetIsoCode());
			return countryFeature?.GetTemplatesAppName() ?? String.Empty;
		}

		private void FindAllCountriesAndHisFullPathes()
		{
			try
			{
				var directoryInfo = new DirectoryInfo(SpecialPaths.TypesForDocsFolderPath);
				foreach (var subDirectory in directoryInfo.GetDirectories())
				{
					try
					{
						// A folder with subfolders counts as a group. Only its children become
						// countries, each taking its head number and name from the parent, and the
						// parent itself is not added.
						if (subDirectory.GetDirectories().Any())
						{
							foreach (var dirInSubDir in subDirectory.GetDirectories())
							{
								// Each child has its own try, so one badly named child is logged
								// and skipped. A badly named parent, though, makes every one of
								// its children fail here.
								try
								{
									var newVitCountry = new VitCountry()
									{
										CountryName = GetCountryNameFromDirName(dirInSubDir.Name),
										CountryNumber = GetCountryNumberFromDirName(dirInSubDir.Name),
										CountryHeadNumber = GetCountryNumberFromDirName(subDirectory.Name),
										CountryHeadName = GetCountryNameFromDirName(subDirectory.Name),
										FullPath = dirInSubDir.FullName
									};
									newVitCountry.FeatureId = GetFeatureId(newVitCountry);
									newVitCountry.DllName = GetDllName(newVitCountry);
									_allCountries.Add(newVitCountry);
								}
								catch (Exception exception)
								{
									PlateRecognitionCommon.Logger.LogError("Не удалось прочитать папку страны для модуля автономеров" + exception);
								}
								
							}
						}
						else
						{
							// A folder with no subfolders is itself a country. It gets
							// CountryHeadNumber -1 and leaves CountryHeadName unset.
							var newVitCountry = new VitCountry()
							{
								CountryName = GetCountryNameFromDirName(subDirectory.Name),
								CountryNumber = GetCountryNumberFromDirName(subDirectory.Name),
								CountryHeadNumber = -1,
								FullPath = subDirectory.FullName
							};
							newVitCountry.FeatureId = GetFeatureId(newVitCountry);
							newVitCountry.DllName = GetDllName(newVitCountry);
							_allCountries.Add(newVitCountry);
						}

					}
                    catch (Exception exception)
					{
						PlateRecognitionCommon.Logger.LogError("Не удалось прочитать папку страны для модуля автономеров" + exception);
					}
				}
			}
			catch (Exception exception)
			{
				// Reached when the root folder is missing or unreadable. _allCountries then stays
				// empty and no country is allowed.
				PlateRecognitionCommon.Logger.LogError("Не удалось прочитать папку со странами для автономеров" + exception);
			}
		}
		#region Шаблоны

        /// <summary>
        /// Returns whatever templates loaded successfully. If the folder cannot be listed, the list
        /// is empty rather than null.
        /// </summary>
        private List<VitAutoTemplate> ReadTemplatesForCountryFromDisk(VitCountry vitCountry)
        {
            var templateList = new List<VitAutoTemplate>();
            try
            {
                var directoryInfo = new DirectoryInfo(vitCountry.FullPath);
                var pngTemplatesExist = directoryInfo.GetFiles("*.png");
                foreach (var template in pngTemplatesExist)
                {
                    // A file that fails to decode, or whose name is not an integer, is logged and
                    // skipped so the rest of the folder still loads.
                    try
                    {
                        // Decoding through WPF and re-encoding with PngBitmapEncoder stores a
                        // normalised PNG in TemplateImage rather than the file's original bytes.
                        var fileBitmap = new System.Windows.Media.Imaging.BitmapImage(new Uri(template.FullName));
                        byte[] data;
                        using (var ms = new MemoryStream())
                        {

                            var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();

                            var bitmapFrame = System.Windows.Media.Imaging.BitmapFrame.Create(fileBitmap);

                            encoder.Frames.Add(bitmapFrame);

                            encoder.Save(ms);

                            data = ms.ToArray();
                        }

                        // TemplateNumber comes from the file name with ".png" removed. For example
                        // "5.png" gives 5, and a name like "a.png" throws during parsing.
                        var vitAutoTemplate = new VitAutoTemplate()
                        {
                            TemplateNumber = Int32.Parse(template.Name.Replace(".png", "")),
                            TemplateImage = data
                        };
                       
                        templateList.Add(vitAutoTemplate);
                    }
                    catch (Exception exception)
                    {
                        PlateRecognitionCommon.Logger.LogError("fe3wr4tf5g54gh523rgrtbh"+ exception);
                    }
                }
            }
            catch (Exception exception)
            {
                PlateRecognitionCommon.Logger.LogError("Не удалось прочитать шаблон автономера" + exception);
            }
            return templateList;
        }
        #endregion
        #endregion
    }
}
