using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The archive's frames as the archive frame readers read them (ArchiveAccess): the channel's video or sound frames
/// stored in the archive files on the archive paths, read as a stream from a time. The link reads (frame links around a link)
/// are the archive engine's (ArchiveManager2); the channel set keeps no I-frames cache.
/// </summary>
public partial class ArchiveManager2
{
	public ArchiveReaderBase GetReadFramesMethods()
	{
		return this;
	}

	public ArchiveReaderBase GetReader()
	{
		return this;
	}

	public bool IsOutsideIFramesCache(Guid channelId, DateTime time)
	{
		return true;
	}

	public int LoadFramesWithDepends(FrameLink link, int offset, int objectsNum, bool forward, RawFrameWrapper[] prevFrames,
		FrameLink[] prevLinks, bool isLoadOnlyI, out int pos, out RawFrameWrapper[] frames, out FrameLink[] links)
	{
		throw new NotSupportedException("The archive's frames are read as streams (CreateStreamReader).");
	}

	public int LoadFrames(FrameLink link, int offset, int objectsNum, bool forward, bool isCanSkip, double speed, bool isOnlyI,
		out RawFrameWrapper[] frames, out FrameLink[] links)
	{
		throw new NotSupportedException("The archive's frames are read as streams (CreateStreamReader).");
	}

	public FrameLink RequestPREVRefFrame(Guid channelId, DateTime time, bool? forward, FrameTypes frameType)
	{
		throw new NotSupportedException("The archive's frames are read as streams (CreateStreamReader).");
	}

	public FrameLink GetAroundRef(FrameLink link, FrameTypes frameType, bool forward, bool strictFrameType)
	{
		throw new NotSupportedException("The archive's frames are read as streams (CreateStreamReader).");
	}

	public List<FrameLink> LoadFrameLinks(Guid channelId, DateTime time, bool forward, int count, FrameTypes frameType)
	{
		throw new NotSupportedException("The archive's frames are read as streams (CreateStreamReader).");
	}

	/// <summary>
	/// The channel's stored frames of the stream asked for (its sound frames for an Audio stream, else its video
	/// frames), oldest first; null when the archive holds none of them.
	/// </summary>
	public IMediaReader<MediaRequest> CreateStreamReader(MediaRequest request)
	{
		var frameType = request.MediaType == Gardalor.NewArchive.MediaTypes.Audio ? FrameTypes.Sound : FrameTypes.Image;
		var frames = new List<StoredFrame>();
		string[] paths;
		lock (_lockObject)
			paths = _archivePaths.ToArray();
		foreach (var file in paths.Where(Directory.Exists).SelectMany(p => Directory.EnumerateFiles(p, "*.hdr", SearchOption.AllDirectories)))
		{
			Guid fileId;
			long? length;
			ArchiveFileHeader header;
			var dataPath = file.Substring(0, file.Length - 4);
			if (file.EndsWith(".copy.hdr") || !ArchiveStore.TryReadHeader(dataPath, out fileId, out length, out header) || !IsFileKept(fileId, header))
				continue;
			var last = header.GetLastFramePosition(request.UniqueMediaKey, frameType);
			if (!last.HasValue)
				continue;
			// Each frame links back to the channel's frame before it; the walk stays in this file.
			var store = new ArchiveStore(fileId, Path.GetFileName(dataPath), Path.GetDirectoryName(dataPath), length.Value, false) { Header = header };
			var pos = new ArchivePos(fileId, last.Value);
			var count = frames.Count;
			while (pos != null && pos.FileId == fileId)
			{
				var frameHeader = store.ReadFrameHeader(pos.FilePos);
				if (frameHeader == null)
					break;
				frames.Add(new StoredFrame { Store = store, Position = pos.FilePos, Time = frameHeader.Time, IsKey = frameHeader.DependenciesCount == 0 });
				pos = frameHeader.Prev;
			}
			if (frames.Count == count)
				store.TryCloseRead(true);
		}
		return frames.Count == 0 ? null : new ChannelStreamReader(request, frames.OrderBy(f => f.Time).ToList());
	}

	/// <summary>The stream's reader as CreateStreamReader gives it; an empty reader when the archive holds none of the stream.</summary>
	public IMediaReader<MediaRequest> GetMediaReader(MediaRequest request)
	{
		return CreateStreamReader(request) ?? new ChannelStreamReader(request, new List<StoredFrame>());
	}

	public DependencyStream CreateSyncStreamReader(MediaStream stream, MediaRequest request)
	{
		return new ChannelDependencyStream(this, (ChannelStream)stream);
	}

	private RawFrameWrapper ReadStoredFrame(StoredFrame frame)
	{
		var read = frame.Store.ReadFrame(_frameDecodingService, frame.Position);
		return read == null ? null : read.frame;
	}

	private sealed class StoredFrame
	{
		public ArchiveStore Store;
		public long Position;
		public DateTime Time;
		public bool IsKey;
	}

	private sealed class ChannelStreamReader : IMediaReader<MediaRequest>
	{
		private readonly Guid _channelId;
		private readonly List<StoredFrame> _frames;

		public ChannelStreamReader(MediaRequest request, List<StoredFrame> frames)
		{
			_channelId = request.UniqueMediaKey;
			_frames = frames;
			Description = request;
		}

		public MediaRequest Description { get; private set; }

