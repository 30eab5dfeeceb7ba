using System;
using System.Globalization;
using System.IO;
using Gardalor.NewArchive;

/// <summary>
/// Вспомогательный класс для работы с файловой системой.
/// </summary>
internal static class ArchivePathBuilder
{
	/// <summary>
	/// Расширение файла с иднексом.
	/// </summary>
	public const string IndexFileExtension = ".idx";

	/// <summary>
	/// Расширение файла с индексом папки.
	/// </summary>
	public const string FolderIndexFileExtension = ".fidx";

	/// <summary>
	/// Наименование папки индекса.
	/// </summary>
	public const string IndexRootFolderName = "22228fe590fd4280850d55e218b34ebf";

	/// <summary>
	/// Получить полный путь файла в файловой системе.
	/// </summary>
	/// <param name="indexSearchResult">Результат поиска.</param>
	/// <param name="storagePath">Путь к корневой папке архива.</param>
	/// <returns>Полный путь файла в файловой системе.</returns>
	public static string BuildFilePath(ServerIdName indexSearchResult, string storagePath)
	{
		// Index files sit under the index root folder; a Guid.Empty second id puts the file
		// straight in that root, since Path.Combine keeps the empty segment as a no-op, e.g.
		// root\<first:N>.idx.
		return Path.Combine(storagePath,
			IndexRootFolderName,
			indexSearchResult.Second == Guid.Empty ? string.Empty : indexSearchResult.Second.ToString("N"),
			indexSearchResult.First.ToString("N") + IndexFileExtension);
	}

	/// <summary>
	/// Получить полный путь файла в файловой системе.
	/// </summary>
	/// <param name="archiveFile">Архивный файл.</param>
	/// <param name="storagePath">Путь к корневой папке архива.</param>
	/// <returns>Полный путь файла в файловой системе.</returns>
	public static string BuildFilePath(ArchiveStreamKey archiveFile, string storagePath)
	{
		var description = archiveFile.Description;
		var archiveKey = description.ArchiveKey;
		// Layout is storage\channel\archiveType\mediaKey\folder\file, with Guids in "N" form (32
		// hex digits, no dashes) and the archive type as its invariant integer, so listing methods
		// can parse the names back.
		return Path.Combine(storagePath,
			archiveKey.UniqueMediaKey.ToString("N"),
			((int)archiveKey.ArchiveType).ToString(CultureInfo.InvariantCulture),
			new MediaTypeCode(archiveKey.MediaType, description.Index).Key,
			archiveFile.FolderId.ToString("N"),
			archiveFile.FileId.ToString("N"));
	}

	/// <summary>
	/// Получить полный путь файла индекса папки в файловой системе.
	/// </summary>
	/// <param name="folderKey">Папка с архивными файлами.</param>
	/// <param name="storagePath">Путь к корневой папке архива.</param>
	/// <returns>Полный путь файла в файловой системе.</returns>
	public static string BuildFilePath(FolderKey folderKey, string storagePath)
	{
		var archiveKey = folderKey.Description.ArchiveKey;
		// The folder index lies beside its folder, not inside it: the same path as the folder but
		// with the .fidx extension appended to the folder id.
		return Path.Combine(storagePath,
			archiveKey.UniqueMediaKey.ToString("N"),
			((int)archiveKey.ArchiveType).ToString(CultureInfo.InvariantCulture),
			new MediaTypeCode(archiveKey.MediaType, folderKey.Description.Index).Key,
			folderKey.FolderId.ToString("N") + FolderIndexFileExtension);
	}

	/// <summary>
	/// Получить Guid из строки.
	/// </summary>
	/// <param name="name">Строка для проверки.</param>
	/// <param name="guid">Guid</param>
	/// <returns>Признак успешности записи в переменную.</returns>
	public static bool TryParseGuidFileName(string name, out Guid guid)
	{
		try
		{
			// The extension is stripped first, so "<guid>.idx" and "<guid>.fidx" both parse to
			// their Guid; Path errors on bad characters are logged and reported as false.
			return Guid.TryParse(Path.GetFileNameWithoutExtension(name), out guid);
		}
		catch (Exception ex)
		{
			ArchiveLogs.ErrorLogger.LogInfoException(ex, "Ошибка при вызове функции Path.GetFileNameWithoutExtension.");
			guid = Guid.Empty;
			return false;
		}
	}

	/// <summary>
	/// Получить число из строки.
	/// </summary>
	/// <param name="name">Строка для проверки.</param>
	/// <param name="value">Число.</param>
	/// <returns>Признак успешности записи в переменную.</returns>
	public static bool TryParseIntFileName(string name, out int value)
	{
		try
		{
			// Also used on full directory paths; only the last segment is parsed, so "...\3"
			// yields 3.
			return int.TryParse(Path.GetFileNameWithoutExtension(name), out value);
		}
		catch (Exception ex)
		{
			ArchiveLogs.ErrorLogger.LogInfoException(ex, "Ошибка при вызове функции Path.GetFileNameWithoutExtension.");
			value = 0;
			return false;
		}
	}

	/// <summary>
	/// Получить полный путь папки в файловой системе.
	/// </summary>
	/// <param name="recordSearchResult">Описание архива.</param>
	/// <param name="folderId">Идентификатор папки.</param>
	/// <param name="storagePath">Путь к корневой папке архива.</param>
	/// <returns>Полный путь папки в файловой системе.</returns>
	public static string BuildFilePath(ArchiveMediaDescriptionKey recordSearchResult, Guid folderId, string storagePath)
	{
		var archiveKey = recordSearchResult.ArchiveKey;
		// Must match the directory part of the archive file path exactly, or deleting a folder
		// would miss the files' real location.
		return Path.Combine(storagePath,
			archiveKey.UniqueMediaKey.ToString("N"),
			((int)archiveKey.ArchiveType).ToString(CultureInfo.InvariantCulture),
			new MediaTypeCode(archiveKey.MediaType, recordSearchResult.Index).Key,
			folderId.ToString("N"));
	}
}
