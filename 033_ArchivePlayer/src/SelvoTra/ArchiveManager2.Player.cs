using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.NewArchive;
using ArchivePlayer.New_Archive;

/// <summary>
/// The archive as 033's local player (MainWindow, its BrirarelArchive) opens it: archive files found in folders the
/// user picks are taken in one by one (InitializeFirstPreArchiveFile) with their logic drives, and the channels they
/// hold are kept, with their times, in ArchiveInfoHolder; the new archive's channels are this archive's own.
/// </summary>
public partial class ArchiveManager2
{
	private readonly ArchiveInfoHolder _archiveInfoHolder = new ArchiveInfoHolder();

	/// <summary>The ring the player's archive files are taken into: the archive's own (ServerSourceId).</summary>
	public static Guid MainArchiveRingId
	{
		get { return ServerSourceId; }
	}

	/// <summary>The archive over a folder of the user's (the player's): drives are this machine's, no database.</summary>
	public ArchiveManager2(ArchiveConfig archiveConfig, bool isUseDatabase, string baseDirectory, IFrameDecodingService frameDecodingService, ICommonConfigReader commonConfigReader)
		: this(archiveConfig, isUseDatabase, new ArchiveDrivesService(), frameDecodingService as FrameDecodingService, commonConfigReader)
	{
		BaseDirectory = baseDirectory;
	}

	/// <summary>The program's data folder the archive was opened from.</summary>
	public string BaseDirectory { get; private set; }

	public ArchiveInfoHolder ArchiveInfoHolder
	{
		get { return _archiveInfoHolder; }
	}

	/// <summary>The channels of the new archive (this archive's own), each with its archive type.</summary>
	public ArchiveFileInfoHolder GetArchiveFileInfoHolder()
	{
		return new ArchiveFileInfoHolder(DriveCollection.GetChannelIds().Select(id => new ArchiveFileInfo(id, ArchivePlayer.MainWindow.ConvertArchiveChannelTypeToArchiveType(DriveCollection.GetFirstChannelType(id)))).ToList(), GetLastRecordTime());
	}

	/// <summary>The names of the new archive's channels by id.</summary>
	public Dictionary<Guid, string> GetChannelNamesNewArchvie()
	{
		return DriveCollection.GetChannelIds().Where(id => !string.IsNullOrEmpty(DriveCollection.GetChannelName(id))).ToDictionary(id => id, id => DriveCollection.GetChannelName(id));
	}

	/// <summary>Closes the read handles of the taken-in files no reader holds (all of them when closeAll).</summary>
	public void ManageArchiveFileHandles(bool closeAll)
	{
		foreach (var file in _archiveInfoHolder.GetArchiveFiles())
			file.TryCloseRead(closeAll);
	}

	public void ManageArchiveFileHandles(Guid ringId, bool closeAll)
	{
		foreach (var file in _archiveInfoHolder.GetArchiveFiles(ringId))
			file.TryCloseRead(closeAll);
	}

	/// <summary>The logic drive of a taken-in archive file: kept once.</summary>
	public void SubscribeArchiveLogicDrive(ArchiveLogicDriveConfig logicDriveConfig, long pathToFilesOnAllDrivesForJournalWrite, long totalFilesSpacesForJournalWrite,
		bool useReserveArchiveDrives, bool writeToJournal, bool needPerformHolesChecking)
	{
		_archiveInfoHolder.AddArchiveDrive(logicDriveConfig.ArchiveLogicDriveId);
	}

	/// <summary>Takes an archive file into the ring (the player reads it, nothing is written to it).</summary>
	public void InitializeFirstPreArchiveFile(string fileName, ArchiveStore file, Guid ringId, Guid logicDriveId)
	{
		_archiveInfoHolder.AddArchiveFile(ringId, file, fileName);
	}

	/// <summary>Closes every taken-in file's handles; waitMs bounds nothing more here (the closes do not wait).</summary>
	public void WaitClosingPrearchiveFiles(int waitMs)
	{
		foreach (var file in _archiveInfoHolder.GetArchiveFiles())
		{
			file.TryCloseWrite(true);
			file.TryCloseRead(true);
		}
	}
}