		/// <summary>At the frame the search finds: after or before the time for the After/Next and Before/Prev kinds, else the nearest.</summary>
		public MediaStream CreateStream(DateTime time, SearchTypes searchType)
		{
			int index;
			switch (searchType)
			{
				case SearchTypes.After:
				case SearchTypes.AfterOrEqual:
				case SearchTypes.AfterOrEqualFilter:
				case SearchTypes.Next:
				case SearchTypes.StrictNext:
				case SearchTypes.ExactForward:
					index = _frames.FindIndex(f => f.Time >= time);
					break;
				case SearchTypes.Before:
				case SearchTypes.BeforeOrEqual:
				case SearchTypes.BeforeOrEqualFilter:
				case SearchTypes.Backward:
				case SearchTypes.StrictPrev:
					index = _frames.FindLastIndex(f => f.Time <= time);
					break;
				default:
					index = _frames.IndexOf(_frames.OrderBy(f => Math.Abs((f.Time - time).Ticks)).First());
					break;
			}
			return new ChannelStream(_frames, index);
		}

		/// <summary>
		/// Each archive file's stretch of the stream (its first to its last frame), cut to the times; the stretches of
		/// one day joined (FragmentMerger), as the archive engine gives them.
		/// </summary>
		public List<ArchiveDateTimeInterval> FindArchiveDateTimeIntervals(DateTime fromTimeUtc, DateTime toTimeUtc)
		{
			var intervals = new List<ArchiveDateTimeInterval>();
			foreach (var file in _frames.GroupBy(f => f.Store))
			{
				var begin = file.Min(f => f.Time);
				var end = file.Max(f => f.Time);
				if (end < fromTimeUtc || begin > toTimeUtc)
					continue;
				intervals.Add(new ArchiveDateTimeInterval(begin > fromTimeUtc ? begin : fromTimeUtc, end < toTimeUtc ? end : toTimeUtc, _channelId));
			}
			return FragmentMerger.MergeSameDayIntervals(intervals);
		}

		public List<RecordFragment> FindFragments(DateTime fromTimeUtc, DateTime toTimeUtc)
		{
			return FileStretches()
				.Where(s => s.Item2 >= fromTimeUtc && s.Item1 <= toTimeUtc)
				.Select(s => new RecordFragment(s.Item1 > fromTimeUtc ? s.Item1 : fromTimeUtc, s.Item2 < toTimeUtc ? s.Item2 : toTimeUtc, FragmentTypes.Video))
				.ToList();
		}

		public List<RecordFragment> FindFragmentsRude(DateTime queryTimeUtc)
		{
			var stretches = FileStretches();
			var after = stretches.Where(s => s.Item1 >= queryTimeUtc).Select(s => (s.Item1 - queryTimeUtc).TotalDays).DefaultIfEmpty(double.MaxValue).Min();
			var before = stretches.Where(s => s.Item1 < queryTimeUtc).Select(s => (queryTimeUtc - s.Item1).TotalDays).DefaultIfEmpty(double.MaxValue).Min();
			return stretches
				.Where(s => s.Item1 >= queryTimeUtc ? (s.Item1 - queryTimeUtc).TotalDays <= after + 1d : (queryTimeUtc - s.Item1).TotalDays <= before + 1d)
				.Select(s => new RecordFragment(s.Item1, s.Item2, FragmentTypes.Video))
				.ToList();
		}

		/// <summary>Each archive file's stretch of the stream (its first to its last frame), oldest first.</summary>
		private List<Tuple<DateTime, DateTime>> FileStretches()
		{
			return _frames.GroupBy(f => f.Store)
				.Select(file => Tuple.Create(file.Min(f => f.Time), file.Max(f => f.Time)))
				.OrderBy(s => s.Item1)
				.ToList();
		}

		/// <summary>Closes the archive files the reader has read (its streams are disposed before it).</summary>
		public void Dispose()
		{
			foreach (var store in _frames.Select(f => f.Store).Distinct())
				store.TryCloseRead(true);
		}
	}

	private sealed class ChannelStream : MediaStream
	{
		public readonly List<StoredFrame> Frames;
		public int Index;
		public bool Started;

		public ChannelStream(List<StoredFrame> frames, int index)
		{
			Frames = frames;
			Index = index;
		}

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// The first read gives the stream's frame, the next ones the frames after (or before) the last given, at least
	/// SkipTime ms apart; with OnlyIFrames each frame comes with the frames from its key frame up to it.
	/// </summary>
	private sealed class ChannelDependencyStream : DependencyStream
	{
		private readonly ArchiveManager2 _archive;
		private readonly ChannelStream _stream;

		public ChannelDependencyStream(ArchiveManager2 archive, ChannelStream stream)
		{
			_archive = archive;
			_stream = stream;
		}

		public RawFrameWithDependencies[] Read(ReadParams options, out MediaStreamStatuses status)
		{
			var result = new List<RawFrameWithDependencies>();
			var frames = _stream.Frames;
			while (result.Count < options.FramesCount)
			{
				var index = _stream.Index;
				if (_stream.Started)
				{
					var from = frames[index].Time;
					do
						index += options.ReadForvard ? 1 : -1;
					while (index >= 0 && index < frames.Count && Math.Abs((frames[index].Time - from).TotalMilliseconds) < options.SkipTime);
				}
				if (index < 0 || index >= frames.Count)
					break;
				_stream.Index = index;
				_stream.Started = true;

				var read = new RawFrameWithDependencies { Chunk = _archive.ReadStoredFrame(frames[index]) };
				if (read.Chunk == null)
					break;
				if (options.OnlyIFrames && !frames[index].IsKey)
				{
					var key = frames.FindLastIndex(index, f => f.IsKey);
					read.Dependencies = frames.Skip(Math.Max(key, 0)).Take(index - Math.Max(key, 0)).Select(_archive.ReadStoredFrame).ToArray();
				}
				result.Add(read);
			}
			status = result.Count == 0 ? MediaStreamStatuses.EOF : MediaStreamStatuses.OK;
			return result.ToArray();
		}

		public void Dispose()
		{
		}
	}
}
