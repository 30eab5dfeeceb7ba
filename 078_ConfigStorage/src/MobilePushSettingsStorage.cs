using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Gardalor.MobilePush;

/// <summary>
/// Persists the registered push devices as an indented XML list beside the assembly.
/// </summary>
public class MobilePushSettingsStorage
{
    private readonly string _tokenStoragePath;
    private bool _loadFailed;

    public MobilePushSettingsStorage()
    {
        _tokenStoragePath = Path.Combine(AppPaths.GetInstallFolder(), "MobilePush\\PushConfig.xml");
    }

    public bool SaveTokens(List<MobilePushDeviceInfo> tokenList)
    {
        try
        {
            if (_loadFailed)
            {
                // The file could not be read when loading: it is read again, and its devices the
                // list lacks are kept; while it still cannot be read, it is left unchanged.
                var stored = LoadTokens();
                if (_loadFailed)
                    throw new InvalidOperationException("push settings file could not be loaded; keeping it unchanged");
                foreach (var device in stored)
                {
                    if (!tokenList.Exists(a => string.Equals(a.Token, device.Token, StringComparison.InvariantCultureIgnoreCase)))
                        tokenList.Add(device);
                }
            }
            var stringBuilder = new StringBuilder();
            var writer = new XmlTextWriter(new StringWriter(stringBuilder));
            writer.Formatting = Formatting.Indented;
            // Writing an empty raw string suppresses the XML declaration, so the stored text
            // carries no encoding attribute that could disagree with the UTF-8 bytes.
            writer.WriteRaw("");

            XmlSerializer serializer = new XmlSerializer(typeof(List<MobilePushDeviceInfo>));
            serializer.Serialize(writer, tokenList);

            var xml = stringBuilder.ToString();
            var data = Encoding.UTF8.GetBytes(xml);
            Gardalor.Util.FileHelper.WriteAllBytes(_tokenStoragePath, data);

            return true;
        }
        catch (Exception ex)
        {
            ErrorLogger.GetLogger("MobilePush").LogException(ex, "can't save push settings");
        }

        return false;
    }

    /// <summary>
    /// A missing file, a bad file or a read error all yield an empty list; after a bad file or a
    /// read error, a save first reads the file again and is refused while it still cannot be read.
    /// </summary>
    public List<MobilePushDeviceInfo> LoadTokens()
    {
        try
        {
            _loadFailed = false;
            if (!File.Exists(_tokenStoragePath))
                return new List<MobilePushDeviceInfo>();

            var fileBytes = Gardalor.Util.FileHelper.ReadAllBytes(_tokenStoragePath);
            var xml = Encoding.UTF8.GetString(fileBytes);

            XmlTextReader reader = new XmlTextReader(new StringReader(xml));
            // The reader with DTD processing prohibited rejects documents containing a DTD before
            // the second parse runs.
            reader.DtdProcessing = DtdProcessing.Prohibit;

            XmlSerializer serializer = new XmlSerializer(typeof(List<MobilePushDeviceInfo>));

            serializer.Deserialize(reader);
            // This second parse uses a fresh reader over the same text, and its result is the one
            // returned.
            var result = (List<MobilePushDeviceInfo>)serializer.Deserialize(new StringReader(xml));

            return result ?? new List<MobilePushDeviceInfo>();
        }
        catch (Exception ex)
        {
            _loadFailed = true;
            ErrorLogger.GetLogger("MobilePush").LogException(ex, "can't load push settings");
        }

        return new List<MobilePushDeviceInfo>();
    }
}
