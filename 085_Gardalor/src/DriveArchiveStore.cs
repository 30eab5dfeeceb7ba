/*
 * Maps the archive's on-disk layout to storage operations for one drive root, using
 * ArchivePathBuilder for every path. Archive data lives under root/channel/archive type/media
 * code/folder/file, and index files sit under a separate index root folder. Read methods open
 * HddFileStream readers, and the ReadSamples overloads open writers. TryReadFlag, IsAvailable,
 * IsValid and TryDeleteFolder delete files or folders. The Get* methods list subfolders at each
 * level of the layout and parse their names back into keys, skipping names that do not parse. In
 * read-only mode every writing or deleting method either throws or returns false before it touches
 * the disk.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Gardalor.NewArchive;

/// <inheritdoc />
internal partial class DriveArchiveStore : IArchiveStorage
{
	public StorageDriveInfo StorageDrive { get; }

	public IDriveSpaceInfo ExternalOccupiedSpace { get; }

	/// <summary>
	/// When true, the ReadSamples overloads throw ArchiveInternalException and the deleting methods
	/// return false without touching the disk.
	/// </summary>
	public bool IsReadOnly { get; }

	private ArchiveDrivesService ExternalArchiveDrivesInfo { get; }

	/// <summary>
	/// Passed unchanged as the last argument of every HddFileStream.OpenWrite call in this class.
	/// </summary>
	private int ExternalRecordsBuferSizeMb { get; }

	/// <inheritdoc />
	public DriveArchiveStore(StorageDriveInfo storageDriveInfo, IDriveSpaceInfo externalArchiveOccupiedSpace, ArchiveDrivesService externalArchiveDrivesInfo, int externalRecordsBuferSizeMb, bool isReadOnly = false)
	{
		// Only these two arguments are checked; externalArchiveDrivesInfo is used only in
		// TryGetFreeSpaceInBytes, which turns any exception from it into a false result.
		if (storageDriveInfo == null)
			throw new ArgumentNullException("storageDriveInfo");

		if (externalArchiveOccupiedSpace == null)
			throw new ArgumentNullException("externalArchiveOccupiedSpace");

		StorageDrive = storageDriveInfo;
		ExternalOccupiedSpace = externalArchiveOccupiedSpace;
		ExternalArchiveDrivesInfo = externalArchiveDrivesInfo;
		IsReadOnly = isReadOnly;
		ExternalRecordsBuferSizeMb = externalRecordsBuferSizeMb;
	}

	/// <inheritdoc />
	public DateTime GetTimestamp(ArchiveStreamKey archiveFile)
	{
		// Any exception, such as an invalid path, yields DateTime.MinValue. A missing file does
		// not throw here, because FileInfo reports a fixed placeholder creation time for it
		// instead.
		try
		{
			var fileInfo = new FileInfo(ArchivePathBuilder.BuildFilePath(archiveFile, StorageDrive.StoragePath));
			return fileInfo.CreationTimeUtc;
		}
		catch (Exception)
		{
			return DateTime.MinValue;
		}
	}

	/// <inheritdoc />
	public IFrameStream OpenStream(ArchiveStreamKey archiveFile)
	{
		return HddFileStream.OpenRead(ArchivePathBuilder.BuildFilePath(archiveFile, StorageDrive.StoragePath), 4096);
	}

	/// <inheritdoc />
	public IFrameStream OpenStream(ServerIdName indexSearchResult)
	{
		return HddFileStream.OpenRead(ArchivePathBuilder.BuildFilePath(indexSearchResult, StorageDrive.StoragePath), 4096);
	}

	/// <inheritdoc />
	public IDataStream ReadSamples(ArchiveStreamKey archiveFile, long fileSize, bool checkFileExists)
	{
		// The path is built before the read-only check so that the exception message can include
		// it.
		var stopwath = new ArchiveTimer(1500);
		stopwath.RegisterPath("");
		var fileName = ArchivePathBuilder.BuildFilePath(archiveFile, StorageDrive.StoragePath);
		stopwath.UnregisterPath("StorageDriveHddUtils.GetFullName");

		if (IsReadOnly)
			throw new ArchiveInternalException($"Попытка создать файловый поток на запись для архивного файла в режиме readonly, по пути {fileName}");

		// Despite the method name, this opens the archive file for writing with the requested
		// size, passing the caller's checkFileExists flag through.
		return HddFileStream.OpenWrite(fileName, fileSize, checkFileExists, ExternalRecordsBuferSizeMb);
	}

	/// <inheritdoc />
	public IDataStream ReadSamples(ServerIdName indexSearchResult, long fileSize)
	{
		var fileName = ArchivePathBuilder.BuildFilePath(indexSearchResult, StorageDrive.StoragePath);

		if (IsReadOnly)
			throw new ArchiveInternalException($"Попытка создать файловый поток на запись для архивного индекса в режиме readonly, по пути {fileName}");

		// Index writes never ask OpenWrite to check for an existing file.
		return HddFileStream.OpenWrite(fileName, fileSize, false, ExternalRecordsBuferSizeMb);
	}

	/// <inheritdoc />
	public IDataStream ReadSamples(FolderKey folderInfo, long fileSize)
	{
		var fileName = ArchivePathBuilder.BuildFilePath(folderInfo, StorageDrive.StoragePath);

		if (IsReadOnly)
			throw new ArchiveInternalException($"Попытка создать файловый поток на запись для индекса папки с архивными файлами в режиме readonly, по пути {fileName}");

		return HddFileStream.OpenWrite(fileName, fileSize, false, ExternalRecordsBuferSizeMb);
	}

	/// <summary>
	/// Reads a folder index (.fidx) file; only GetIdsBetween uses it.
	/// </summary>
	private IFrameStream OpenStream(FolderKey folderInfo)
	{
		return HddFileStream.OpenRead(ArchivePathBuilder.BuildFilePath(folderInfo, StorageDrive.StoragePath), 4096);
	}

	/// <inheritdoc />
	public bool TryReadFlag(ArchiveStreamKey archiveFile, out bool fileExist)
	{
		// Returns false in read-only mode or when deletion throws. It returns true with fileExist
		// false when there was no file, and true with fileExist true after a successful delete.
		fileExist = false;

		if (IsReadOnly)
			return false;

		var recordFile = string.Empty;
		try
		{
			var stopwath = new ArchiveTimer(1500);
			stopwath.RegisterPath("");
			recordFile = ArchivePathBuilder.BuildFilePath(archiveFile, StorageDrive.StoragePath);
			if (!File.Exists(recordFile))
			{
				return true;
			}

			File.Delete(recordFile);
			fileExist = true;
			// The timer is unregistered only on the delete path, not when the file was already
			// absent.
			stopwath.UnregisterPath("StorageDriveHdd.TryDeleteFile");
			return true;
		}
		catch (Exception ex)
		{
			ArchiveLogs.ErrorLogger.LogInfoException(ex, $"Не смогли удалить архивный файл по пути {recordFile}");
			return false;
		}
	}

	/// <inheritdoc />
	public bool IsAvailable(ServerIdName indexSearchResult)
	{
		// Deletes the index file if it exists; true means the file is now absent, false means
		// read-only mode or a failed delete.
		if (IsReadOnly)
			return false;

		var indexFile = string.Empty;
		try
		{
			indexFile = ArchivePathBuilder.BuildFilePath(indexSearchResult, StorageDrive.StoragePath);
			if (File.Exists(indexFile))
			{
				File.Delete(indexFile);
			}
		}
		catch (Exception ex)
		{
			ArchiveLogs.ErrorLogger.LogInfoException(ex, $"Не смогли удалить архивный индекс по пути {indexFile}");
			return false;
		}

		return true;
	}

	/// <inheritdoc />
	public bool IsValid(FolderKey folderInfo)
	{
		// Same contract as IsAvailable, but for the folder's .fidx index file.
		if (IsReadOnly)
			return false;

		try
		{
			var indexFile = ArchivePathBuilder.BuildFilePath(folderInfo, StorageDrive.StoragePath);
			if (File.Exists(indexFile))
				File.Delete(indexFile);
		}
		catch (Exception ex)
		{
			ArchiveLogs.ErrorLogger.LogInfoException(ex, "Не смогли удалить индекс для папки архивных файлов.");
			return false;
		}

		return true;
	}

	/// <inheritdoc />
	public bool TryGetFreeSpaceInBytes(out long value)
	{
		// value stays 0 whenever false is returned.
		value = 0;

		try
		{
			value = ExternalArchiveDrivesInfo.GetDriveInfo(StorageDrive.StoragePath).AvailableFreeSpace;
			return true;
		}
		catch (Exception ex)
		{
			ArchiveLogs.ErrorLogger.LogInfoException(ex, $"Не смогли узнать свободное место для диска {StorageDrive.StoragePath}");
			return false;
		}
	}

	/// <inheritdoc />
	public bool TryDeleteFolder(ArchiveMediaDescriptionKey recordSearchResult, Guid folderId)
	{
		if (IsReadOnly)
			return false;

		var folder = string.Empty;
		try
		{
			folder = ArchivePathBuilder.BuildFilePath(recordSearchResult, folderId, StorageDrive.StoragePath);
			if (Directory.Exists(folder))
			{
				// Directory.Delete without the recursive flag throws on a non-empty folder. That
				// exception is only logged, and the method still returns true.
				Directory.Delete(folder);
			}
		}
		catch (Exception ex)
		{
			ArchiveLogs.ErrorLogger.LogInfoException(ex, $"Не удалось удалить папку {folder}.");
		}

		return true;
	}

	/// <inheritdoc />
	public IEnumerable<Guid> GetChannelIds()
	{
		var channels = new List<Guid>();

		string[] channelDirectories;
		var path = string.Empty;
		try
		{
			path = StorageDrive.StoragePath;
			// A missing storage root gives an empty list rather than an error.
			if (!Directory.Exists(path))
				return channels;

			channelDirectories = Directory.GetDirectories(path);
		}
		catch (Exception ex)
		{
			ArchiveLogs.ErrorLogger.LogInfoException(ex, $"Не удалось получить список папок каналов по пути {path}");
			return channels;
		}

		foreach (var channelDirectory in channelDirectories)
		{
			try
			{
				// The index root folder sits beside the channel folders under the storage root, so
				// it is skipped by name, ignoring case, and never reported as a channel.
				if (string.Equals(Path.GetFileName(channelDirectory), ArchivePathBuilder.IndexRootFolderName, StringComparison.InvariantCultureIgnoreCase))
					continue;
			}
			catch (ArgumentException ex)
			{
				ArchiveLogs.ErrorLogger.LogInfoException(ex, $"Некорректный путь {channelDirectory}");
				continue;
			}

			Guid channel;
			// Folders whose names are not GUIDs are silently ignored.
			if (ArchivePathBuilder.TryParseGuidFileName(channelDirectory, out channel))
				channels.Add(channel);
		}

		return channels;
	}

	/// <inheritdoc />
	public IEnumerable<ArchiveTypes> GetArchiveTypes(Guid channel)
	{
		var archiveTypes = new List<ArchiveTypes>();

		string[] archiveTypeDirectories;
		var path = string.Empty;
		try
		{
			path = Path.Combine(StorageDrive.StoragePath, channel.ToString("N"));
			if (!Directory.Exists(path))
				return archiveTypes;

			archiveTypeDirectories = Directory.GetDirectories(path);
		}
		catch (Exception ex)
		{
			ArchiveLogs.ErrorLogger.LogInfoException(ex, $"Не удалось получить список папок по пути {path}");
			return archiveTypes;
		}

		foreach (var archiveTypeDirectory in archiveTypeDirectories)
		{
			int valueInt;
			// A folder counts only if its name is an integer that is also a defined ArchiveTypes
			// value; for example, a folder named "abc" or one whose number has no enum member is
			// skipped.
			if (!ArchivePathBuilder.TryParseIntFileName(archiveTypeDirectory, out valueInt))
				continue;

			if (!Enum.IsDefined(typeof(ArchiveTypes), valueInt))
				continue;

			var archiveType = (ArchiveTypes)valueInt;
			archiveTypes.Add(archiveType);
		}

		return archiveTypes;
	}

	/// <inheritdoc />
	public IEnumerable<MediaTypeCode> GetArchiveRanges(Guid channel, ArchiveTypes archiveType)
	{
		var fileAndExternalMedias = new List<MediaTypeCode>();

		string[] fileAndExternalMediaDirectories;
		var path = string.Empty;
		try
		{
			path = Path.Combine(StorageDrive.StoragePath, channel.ToString("N"), ((int)archiveType).ToString(CultureInfo.InvariantCulture));
			if (!Directory.Exists(path))
				return fileAndExternalMedias;

			fileAndExternalMediaDirectories = Directory.GetDirectories(path);
		}
		catch (Exception ex)
		{
			ArchiveLogs.ErrorLogger.LogInfoException(ex, $"Не смогли получить список папок по пути {path}");
			return fileAndExternalMedias;
		}

		foreach (var fileAndExternalMediaDirectory in fileAndExternalMediaDirectories)
		{
			int valueInt;
			// Folder names take the form "<media type>" or "<media type>.<sub id>". For example,
			// "2.5" gives parts ["2", "5"], and a bare "2" gives sub id 0.
			var parts = Path.GetFileName(fileAndExternalMediaDirectory).Split('.');
			if (!ArchivePathBuilder.TryParseIntFileName(parts[0], out valueInt))
				continue;

			if (!Enum.IsDefined(typeof(Gardalor.NewArchive.MediaTypes), valueInt))
				continue;

			var mediaType = (Gardalor.NewArchive.MediaTypes)valueInt;
			if (parts.Length > 1)
			{
				var externalArchiveId = 0;

				// A name with an unparsable sub id, such as "2.x", is dropped, not treated as sub
				// id 0.
				if (int.TryParse(parts[1], out externalArchiveId))
					fileAndExternalMedias.Add(new MediaTypeCode(mediaType, externalArchiveId));
			}
			else
				fileAndExternalMedias.Add(new MediaTypeCode(mediaType, 0));
		}

		return fileAndExternalMedias;
	}

	/// <inheritdoc />
	public IEnumerable<Guid> GetIdsBefore(Guid channel, ArchiveTypes archiveType, MediaTypeCode fileAndMediaArchive)
	{
		var foldersInFileAndMediaArchive = new List<Guid>();

		string[] foldersInFileAndMediaArchiveDirectories;
		var path = string.Empty;
		try
		{
			// The media code's Key is used directly as the folder name, matching the segment
			// ArchivePathBuilder writes.
			path = Path.Combine(StorageDrive.StoragePath, channel.ToString("N"), ((int)archiveType).ToString(CultureInfo.InvariantCulture), fileAndMediaArchive.Key);
			if (!Directory.Exists(path))
				return foldersInFileAndMediaArchive;

			foldersInFileAndMediaArchiveDirectories = Directory.GetDirectories(path);
		}
		catch (Exception ex)
		{
			ArchiveLogs.ErrorLogger.LogInfoException(ex, $"Не смогли получить список папок по пути {path}");
			return foldersInFileAndMediaArchive;
		}

		foreach (var item in foldersInFileAndMediaArchiveDirectories)
		{
			Guid directoryIdentity;
			if (!ArchivePathBuilder.TryParseGuidFileName(item, out directoryIdentity))
				continue;

			foldersInFileAndMediaArchive.Add(directoryIdentity);
		}

		return foldersInFileAndMediaArchive;
	}

	/// <inheritdoc />
	public IEnumerable<Guid> GetIdsBetween(Guid channel, ArchiveTypes archiveType, MediaTypeCode fileAndMediaArchive, Guid folderName)
	{
		var path = string.Empty;

		try
		{
			// First tries the folder's .fidx index, which lists the folder's file ids without
			// scanning the directory.
			path = Path.Combine(StorageDrive.StoragePath, channel.ToString("N"), ((int)archiveType).ToString(CultureInfo.InvariantCulture),
				fileAndMediaArchive.Key, $"{folderName.ToString("N")}.fidx");
			if (File.Exists(path))
			{
				var folderKey = new FolderKey(new ArchiveMediaDescriptionKey(archiveType, fileAndMediaArchive.MediaType, channel, fileAndMediaArchive.SubType), folderName);
				using (var diskStream = OpenStream(folderKey))
				{
					GuidArrayRecord entityIndexFileFolder;
					// The whole index file is read into memory and deserialized as one
					// GuidArrayRecord; its Guids are returned as is.
					BinarySerializer.Read(diskStream.ReadBytes((int)diskStream.Length), 0, out entityIndexFileFolder);
					return entityIndexFileFolder.Guids;
				}
			}
		}
		catch (Exception ex)
		{
			// A failed index read is only logged; control falls through to the directory scan
			// below.
			ArchiveLogs.ErrorLogger.LogInfoException(ex, $"Не смогли прочитать индекс для папки архивных файлов по пути {path}.");
		}

		// Fallback used when there is no index file or it could not be read: list the files in the
		// folder and parse each file name as a GUID.
		var foldersInFileAndMediaArchive = new List<Guid>();

		string[] foldersInFileAndMediaArchiveDirectories;
		path = string.Empty;
		try
		{
			path = Path.Combine(StorageDrive.StoragePath, channel.ToString("N"), ((int)archiveType).ToString(CultureInfo.InvariantCulture),
				fileAndMediaArchive.Key, folderName.ToString("N"));
			if (!Directory.Exists(path))
				return foldersInFileAndMediaArchive;

			// Lists files, not subfolders; Path.GetFileNameWithoutExtension inside
			// TryParseGuidFileName strips any extension before parsing.
			foldersInFileAndMediaArchiveDirectories = Directory.GetFiles(path);
		}
		catch (Exception ex)
		{
			ArchiveLogs.ErrorLogger.LogInfoException(ex, $"Не смогли получить список файлов по пути {path}");
			return foldersInFileAndMediaArchive;
		}

		foreach (var item in foldersInFileAndMediaArchiveDirectories)
		{
			Guid directoryIdentity;
			if (!ArchivePathBuilder.TryParseGuidFileName(item, out directoryIdentity))
				continue;

			foldersInFileAndMediaArchive.Add(directoryIdentity);
		}

		return foldersInFileAndMediaArchive;
	}

	/// <inheritdoc />
	public IEnumerable<Guid> GetFolders()
	{
		// Guid.Empty is always included because BuildFilePath puts indexes whose Second is
		// Guid.Empty directly in the index root, with no subfolder.
		var channels = new List<Guid> { Guid.Empty };

		string[] channelDirectories;
		var path = string.Empty;
		try
		{
			path = Path.Combine(StorageDrive.StoragePath, ArchivePathBuilder.IndexRootFolderName);
			if (!Directory.Exists(path))
				return channels;

			channelDirectories = Directory.GetDirectories(path);
		}
		catch (Exception ex)
		{
			ArchiveLogs.ErrorLogger.LogInfoException(ex, $"Не удалось получить список папок индексов по пути {path}");
			return channels;
		}

		foreach (var channelDirectory in channelDirectories)
		{
			Guid channel;
			if (ArchivePathBuilder.TryParseGuidFileName(channelDirectory, out channel))
				channels.Add(channel);
		}

		return channels;
	}

	/// <inheritdoc />
	public IEnumerable<Guid> GetIdsForChannel(Guid channel)
	{
		var stopwatch = new ArchiveTimer(1000);
		stopwatch.RegisterPath("");
		var indexes = new List<Guid>();

		string[] indexFiles;
		var path = string.Empty;
		try
		{
			// Guid.Empty maps to the index root itself, mirroring how BuildFilePath leaves out the
			// subfolder segment for it.
			path = Path.Combine(StorageDrive.StoragePath, ArchivePathBuilder.IndexRootFolderName, channel == Guid.Empty ? string.Empty : channel.ToString("N"));
			if (!Directory.Exists(path))
				return indexes;

			// Only .idx files are listed, so .fidx files and other files in the folder are not
			// returned.
			indexFiles = Directory.GetFiles(path, "*" + ArchivePathBuilder.IndexFileExtension);

		}
		catch (Exception ex)
		{
			ArchiveLogs.ErrorLogger.LogInfoException(ex, $"Не удалось получить список индексов по пути {path}");
			return indexes;
		}

		foreach (var item in indexFiles)
		{
			Guid indexFile;
			if (ArchivePathBuilder.TryParseGuidFileName(item, out indexFile))
				indexes.Add(indexFile);
		}
		stopwatch.UnregisterPath("GetIndexes");
		return indexes;
	}
}
