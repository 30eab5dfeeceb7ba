/*
 * Loads the feature catalogue XML from SpecialPaths.FeaturesFilePath and intersects it with the
 * features enabled on the key chosen by HaspKeyLoader. Only series whose id equals the loaded
 * vendor are used. Within them, a feature is kept when its id is enabled on the key and it is not
 * marked disabled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using PlateRecognition.Common;
using PlateRecognition.Common.Settings.Vit.Feature;

namespace AutoVPRSPlugin.Core.Settings
{
    [Serializable]
    public class PluginFeaturesSdk
    {
        [XmlElement("serie")]
        public List<HaspKeySerie> KeysDictionary { get; set; }

        /// <summary>
        /// Any read or deserialise failure, including a missing file, is logged and returned as
        /// null rather than thrown.
        /// </summary>
        public static PluginFeaturesSdk ReadFromDisk()
        {
            try
            {
                PluginFeaturesSdk readPluginFeaturesSdk;
                var xmlReader = new XmlSerializer(typeof (PluginFeaturesSdk));
                using (var reader = new FileStream(SpecialPaths.FeaturesFilePath, FileMode.Open, FileAccess.Read))
                {
                    readPluginFeaturesSdk = (PluginFeaturesSdk) xmlReader.Deserialize(reader);
                    reader.Close();
                }
                return readPluginFeaturesSdk;
            }
            catch (Exception ex)
            {
                PlateRecognitionCommon.Logger.LogException(ex, "Plugin Templates Config Read From Disk");
                return null;
            }
        }

        public static List<Feature> GetAvailableFeatures()
        {
            var result = new List<Feature>();
            // The first use of HaspKeyLoader runs its key loading, which throws if no usable key
            // is found.
            var avaliableFeatures = global::HaspKeyLoader.GetEnabledFeatureIds();
            var vendorId = global::HaspKeyLoader.CurrentVendor;
            PluginFeaturesSdk features = ReadFromDisk();
            if (features != null && features.KeysDictionary != null)
            {
                foreach (var serie in features.KeysDictionary)
                {
                    if (serie.Id != vendorId) continue;
                    foreach (var keyFeature in serie.Features)
                    {
                        foreach (string availableFeature in avaliableFeatures)
                        {
                            if (keyFeature.Id != availableFeature) continue;
                            if (!keyFeature.Disabled)
                            {
                                result.Add(keyFeature);
                            }
                        }
                    }
                }
            }
            // Distinct compares Feature objects by reference. It drops only the same object added
            // twice, as when an id repeats in the enabled list. Two XML entries with equal ids
            // both stay.
            result = result.Distinct().ToList();
            return result;
        }
    }
}