/// <summary>The player's archive file is the archive's store; GetCurMediaFile names the store itself.</summary>
public static class ArchiveStorePlayerExtensions
{
	public static ArchiveStore GetCurMediaFile(this ArchiveStore file)
	{
		return file;
	}
}

namespace Gardalor.Archiving
{
	/// <summary>
	/// The channels of the archive files the player took in (name, archive type), the files by ring with their headers,
	/// the logic drives seen and each channel's last frame time; a channel's first time and the file holding a moment
	/// are read from the files' headers.
	/// </summary>
	public class ArchiveInfoHolder
	{
		private readonly object _lock = new object();
		private readonly Dictionary<Guid, Tuple<string, ArchiveChannelType>> _channels = new Dictionary<Guid, Tuple<string, ArchiveChannelType>>();
		private readonly Dictionary<Guid, Dictionary<Guid, ArchiveStore>> _files = new Dictionary<Guid, Dictionary<Guid, ArchiveStore>>();
		private readonly HashSet<Guid> _drives = new HashSet<Guid>();
		private readonly Dictionary<Guid, string> _fileNames = new Dictionary<Guid, string>();
		private readonly Dictionary<Tuple<Guid, FrameTypes>, DateTime> _lastFrameTimes = new Dictionary<Tuple<Guid, FrameTypes>, DateTime>();

		/// <summary>Nothing to prepare: channels and times are kept as the files are taken in.</summary>
		public void InitializeArchiveCommon()
		{
		}

		/// <summary>The channel under its name and archive type; a later call renames it.</summary>
		public void SubscribeToChannel(Guid channelId, string channelName, ArchiveChannelType channelType)
		{
			lock (_lock)
				_channels[channelId] = Tuple.Create(channelName, channelType);
		}

		public List<Guid> GetChannels()
		{
			lock (_lock)
				return _channels.Keys.ToList();
		}

		public List<Guid> GetChannels(ArchiveChannelType channelType)
		{
			lock (_lock)
				return _channels.Where(pair => pair.Value.Item2 == channelType).Select(pair => pair.Key).ToList();
		}

		public string GetChannelName(Guid channelId)
		{
			lock (_lock)
				return _channels[channelId].Item1;
		}

		/// <summary>Keeps the latest frame time of the channel's frames of that type (archiveFileId: the file it is in).</summary>
		public void SetDateCache(Guid channelId, DateTime frameTime, Guid archiveFileId, FrameTypes frameType)
		{
			var key = Tuple.Create(channelId, frameType);
			lock (_lock)
			{
				DateTime known;
				if (!_lastFrameTimes.TryGetValue(key, out known) || known < frameTime)
					_lastFrameTimes[key] = frameTime;
			}
		}

		public DateTime? GetLastFrameTime(Guid channelId, FrameTypes frameType)
		{
			DateTime time;
			lock (_lock)
				return _lastFrameTimes.TryGetValue(Tuple.Create(channelId, frameType), out time) ? time : (DateTime?)null;
		}

		/// <summary>The channel's first frame of the type in the ring's files (null: none holds one).</summary>
		public DateTime? FindMinDate(Guid ringId, Guid channelId, FrameTypes frameType)
		{
			return GetArchiveFiles(ringId).Where(file => file.Header != null && file.Header.ChannelsGuids.Contains(channelId))
				.Select(file => file.Header.GetFirstFrameDateTime(channelId, HeaderFrameType(frameType))).Where(time => time.HasValue).Min();
		}

		/// <summary>
		/// The ring's file holding the channel's frames of the type at that time; else the first after it (forward) or the
		/// last before it; null when no file holds the channel.
		/// </summary>
		public ArchiveFileBase FindArchiveFile(Guid ringId, Guid channelId, DateTime time, bool forward, FrameTypes frameType)
		{
			frameType = HeaderFrameType(frameType);
			var spans = GetArchiveFiles(ringId).Where(file => file.Header != null && file.Header.ChannelsGuids.Contains(channelId))
				.Select(file => new { File = file, From = file.Header.GetFirstFrameDateTime(channelId, frameType), To = file.Header.GetLastFrameDateTime(channelId, frameType) })
				.Where(span => span.From.HasValue).ToList();
			var holding = spans.FirstOrDefault(span => span.From <= time && (span.To ?? span.From) >= time);
			if (holding != null)
				return holding.File;
			var near = forward
				? spans.Where(span => span.From > time).OrderBy(span => span.From).FirstOrDefault()
				: spans.Where(span => (span.To ?? span.From) < time).OrderByDescending(span => span.To ?? span.From).FirstOrDefault();
			return near == null ? null : near.File;
		}

