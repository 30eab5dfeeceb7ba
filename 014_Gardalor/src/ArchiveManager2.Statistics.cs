using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

/// <summary>
/// The archive's figures the server info gives (ArchiveReader): its size and storing speed as the worker counts
/// them, the newest record and the drives of the archive folders.
/// </summary>
public partial class ArchiveManager2
{
	public DateTime? GetLastRecordTime()
	{
		DateTime? latest = null;
		foreach (var path in GetArchivePaths().Where(Directory.Exists))
		{
			foreach (var file in new DirectoryInfo(path).EnumerateFiles("*", SearchOption.AllDirectories))
			{
				if (latest == null || file.LastWriteTimeUtc > latest.Value)
					latest = file.LastWriteTimeUtc;
			}
		}
		return latest;
	}

	public long GetTotalArchiveSizeMb()
	{
		return GetTotalBytes() / (1024 * 1024);
	}

	public long GetArchiveWriteBytesPerSecond()
	{
		return GetWriteSpeed();
	}

	public bool HasAllDrivesCorrupted()
	{
		var paths = GetArchivePaths();
		return paths.Length > 0 && !paths.Any(Directory.Exists);
	}

	public List<DriveType> GetArchiveWritingDriveTypes()
	{
		return GetArchivePaths()
			.Where(Directory.Exists)
			.Select(path => new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path))).DriveType)
			.Distinct()
			.ToList();
	}

	/// <summary>The video frames written into the archive files a second, as the worker last counted them.</summary>
	public double GetArchiveWriteVideoFramesPerSecond()
	{
		return Volatile.Read(ref _videoFramesPerSecond);
	}

	public double GetArchiveWriteSoundFramesPerSecond()
	{
		return Volatile.Read(ref _soundFramesPerSecond);
	}

	/// <summary>True while the last frame handed to the archive (or the last save of its file's header) failed; no error before a frame fails.</summary>
	public bool HasErrorInFramesSaving()
	{
		return _framesSavingFailed;
	}

	public bool HasErrorInDbSaving()
	{
		return _configSaveFailed;
	}

	private string[] GetArchivePaths()
	{
		lock (_lockObject)
			return _archivePaths.ToArray();
	}
}
