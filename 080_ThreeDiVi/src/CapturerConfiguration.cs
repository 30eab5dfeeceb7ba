/*
 * Derives the SDK's file locations from an install root and writes single-use copies of the
 * capturer XML config. The constructor fixes the DLL path at root/bin/facerec.dll and the config
 * directory at root/conf/facerec. UpdateCapturerConfig copies common_capturer4.xml to a uniquely
 * named temp file with new minimum and maximum face sizes, and returns only that file name,
 * relative to ConfigDirectory. DeleteTempConfigs removes such copies by their shared name prefix.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Linq;
using System.Xml;

public class CapturerConfiguration
{
    private const string TempConfigPrefix = "tmp_config";
    private const string CapturerConfigFileName = "common_capturer4.xml";
    private const string BinDirectoryName = "bin";
    private const string DllFileName = "facerec.dll";
    private const string ConfigSubdirectory = "conf/facerec";

    private readonly string rootPath;
    private readonly string dllPath;
    private readonly string configDirectory;

    public string RootPath
    {
        get
        {
            return rootPath;
        }
    }

    public string DllPath
    {
        get
        {
            return dllPath;
        }
    }

    public string ConfigDirectory
    {
        get
        {
            return configDirectory;
        }
    }

    public CapturerConfiguration(string rootDirectory)
    {
        rootPath = rootDirectory;
        // For root "C:\SDK" this gives "C:\SDK\bin\facerec.dll"; the config directory keeps the
        // forward slash, as "C:\SDK\conf/facerec".
        dllPath = Path.Combine(RootPath, BinDirectoryName, DllFileName);
        configDirectory = Path.Combine(RootPath, ConfigSubdirectory);
    }

    public void DeleteTempConfigs()
    {
        DeleteTempConfigs(ConfigDirectory, TempConfigPrefix);
    }

    /// <summary>
    /// Only files directly in directory are checked, not subdirectories, and StartsWith(string)
    /// compares case-sensitively under the current culture.
    /// </summary>
    public void DeleteTempConfigs(string directory, string prefix)
    {
        DirectoryInfo f = new DirectoryInfo(directory);
        foreach (FileInfo file in f.GetFiles())
            if (file.Name.StartsWith(prefix))
                file.Delete();
    }

    public string UpdateCapturerConfig(int minSize, int maxSize)
    {
        // The returned value is a bare file name, so callers must combine it with ConfigDirectory
        // to reach the file.
        string c = MakeTempFileName(CapturerConfigFileName);

        string srcFile = Path.Combine(ConfigDirectory, CapturerConfigFileName);
        string dstFile = Path.Combine(ConfigDirectory, c);

        if (!System.IO.File.Exists(srcFile))
            throw new FileNotFoundException(
                string.Format("Файл конфигурации {0} для модуля лиц 3DiVi не найден.",
                srcFile));

        XDocument doc = XDocument.Load(srcFile);

        // Only direct children of the root element are changed; if either element is absent, that
        // value stays as in the source file and no error is raised.
        XElement minEl = doc.Root.Element("min_size");
        if (minEl != null) minEl.Value = minSize.ToString();
        XElement maxEl = doc.Root.Element("max_size");
        if (maxEl != null) maxEl.Value = maxSize.ToString();

        // UTF8Encoding(false) writes the file without a byte-order mark.
        using (XmlTextWriter writer = new XmlTextWriter(dstFile, new UTF8Encoding(false)))
            doc.Save(writer);
        return c;
    }

    public string MakeTempFileName(string fileName)
    {
        // Format "N" gives 32 hex digits with no hyphens, so a name looks like tmp_config_<32
        // hex>_common_capturer4.xml. It starts with TempConfigPrefix, so the parameterless
        // DeleteTempConfigs matches it.
        string guid = Guid.NewGuid().ToString("N");
        return string.Format("{0}_{1}_{2}", TempConfigPrefix, guid, fileName);
    }
}
