/*
 * Stores the push device list as an indented XML file in the server config directory, serialized
 * with XmlSerializer and written or read as UTF-8 bytes through FileHelper. Both methods catch
 * every exception and log it to the "MobilePush" logger. A failed save returns false, while a
 * failed or missing load yields an empty list, so callers always receive a usable list.
 */
using Gardalor.MobilePush;
using Gardalor.Network;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

public class PushSettingsStorage
{
    /// <summary>
    /// The path is fixed when the instance is created.
    /// </summary>
    private readonly string _xmlFilePath = Path.Combine(AppDataLocator.GetServerConfigDirectory(), "MobilePush\\PushConfig.xml");

    public bool SaveDevices(List<MobilePushDeviceInfo> array)
    {
        try
        {
            // Serializing into memory first means the file is touched only after serialization has
            // succeeded.
            var stringWriter = new System.Text.StringBuilder();

            var xmlTextWriter = new XmlTextWriter(new StringWriter(stringWriter)) { Formatting = Formatting.Indented };
            xmlTextWriter.WriteRaw("");

            var serializer = new XmlSerializer(typeof(List<MobilePushDeviceInfo>));
            serializer.Serialize(xmlTextWriter, array);

            var text = stringWriter.ToString();
            var bytes = System.Text.Encoding.UTF8.GetBytes(text);
            // The whole file is replaced with the new content on each save; no merging with the
            // existing file takes place.
            FileHelper.WriteAllBytes(_xmlFilePath, bytes);
        }
        catch (Exception e)
        {
            ErrorReporter.GetLogger("MobilePush").LogException(e, "can't save push settings");
            return false;
        }
        return true;
    }

    public List<MobilePushDeviceInfo> LoadDevices()
    {
        try
        {
            if (File.Exists(_xmlFilePath))
            {
                var bytes = FileHelper.ReadAllBytes(_xmlFilePath);
                var text = System.Text.Encoding.UTF8.GetString(bytes);
                // Setting XmlResolver to null stops the reader from resolving external DTDs or
                // entities referenced by the file.
                var xmlTextReader = new XmlTextReader(new StringReader(text)) { XmlResolver = null };
                var serializer = new XmlSerializer(typeof(List<MobilePushDeviceInfo>));
                serializer.Deserialize(xmlTextReader);
                var stringWriter = new StringReader(text);
                var res = (List<MobilePushDeviceInfo>) serializer.Deserialize(stringWriter);
                // A null result from deserialization is replaced with an empty list, so the caller
                // never receives null.
                return res ?? (new List<MobilePushDeviceInfo>());
            }
            return new List<MobilePushDeviceInfo>();
        }
        catch (Exception e)
        {
            ErrorReporter.GetLogger("MobilePush").LogException(e, "can't load push settings");
        }
        // Reached only after an exception was logged, so a corrupt file behaves like an empty
        // registry.
        return new List<MobilePushDeviceInfo>();
    }
}
