/*
 * Loads an XML options file from the current data directory, first moving any copy found in the
 * previous or legacy data directory into it. If loading fails, a new document with an Options root
 * is built instead. The constructor then uses XmlHelper to append a section element under the
 * root, which subclasses reach through OptionsNode. SaveVersion writes a Version attribute on the
 * root and saves the document back to the same path, retrying through PathLocator.TryRunSafely if
 * the first save fails.
 */
using System;
using System.IO;
using System.Xml;

public abstract class OptionsFileBase
{
	private const string OptionsElementName = "Options";

	private const string VersionAttributeName = "Version";

	private const string DefaultSectionName = "MacroscopID";

	private readonly Version _version;

	private readonly XmlDocument _document;

	private readonly XmlNode _optionsNode;

	private readonly string _filePath;

	protected XmlDocument Document => _document;

	protected XmlNode OptionsNode => _optionsNode;

	public OptionsFileBase(Version version, string fileName, string sectionName)
	{
		// The previous directory is migrated before the legacy one, so its file wins: once the
		// target exists, the later legacy copy is deleted rather than moved.
		string folder = PathLocator.GetPreviousDataDirectory();
		MigrateOptionsFile(fileName, folder);
		string folder2 = PathLocator.GetLegacyDataDirectory();
		MigrateOptionsFile(fileName, folder2);
		string folder3 = PathLocator.GetDataDirectory();
		fileName = Path.Combine(folder3, fileName);
		_version = version;
		_filePath = fileName;
		_document = new XmlDocument();
		try
		{
			// Any load failure, such as a missing or malformed file, falls back to an empty
			// Options root, so the constructor does not throw on a bad file.
			_document.Load(fileName);
		}
		catch (Exception)
		{
			XmlNode node = _document.CreateElement("Options");
			_document.AppendChild(node);
		}
		// The root is taken as the document's first child.
		XmlNode firstChild = _document.FirstChild;
		_optionsNode = XmlHelper.AppendChildElement(_document, firstChild, sectionName);
	}

	/// <summary>
	/// Moves the file from oldFolder into the data directory, or deletes the old copy if the target
	/// already exists. Errors are logged, not thrown.
	/// </summary>
	private static void MigrateOptionsFile(string fileName, string oldFolder)
	{
		string folder = PathLocator.GetDataDirectory();
		string path = Path.Combine(folder, fileName);
		string path2 = Path.Combine(oldFolder, fileName);
		try
		{
			if (!File.Exists(path2))
			{
				return;
			}
			if (File.Exists(path))
			{
				File.Delete(path2);
				return;
			}
			if (!Directory.Exists(folder))
			{
				Directory.CreateDirectory(folder);
			}
			File.Move(path2, path);
			// Removes the old folder once no other files are left in it.
			if (Directory.GetFileSystemEntries(oldFolder).Length == 0)
			{
				Directory.Delete(oldFolder, recursive: false);
			}
		}
		catch (Exception ex)
		{
			ErrorLogger.Log(ex, "Ошибка перемещения старых профилей в новое расположение " + path);
		}
	}

	public OptionsFileBase(Version version, string fileName)
		: this(version, fileName, "MacroscopID")
	{
	}

	private void SaveToFile(string path)
	{
		try
		{
			// Errors from creating the directory are ignored; if it is still missing, Save throws
			// and SaveVersion handles that.
			string directoryName = Path.GetDirectoryName(path);
			if (!Directory.Exists(directoryName))
			{
				Directory.CreateDirectory(directoryName);
			}
		}
		catch
		{
		}
		_document.Save(path);
	}

	public bool SaveVersion()
	{
		XmlAttribute xmlAttribute = XmlHelper.GetOrCreateAttribute(_document, _document.FirstChild, "Version");
		xmlAttribute.Value = _version.ToString();
		try
		{
			SaveToFile(_filePath);
		}
		catch (Exception ex)
		{
			// Returns false only when the retry through TryRunSafely also fails; the original
			// exception is the one logged.
			if (!PathLocator.TryRunSafely(new PathLocator.SaveDelegate(SaveToFile), _filePath))
			{
				ErrorLogger.Log(ex, "Ошибка при сохранении файла опций на диск");
				return false;
			}
		}
		return true;
	}
}
