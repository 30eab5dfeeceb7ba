/*
 * Deserializes the features file into a CalvaraXmlPluginFeaturesSdk. The root element is
 * "PluginFeaturesSdk", holding repeated "serie" elements. Any failure while opening or
 * deserializing, including malformed XML or non-numeric integer fields, is logged and returns
 * null. Callers must therefore check for null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PlateRecognition.Common;
using PlateRecognition.Common.Settings.Vit.Feature;
using System.Xml.Serialization;
using PlateRecognition.Server.Calvara.Features.FeatureXml;

public static class PluginFeaturesReader
{
    public static CalvaraXmlPluginFeaturesSdk GetFeaturesSdkMap()
    {
        try
        {
            var pluginTemplateFeaturesConfig = new XmlSerializer(typeof(CalvaraXmlPluginFeaturesSdk));
            CalvaraXmlPluginFeaturesSdk featuresSdk;

            using (var fs = new FileStream(SpecialPaths.FeaturesFilePath, FileMode.Open, FileAccess.Read))
            {
                featuresSdk = (CalvaraXmlPluginFeaturesSdk)pluginTemplateFeaturesConfig.Deserialize(fs);
                fs.Close();
            }

            return featuresSdk;
        }
        catch (Exception e)
        {
            PlateRecognitionCommon.Logger.LogException(e, "Plugin Templates Config Read From Disk");
            return null;
        }
    }
}

namespace PlateRecognition.Server.Calvara.Features.FeatureXml
{
    [Serializable]
    [XmlRoot("PluginFeaturesSdk")]
    public class CalvaraXmlPluginFeaturesSdk
    {
        /// <summary>
        /// Each "serie" child becomes one list entry in document order.
        /// </summary>
        [XmlElement("serie")]
        public List<CalvaraXmlSerie> KeysDictionary { get; set; }
    }
}
