/*
 * Stores index structures and the last issued index number as files in an application-data
 * subfolder, and keeps a "_backup" copy of each file. Initialize must run first, because it stores
 * the serializer and creates the folder that every other path is built from. Loading tries the
 * main file; if that fails, it deletes the main file and tries the backup. Saving first copies the
 * current file to the backup and then overwrites it. Structures are written GZip-compressed, the
 * index as one line of decimal text, and file-system errors become false or no action.
 */
using System;
using System.IO;
using System.IO.Compression;
using Gardalor.Analysis.SearchStructures.SearchInterfaces;

namespace Gardalor.Analysis.SearchStructures
{
	internal static class IndexateStructureSaveLoad<T>
	{
		private const long SaveFileSize = 20971520L; // 20 мегабайт
		private const string IndexateStructureInternalFolder = "IndexateStructureData";
		private const string IndexFileName = "LastIndex.dat";
		private const string BackupTail = "_backup";
		private const int BackupAttempts = 3;

		public static void Initialize(IObjectSerializator<T> serializator)
		{
			_serializator = serializator;
			_saveFolder = CreateSaveFolder();
		}

		private static string CreateSaveFolder()
		{
			var folderPath = Path.Combine(AppDataLocator.GetAppDataPath(), IndexateStructureInternalFolder);
			if (!Directory.Exists(folderPath))
				Directory.CreateDirectory(folderPath);
			return folderPath;
		}
		
		/// <summary>
		/// Returns the saved counter value, or the backup's value when the main file is missing or
		/// unparsable, or 0 when both fail. The bad main file is deleted first, so the next save
		/// finds nothing to copy over the good backup.
		/// </summary>
		public static int GetInitialIndex()
		{
			var indexFile = Path.Combine(_saveFolder, IndexFileName);
			var fileInfo = new FileInfo(indexFile);
			int faultyIndex;
			if (GetIndexFromFile(fileInfo, out faultyIndex))
				return faultyIndex;
			fileInfo.Delete(); 
			if (GetIndexFromFile(new FileInfo(GetBackupFileName(indexFile)), out faultyIndex))
				return faultyIndex;
			return 0;
		}

		private static bool GetIndexFromFile(FileInfo file, out int indexValue)
		{
			indexValue = 0;
			try
			{
				if (!file.Exists)
					return false;
				using (var reader = file.OpenText())
				{
					// Only the first line is read. An empty file or non-numeric text gives false
					// and leaves indexValue at 0.
					if (Int32.TryParse(reader.ReadLine(), out indexValue))
						return true;
				}
				return false;
			}
			catch (SystemException)
			{
				return false;
			}
		}

		/// <summary>
		/// Создает имя для файла, исходя из параметров загружаемой структуры
		/// </summary>
		/// <param name="defaultFileName">Имя файла по умолчанию</param>
		/// <param name="structureIsUnique">Структура уникальна?</param>
		/// <param name="channelID">Гуид рабочего канала</param>
		/// <returns>Имя для файла, исходя из параметров загружаемой структуры</returns>
		public static string GetFileName(string defaultFileName, bool structureIsUnique, Guid channelID)
		{
			string fileName;
			if (structureIsUnique)
			{
				fileName = Path.Combine(_saveFolder, defaultFileName);
			}
			else
			{
				var extension = Path.GetExtension(defaultFileName);
				// Example: "tree.dat" for channel Guid g becomes "tree" + g + ".dat", so each
				// channel gets its own file in the same folder.
				var newFileName = Path.GetFileNameWithoutExtension(defaultFileName) + channelID + extension;
				fileName = Path.Combine(_saveFolder, newFileName);
			}
			return fileName;
		}

		public static bool LoadStructure(FileInfo file, IIndexateStructureLoader<T> loader)
		{
			if (LoadStructureFromFile(file, loader))
				return true;
			// This is the same fallback as for the index file: a main file that fails to load is
			// deleted, and then the backup is tried with the same loader.
			file.Delete();
			return LoadStructureFromFile(new FileInfo(GetBackupFileName(file.FullName)), loader);
		}

		private static bool LoadStructureFromFile(FileInfo file, IIndexateStructureLoader<T> loader)
		{
			try
			{
				if (!file.Exists)
					return false;
				bool result;
				using (var fileRead = file.OpenRead())
				using (var gzDecomressStream = new GZipStream(fileRead, CompressionMode.Decompress))
				{
					result = loader.Load(gzDecomressStream, _serializator);
				}
				return result;
			}
			catch (SystemException)
			{
				return false;
			}
		}

		public static void SaveStructure(FileInfo saveFile, BlockingStructureSaver<T> saver)
		{
			try
			{
				// The previous file becomes the backup before Create truncates it. If all three
				// copy attempts fail, the save still goes ahead.
				TryMakeBackup(saveFile);
				using (var fileWrite = saveFile.Create())
				{
					// The file is sized to 20971520 bytes before the compressed data is written
					// from its start.
					fileWrite.SetLength(SaveFileSize);
					using (var gzCompressStream = new GZipStream(fileWrite, CompressionMode.Compress))
						saver.Save(gzCompressStream, _serializator);
				}
			}
			catch (SystemException)
			{ }
		}

		public static void SaveLastIndex(int lastIndex)
		{
			var indexFile = new FileInfo(Path.Combine(_saveFolder, IndexFileName));
			try
			{
				TryMakeBackup(indexFile);
				using (var writer = indexFile.CreateText())
				{
					writer.WriteLine(lastIndex);
				}
				// The first copy keeps the previous value while the file is rewritten. This second
				// copy makes the backup hold the value just written.
				TryMakeBackup(indexFile);
			}
			catch (SystemException)
			{ }
		}

		private static string GetBackupFileName(string fileName)
		{
			return fileName + BackupTail;
		}

		private static bool TryMakeBackup(FileInfo sourceFile)
		{
			var backupFileName = GetBackupFileName(sourceFile.FullName);
			const int nAttempts = BackupAttempts;
			// Each attempt is an overwriting copy, and the first success ends the loop.
			for (int i = 0; i < nAttempts; i++)
			{
				if (TryReplaceFile(sourceFile, backupFileName))
					return true;
			}
			return false;
		}

		private static bool TryReplaceFile(FileInfo sourceFile, string targetFileName)
		{
			try
			{
				sourceFile.CopyTo(targetFileName, true);
				return true;
			}
			catch (SystemException)
			{
				return false;
			}
		}

		private static string _saveFolder;
		private static IObjectSerializator<T> _serializator;
	}
}