		/// <summary>A file's header keeps the video frames as Image (ArchiveFileHeader.UpdateHeaderInfo); the player asks Video.</summary>
		private static FrameTypes HeaderFrameType(FrameTypes frameType)
		{
			return frameType == FrameTypes.Video ? FrameTypes.Image : frameType;
		}

		public bool ContainsArchiveDrive(Guid logicDriveId)
		{
			lock (_lock)
				return _drives.Contains(logicDriveId);
		}

		/// <summary>Keeps the logic drive; false when it was kept already.</summary>
		public bool AddArchiveDrive(Guid logicDriveId)
		{
			lock (_lock)
				return _drives.Add(logicDriveId);
		}

		public bool ContainsArchiveFileInfo(Guid ringId, Guid archiveFileId)
		{
			lock (_lock)
				return _files.ContainsKey(ringId) && _files[ringId].ContainsKey(archiveFileId);
		}

		public void AddArchiveFile(Guid ringId, ArchiveStore file, string fileName)
		{
			lock (_lock)
			{
				_fileNames[file.Id] = fileName;
				Dictionary<Guid, ArchiveStore> ring;
				if (!_files.TryGetValue(ringId, out ring))
					_files[ringId] = ring = new Dictionary<Guid, ArchiveStore>();
				ring[file.Id] = file;
			}
		}

		/// <summary>The taken-in store of that file (its header is set on it).</summary>
		public ArchiveStore GetArchiveFileInfo(ArchiveStore file)
		{
			lock (_lock)
				return _files.Values.Select(ring => ring.ContainsKey(file.Id) ? ring[file.Id] : null).First(found => found != null);
		}

		/// <summary>Where the taken-in file lies (its folder and name).</summary>
		public string GetArchiveFilePath(ArchiveStore file)
		{
			lock (_lock)
				return System.IO.Path.Combine(file.DirectoryPath, _fileNames[file.Id]);
		}

		public List<ArchiveStore> GetArchiveFiles()
		{
			lock (_lock)
				return _files.Values.SelectMany(ring => ring.Values).ToList();
		}

		public List<ArchiveStore> GetArchiveFiles(Guid ringId)
		{
			lock (_lock)
				return _files.ContainsKey(ringId) ? _files[ringId].Values.ToList() : new List<ArchiveStore>();
		}
	}
}

namespace ArchivePlayer.New_Archive
{
	/// <summary>One channel of the new archive with its archive type.</summary>
	public class ArchiveFileInfo
	{
		public ArchiveFileInfo(Guid srcId, ArchiveTypes archiveType)
		{
			SrcId = srcId;
			ArchiveType = archiveType;
		}

		public Guid SrcId { get; private set; }

		public ArchiveTypes ArchiveType { get; private set; }
	}

	/// <summary>
	/// The new archive's channels; the archive keeps no first time (min null) and its last record time as the last.
	/// </summary>
	public class ArchiveFileInfoHolder
	{
		private readonly List<ArchiveFileInfo> _infos;
		private readonly DateTime? _lastRecordTime;

		public ArchiveFileInfoHolder(List<ArchiveFileInfo> infos, DateTime? lastRecordTime)
		{
			_infos = infos;
			_lastRecordTime = lastRecordTime;
		}

		public List<ArchiveFileInfo> GetArchiveFileInfos()
		{
			return _infos;
		}

		public DateTime? GetMinDateTime()
		{
			return null;
		}

		public DateTime? GetMaxDateTime()
		{
			return _infos.Count == 0 ? null : _lastRecordTime;
		}

		public DateTime? GetMinDateTime(Guid srcId, ArchiveTypes archiveType, Gardalor.NewArchive.MediaTypes mediaType)
		{
			return null;
		}

		public DateTime? GetMaxDateTime(Guid srcId, ArchiveTypes archiveType, Gardalor.NewArchive.MediaTypes mediaType)
		{
			return _infos.Any(info => info.SrcId == srcId && info.ArchiveType == archiveType) ? _lastRecordTime : null;
		}
	}
}
