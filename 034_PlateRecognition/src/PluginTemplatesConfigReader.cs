/*
 * Reads PluginTemplatesConfig from the XML file at SpecialPaths.OldFeaturesFilePath. A missing
 * file is logged as an error and any other failure as an exception; both cases return null, so
 * callers must handle null.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Gardalor;
using AutoVPRSPlugin.Core.Settings;
using PlateRecognition.Common;
using PlateRecognition.Common.Settings.Vit.Feature;

public static class PluginTemplatesConfigReader
{
    public static PluginTemplatesConfig LoadFromDisk()
    {
        try
        {
            PluginTemplatesConfig config;
            XmlSerializer serializer = new XmlSerializer(typeof(PluginTemplatesConfig));
            // Opened read-only; the using block disposes the stream even if deserializing throws.
            using (FileStream stream = new FileStream(SpecialPaths.OldFeaturesFilePath, FileMode.Open, FileAccess.Read))
            {
                config = (PluginTemplatesConfig)serializer.Deserialize(stream);
                stream.Close();
            }
            return config;
        }
        catch (FileNotFoundException ex)
        {
            PlateRecognitionCommon.Logger.LogError(string.Format("Could not find file {0}", (object)ex.FileName));
            return null;
        }
        catch (Exception ex)
        {
            PlateRecognitionCommon.Logger.LogException(ex, "Plugin Templates Config Read From Disk");
            return null;
        }
    }
}
