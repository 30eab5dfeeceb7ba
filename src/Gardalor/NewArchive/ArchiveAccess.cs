using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The regular archive as the archive frame readers read it (ReaderSource's ArchiveSource): its frame-link reader, and
/// the streams of one channel's chunks (the archive engine, ArchiveManager2).
/// </summary>
public interface ArchiveAccess
{
	ArchiveReaderBase GetReadFramesMethods();

	ArchiveReaderBase GetReader();

	/// <summary>True when the time lies outside what the archive's I-frames cache holds for the channel.</summary>
	bool IsOutsideIFramesCache(Guid channelId, DateTime time);

	/// <summary>A reader of the archive's stream the request names; null when the archive has none.</summary>
	IMediaReader<MediaRequest> CreateStreamReader(MediaRequest request);

	/// <summary>Reads the stream's frames each with the frames it depends on.</summary>
	DependencyStream CreateSyncStreamReader(MediaStream stream, MediaRequest request);
}

/// <summary>
/// The archive's frames read by frame links (the archive engine's reader, ArchiveReaderProxy): frames and links around a
/// link, the link nearest to a time.
/// </summary>
public interface ArchiveReaderBase
{
	int LoadFramesWithDepends(FrameLink link, int offset, int objectsNum, bool forward, RawFrameWrapper[] prevFrames,
		FrameLink[] prevLinks, bool isLoadOnlyI, out int pos, out RawFrameWrapper[] frames, out FrameLink[] links);

	int LoadFrames(FrameLink link, int offset, int objectsNum, bool forward, bool isCanSkip, double speed, bool isOnlyI,
		out RawFrameWrapper[] frames, out FrameLink[] links);

	/// <summary>The link of the channel's frame nearest to the time (forward null: either side).</summary>
	FrameLink RequestPREVRefFrame(Guid channelId, DateTime time, bool? forward, FrameTypes frameType);

	/// <summary>The link next to the given one in the direction asked.</summary>
	FrameLink GetAroundRef(FrameLink link, FrameTypes frameType, bool forward, bool strictFrameType);

	List<FrameLink> LoadFrameLinks(Guid channelId, DateTime time, bool forward, int count, FrameTypes frameType);
}

/// <summary>
/// An archive file read by frame positions (the archive from an mcm file, ReaderSource's RawSource).
/// </summary>
public interface RawArchiveAccess
{
	ArchivePos RequestFrameAnyTime(Guid channelId, bool isJpeg, DateTime time, bool loadDepends);

	/// <summary>The frame at the position with the frames it depends on; null when none can be read there.</summary>
	FrameRef TryReadFrame(Guid channelId, bool isJpeg, ArchivePos pos, bool loadDepends);

	ArchivePos GetPosNext(Guid channelId, bool isJpeg, ArchivePos pos, bool forward, bool loadDepends);
}

/// <summary>
/// A stream of one channel's chunks, opened at a time.
/// </summary>
public interface MediaStream : IDisposable
{
}

/// <summary>
/// Reads a stream's frames, each with the frames it depends on (the frames from the key frame up to it).
/// </summary>
public interface DependencyStream : IDisposable
{
	RawFrameWithDependencies[] Read(ReadParams options, out MediaStreamStatuses status);
}

/// <summary>
/// How many frames one read gives and in which direction; OnlyIFrames: key frames only (set for backward reads and
/// skips; 055's reader asks it as "load depends"), each frame given with its dependencies; SkipTime: milliseconds of
/// frames skipped between two frames given. One class under the names the archive engine's streams give it (ReadOptions,
/// ReadParameters, ArchiveReadParametrs, FileReadRequest, ChunkReadOptions).
/// </summary>
public class ReadParams
{
	public int FramesCount { get; set; }

	public bool ReadForvard { get; set; }

	public bool OnlyIFrames { get; set; }

	public int SkipTime { get; set; }
}

/// <summary>
/// A frame read from the archive with the frames it depends on (oldest first; none for a key frame).
/// </summary>
public class RawFrameWithDependencies
{
	public RawFrameWithDependencies()
	{
		Dependencies = new RawFrameWrapper[0];
	}

	public RawFrameWrapper Chunk { get; set; }

	public RawFrameWrapper[] Dependencies { get; set; }
}

/// <summary>
/// How a read of an archive stream ended; Error: the stream found no file (left) to read from (the archive engine's
/// MediaContinuousReader).
/// </summary>
public enum MediaStreamStatuses
{
	OK,
	EOF,
	Error,
}

namespace Gardalor.NewArchive
{
	/// <summary>
	/// Opens the streams of the archive stream it reads.
	/// </summary>
	public interface IMediaReader<T> : IDisposable
	{
		/// <summary>The stream the reader reads (the engine's readers: the stream's layer key, which gives its thinning depth).</summary>
		T Description { get; }

		/// <summary>A stream from the frame the search type finds at the time.</summary>
		MediaStream CreateStream(DateTime time, SearchTypes searchType);

		/// <summary>
		/// The stretches the stream holds between the two times (each archive file's stretch, cut to the times), those
		/// of one day joined.
		/// </summary>
		System.Collections.Generic.List<Gardalor.Archiving.ArchiveDateTimeInterval> FindArchiveDateTimeIntervals(DateTime fromTimeUtc, DateTime toTimeUtc);

		/// <summary>The stream's recorded fragments between the two times (each archive file's stretch, cut to the times), oldest first.</summary>
		System.Collections.Generic.List<RecordFragment> FindFragments(DateTime fromTimeUtc, DateTime toTimeUtc);

		/// <summary>
		/// The stream's fragments around the time, roughly: the files starting no further from it than the nearest file
		/// start on the same side plus one day, each file's whole stretch, oldest first.
		/// </summary>
		System.Collections.Generic.List<RecordFragment> FindFragmentsRude(DateTime queryTimeUtc);
	}
}
