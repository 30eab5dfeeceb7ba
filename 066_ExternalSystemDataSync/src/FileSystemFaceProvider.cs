/*
 * Exposes the files of one directory as people for external sync: each file is a person whose
 * external id is MD5Helper.MD5Hash of the file name, whose name parts come from the file name
 * without extension, and whose single photo is the file's bytes as Base64. Every query lists the
 * directory afresh through GetFilesAsync, so counts, pages and lookups reflect the directory at
 * call time. Each person carries the sync id and a localized info string, and groups come back as
 * zero, empty or null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Gardalor.ExternalSystemSync;
using Gardalor.Util.TaskUtility;
using ExternalSystemDataSync.Settings;

/// <summary>
/// Провайдер для импортирования данных с файловой системы
/// </summary>
internal class FileSystemFaceProvider : IExternalFaceProvider
{
	/// <summary>
	/// Completes synchronously and uses only settings.Path from the settings; the directory is
	/// first read at the first listing.
	/// </summary>
	public static Task<FileSystemFaceProvider> Create(FileSystemFaceSyncSettings settings, Guid syncId)
	{
		return Task.FromResult(new FileSystemFaceProvider(syncId, settings.Path));
	}

	private FileSystemFaceProvider(Guid syncId, string path)
	{
		_syncId = syncId;
		_directory = new DirectoryInfo(path);
	}

	public void Dispose()
	{
	}

	public async Task<int> GetPersonsCountAsync()
	{
		// Counts every file in the directory, whatever its type, since the listing applies no
		// filter.
		return (await GetFilesAsync()).Length;
	}

	async Task<IEnumerable<ExternalPersonDescription>> IExternalFaceProvider.GetPersonsAsync(int offset, int portionSize)
	{
		List<ExternalPersonDescription> list = new List<ExternalPersonDescription>();
		FileInfo[] files = await GetFilesAsync();
		// Paging works on a fresh listing each call, so offset 20 and portionSize 10 yield the
		// 21st to 30th files of that listing, or fewer near its end.
		foreach (FileInfo fileInfo in files.Skip(offset).Take(portionSize))
		{
			string firstName;
			string patronymic;
			string secondName;
			ParseName(Path.GetFileNameWithoutExtension(fileInfo.Name), out firstName, out patronymic, out secondName);
			// The id is a hash of the full file name including its extension, which lets
			// FindPersonWithPhotoByIdAsync find the file again by hashing every name.
			list.Add(new ExternalPersonDescription(Gardalor.MD5Helper.MD5Hash(fileInfo.Name), firstName, patronymic, secondName, _additionalInfo, _syncId.ToString()));
		}
		return list;
	}

	async Task<ExternalPersonDescriptionWithPhoto> IExternalFaceProvider.FindPersonWithPhotoByIdAsync(string externalId)
	{
		FileInfo[] files = await GetFilesAsync();
		List<FileInfo> list = files.Where(file => string.Equals(Gardalor.MD5Helper.MD5Hash(file.Name), externalId)).ToList();
		// Returns null when no file, or more than one file, hashes to the given id.
		if (list.Count() != 1)
		{
			return null;
		}
		FileInfo faceFileInfo = list.First();
		string fileWithoutExt = Path.GetFileNameWithoutExtension(faceFileInfo.Name);
		List<string> photosBase = await GetPhotosAsync(faceFileInfo);
		string personId = Gardalor.MD5Helper.MD5Hash(faceFileInfo.Name);
		string firstName;
		string patronymic;
		string secondName;
		ParseName(fileWithoutExt, out firstName, out patronymic, out secondName);
		string syncId = _syncId.ToString();
		return new ExternalPersonDescriptionWithPhoto(personId, firstName, patronymic, secondName, _additionalInfo, syncId, new List<string>(), photosBase);
	}

	private async Task<FileInfo[]> GetFilesAsync()
	{
		return await Gardalor.Util.TaskUtility.TaskLauncher.RunLongRunningTaskAsync<FileInfo[]>(GetFiles);
	}

	private async Task<List<string>> GetPhotosAsync(FileInfo file)
	{
		byte[] photoFile = await ReadBytesAsync(file);
		// The list always holds exactly one photo, the whole file encoded as Base64.
		return new List<string>() { Convert.ToBase64String(photoFile) };
	}

	private async Task<byte[]> ReadBytesAsync(FileInfo file)
	{
		// The path is rebuilt from the directory and the file name, which names the same file that
		// the listing found.
		using (FileStream stream = new FileStream(Path.Combine(_directory.FullName, file.Name), FileMode.Open, FileAccess.Read))
		{
			byte[] result = new byte[stream.Length];
			await stream.ReadAsync(result, 0, (int)stream.Length);
			return result;
		}
	}

	private FileInfo[] GetFiles()
	{
		return _directory.GetFiles();
	}

	private void ParseName(string name, out string firstName, out string patronymic, out string secondName)
	{
		firstName = string.Empty;
		patronymic = string.Empty;
		secondName = string.Empty;
		// The words are the second (family) name, the first name and the patronymic, in that
		// order. The limit of 3 keeps any further spaces in the last part, so "A B C D" splits
		// into "A", "B" and "C D"; a name with no spaces gives the second name only.
		string[] words = name.Split(new char[] { ' ' }, 3);
		if (words.Length == 0)
		{
			return;
		}
		if (words.Length != 0)
		{
			secondName = words[0];
		}
		if (words.Length > 1)
		{
			firstName = words[1];
		}
		if (words.Length > 2)
		{
			patronymic = words[2];
		}
	}

	/// <summary>
	/// The file system source has no groups, so the count is 0 and the next two members return an
	/// empty sequence and null.
	/// </summary>
	public Task<int> GetGroupsCountAsync()
	{
		return Task.FromResult<int>(0);
	}

	Task<IEnumerable<ExternalGroupDescription>> IExternalFaceProvider.GetGroupsAsync(int offset, int portionSize)
	{
		return Task.FromResult<IEnumerable<ExternalGroupDescription>>(Enumerable.Empty<ExternalGroupDescription>());
	}

	Task<ExternalGroupDescriptionWithColor> IExternalFaceProvider.FindGroupByIdAsync(string externalId)
	{
		return Task.FromResult<ExternalGroupDescriptionWithColor>(null);
	}

	private readonly DirectoryInfo _directory;
	private readonly Guid _syncId;
	/// <summary>
	/// The same localized text is attached to every person this provider returns.
	/// </summary>
	private readonly string _additionalInfo = string.Format("{0}", Localization.Strings.ExternalSystemDataSync.FileSystem.SynchronizationAdditionalInfo);
}
