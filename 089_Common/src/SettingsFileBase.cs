/*
 * Loads a versioned XML settings file from the current settings folder, after first moving any
 * same-named file from two older folders into it. If loading fails for any reason, an empty
 * document with an Options root is used instead. A child element under the root is then found or
 * created, and subclasses work with it and the document through the protected properties. Save
 * stamps the version on the root and writes the file back. If that write fails, it hands
 * SaveToFile to FileHelper.TrySave and logs the error only when that also fails.
 */
using System;
using System.IO;
using System.Xml;

public abstract class SettingsFileBase
{
    private const string OptionsElementName = "Options";

    private const string VersionAttributeName = "Version";

    private const string DefaultOptionsNodeName = "BrirarelID";

    private readonly Version _version;

    private readonly XmlDocument _document;

    private readonly XmlNode _optionsNode;

    private readonly String _filePath;

    protected XmlDocument Document
    {
        get
        {
            return _document;
        }
    }

    protected XmlNode OptionsNode
    {
        get
        {
            return _optionsNode;
        }
    }

    public SettingsFileBase( Version version, String fileName, String optionsNodeName ) 
	{
        // Миграция существующих профилей
        String folder = FileHelper.GetLegacySettingsFolder( );
        // Both older folders are migrated before loading, so the load below reads a moved file.
        MigrateProfile( fileName, folder );

        folder = FileHelper.GetPreviousSettingsFolder( );
        MigrateProfile( fileName, folder );

        folder = FileHelper.GetSettingsFolder( );
        fileName = Path.Combine( folder, fileName );

		_version = version;
		_filePath = fileName;

	    _document = new XmlDocument( );

	    XmlNode rootNode;
        try
        {
            // Any exception here, such as a missing file or malformed XML, falls back to a new
            // document.
            _document.Load( fileName );
        }
        catch ( Exception )
        {
            XmlNode optionsElement = _document.CreateElement( OptionsElementName );
            _document.AppendChild( optionsElement );
        }
            
        // After the fallback, FirstChild is the Options element that was just appended.
        rootNode = _document.FirstChild;
		_optionsNode = XmlHelper.GetOrCreateElement( _document, rootNode, optionsNodeName );
	}

    private static void MigrateProfile( String fileName, String oldFolder )
    {
        var folder = FileHelper.GetSettingsFolder( );
        String newPath = Path.Combine( folder, fileName );
        String oldPath = Path.Combine( oldFolder, fileName );
        try
        {
            if ( !File.Exists( oldPath ) )
            {
                return;
            }

            // An existing file at the new location wins, and the old copy is deleted unmoved.
            if ( File.Exists( newPath ) )
            {
                File.Delete( oldPath );
                return;
            }

            if ( !Directory.Exists( folder ) )
            {
                Directory.CreateDirectory( folder );
            }

            File.Move( oldPath, newPath );
            // Removes the old folder only once nothing else is left in it.
            if ( Directory.GetFileSystemEntries( oldFolder ).Length == 0 )
            {
                // The delete is non-recursive and runs only after the last entry has been moved
                // out.
                Directory.Delete( oldFolder, false );
            }
        }
        catch ( Exception i )
        {
            // Errors are logged and swallowed, so construction continues with whatever is in the
            // new folder.
            ErrorLogger.LogError( i, "Ошибка перемещения старых профилей в новое расположение " + newPath );
        }
    }

	public SettingsFileBase( Version version, String fileName )
		: this( version, fileName, DefaultOptionsNodeName )
	{
	}

    private void SaveToFile( String path )
    {
        try
        {
            String directory = Path.GetDirectoryName( path );
            if ( !Directory.Exists( directory ) )
            {
                Directory.CreateDirectory( directory );
            }            
        }
        catch
        {
        }
        // Directory creation errors are ignored; only a failed save throws, which Save handles.
        _document.Save( path );
    }

	public Boolean Save( )
	{
		// The version is rewritten on the root on every save, overwriting any loaded value.
		XmlAttribute versionAttribute = XmlHelper.GetOrCreateAttribute( _document, _document.FirstChild, VersionAttributeName );
        versionAttribute.Value = _version.ToString();
		try
		{
            SaveToFile( _filePath );
		}
		catch ( Exception exception )
		{
            if (!FileHelper.TrySave(new FileHelper.SaveAction(SaveToFile), _filePath))
            {
                ErrorLogger.LogError( exception, "Ошибка при сохранении файла опций на диск" );
                return false;
            }
		}
		return true;
	}
}
