using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The channels' frames written into the archive (ArchiveWriter), as the archive engine takes them
/// (ArchiveManager2.CreateFramesWriterStream, SaveFrameIfEnabled): frames are written only while the archive runs
/// over a loaded logic drive that the server's settings enable for archive (as the engine's worker sets it when it
/// starts); each frame goes into the current archive file of such a drive (made by its ring's logic-drive archive,
/// ArchiveManager.PrepareArchiveFile, a new one when the file is full) after the channel's frame before it, and the
/// file's header takes its position and time. The worker saves the header of the file being written on each pass
/// (its data written out first, as the engine closes its files on saving the drives' configs), so the read path
/// (CreateStreamReader) finds the frames. A frame's header names its type and coding as the archive's frame maker
/// (FrameDecodingService.CreateRawFrame, which the read path makes the frames back with) names them; a frame it
/// makes no frame back for is not written.
/// </summary>
public partial class ArchiveManager2
{
	private readonly object _writeLock = new object();
	private ArchiveFileBase _writeFile;
	private volatile bool _isFramesWriteEnabled;
	private volatile bool _framesSavingFailed;
	private long _videoFramesWritten;
	private long _soundFramesWritten;
	private double _videoFramesPerSecond;
	private double _soundFramesPerSecond;

	private readonly Dictionary<ArchiveMediaKey, MediaChunkFactory> _chunkFactories = new Dictionary<ArchiveMediaKey, MediaChunkFactory>();

	public ArchiveFramesWriter CreateFramesWriterStream(ArchiveTypes archiveType, Guid chanelId)
	{
		return new RawFrameArchiveWriter(archiveType, chanelId, this, _frameDecodingService);
	}

	/// <summary>
	/// Writes a channel's chunk (RawFrameArchiveWriter's, its stream's description naming the channel): the frame is
	/// made back from the chunk as the read side makes it (MediaChunkFactory.TryCreateRawFrame, one factory a stream),
	/// with the number of frames before it that it needs as its row keeps it; false when it is not written.
	/// </summary>
	internal bool SaveFrameIfEnabled(MediaChunk chunk)
	{
		if (!_isFramesWriteEnabled)
			return false;
		MediaChunkFactory factory;
		lock (_chunkFactories)
			if (!_chunkFactories.TryGetValue(chunk.Description, out factory))
				_chunkFactories[chunk.Description] = factory = new MediaChunkFactory(_frameDecodingService);
		RawFrameWrapper frame;
		if (!factory.TryCreateRawFrame(chunk, chunk.Description, out frame))
			return false;
		frame.DependenciesCount = chunk.DataFromSql.DependenciesCount; // the row keeps it; the frame made back has none
		return SaveFrameIfEnabled(chunk.Description.UniqueMediaKey, frame);
	}

	/// <summary>The loaded logic drives the server's settings enable for archive (none while no server runs).</summary>
	private List<ArchiveFileOptions> GetWriteDrives()
	{
		ServerSettings settings = null;
		try
		{
			settings = ArchiveServices.ServerSettings;
		}
		catch (InvalidOperationException)
		{
			// no server runs
		}
		var archiveDrives = settings != null ? settings.archiveDrivesList.FindAll(drive => drive.EnableArchiveOnDrive) : new List<ArchiveDriveSettings>();
		return DriveCollection.GetLogicDriveEntries()
			.Where(entry => archiveDrives.Any(drive => drive.DriveId == entry.Config.ArchiveLogicDriveId))
			.ToList();
	}

	/// <summary>As the archive engine's worker does when it starts: frames are written when a drive is enabled for them.</summary>
	private void StartFramesWriter()
	{
		_isFramesWriteEnabled = GetWriteDrives().Any();
	}

	/// <summary>No more frames are written; the file being written is saved and closed.</summary>
	private void StopFramesWriter()
	{
		_isFramesWriteEnabled = false;
		lock (_writeLock)
		{
			CloseWriteFile();
			_writeFile = null;
		}
	}

	/// <summary>
	/// Writes the channel's frame into the current archive file (a new file when it is full or there is none);
	/// false when frames are not written now or the frame could not be written.
	/// </summary>
	private bool SaveFrameIfEnabled(Guid channelId, RawFrameWrapper frame)
	{
		try
		{
			return SaveFrame(channelId, frame);
		}
		catch (Exception ex)
		{
			LoggerFactory.LogException(ex, "Archive frame write failed");
			_framesSavingFailed = true;
			return false;
		}
	}

	private bool SaveFrame(Guid channelId, RawFrameWrapper frame)
	{
		FrameTypes storedType;
		FrameEncodingFormats storedFormat;
		if (!_isFramesWriteEnabled || frame == null || !TryGetStoredFormat(frame.Frame, out storedType, out storedFormat))
			return false;
		var data = frame.UndecodedRefData;
		var frameType = frame.IsSoundFrame ? FrameTypes.Sound : FrameTypes.Image;
		string name;
		ArchiveChannelType channelType;
		GetChannelInfo(channelId, out name, out channelType);
		lock (_writeLock)
		{
			if (!_isFramesWriteEnabled)
				return false;
			if (_writeFile == null || !_writeFile.HasBytesAvailable(ArchiveFrameHeader.Size + (data == null ? 0 : data.Length)))
			{
				CloseWriteFile();
				_writeFile = CreateWriteFile();
			}
			var file = _writeFile;
			if (file == null)
			{
				_framesSavingFailed = true;
				return false;
			}
			var last = file.Header.GetLastFramePosition(channelId, frameType);
			var archiveFrame = new ArchiveFrame(_frameDecodingService)
			{
				frame = frame,
				Header = new ArchiveFrameHeader
				{
					SourceId = channelId,
					Time = frame.TimeStamp,
					FrameId = frame.Id,
					FrameType = storedType,
					EncodingFormat = storedFormat,
					DependenciesCount = frame.DependenciesCount,
					Prev = last.HasValue ? new ArchivePos(file.Id, last.Value) : null,
				},
			};
			var pos = file.WriteFrame(archiveFrame);
			if (pos == null)
			{
				_framesSavingFailed = true;
				return false;
			}
			file.Header.UpdateHeaderInfo(channelId, frame.Id, pos.FilePos, frame.TimeStamp, !frame.IsDependentFrame(), name, frameType, channelType);
			DriveCollection.RegisterFrame(channelId, frame.TimeStamp, file.Id, frame.FrameType);
			if (storedType == FrameTypes.Audio)
				Interlocked.Increment(ref _soundFramesWritten);
			else
				Interlocked.Increment(ref _videoFramesWritten);
			_framesSavingFailed = false;
			return true;
		}
	}

	/// <summary>
	/// The frame's type and coding under the names the archive's frame maker (FrameServiceFactory.CreateRawFrame)
	/// makes the frame back from; false for a frame it makes none of.
	/// </summary>
	private static bool TryGetStoredFormat(RawFrame frame, out FrameTypes frameType, out FrameEncodingFormats format)
	{
		frameType = FrameTypes.Video;
		format = FrameEncodingFormats.Mjpeg;
		if (frame is RawMJPEGFrame) format = FrameEncodingFormats.Mjpeg;
		else if (frame is RawMPEG4IFrame) format = FrameEncodingFormats.Mpeg4I;
		else if (frame is RawMPEG4PFrame) format = FrameEncodingFormats.Mpeg4P;
		else if (frame is RawH264IFrame) format = FrameEncodingFormats.H264I;
		else if (frame is RawH264PFrame) format = FrameEncodingFormats.H264P;
		else if (frame is RawH264BFrame) format = FrameEncodingFormats.H264B;
		else if (frame is RawHevcIFrame) format = FrameEncodingFormats.HevcI;
		else if (frame is RawHevcPFrame) format = FrameEncodingFormats.HevcP;
		else if (frame is RawHevcBFrame) format = FrameEncodingFormats.HevcB;
		else if (frame is RawMxPegIFrame) format = FrameEncodingFormats.MxPegI;
		else if (frame is RawMxPegPFrame) format = FrameEncodingFormats.MxPegP;
		else
		{
			frameType = FrameTypes.Audio;
			if (frame is RawPCMFrame) format = FrameEncodingFormats.Pcm;
			else if (frame is RawMPEGAudioFrame) format = FrameEncodingFormats.MpegAudio;
			else if (frame is RawIMAFrame) format = FrameEncodingFormats.ImaAdpcm;
			else if (frame is RawMSADPCMFrame) format = FrameEncodingFormats.MsAdpcm;
			else if (frame is RawG711AFrame) format = FrameEncodingFormats.G711A;
			else if (frame is RawG711UFrame) format = FrameEncodingFormats.G711U;
			else if (frame is RawG7221Frame) format = FrameEncodingFormats.G7221;
			else if (frame is RawG726Frame) format = FrameEncodingFormats.G726;
			else if (frame is RawG729AFrame) format = FrameEncodingFormats.G729A;
			else if (frame is RawGSMAMRFrame) format = FrameEncodingFormats.GsmAmr;
			else if (frame is RawAACFrame) format = FrameEncodingFormats.Aac;
			else if (frame is RawRTPAACFrame) format = FrameEncodingFormats.RtpAac;
			else return false;
		}
		return true;
	}

	private void GetChannelInfo(Guid channelId, out string name, out ArchiveChannelType channelType)
	{
		lock (_lockObject)
		{
			ArchiveChannel channel;
			if (_channels.TryGetValue(channelId, out channel))
			{
				name = channel.Name;
				channelType = channel.ChannelType;
				return;
			}
		}
		name = string.Empty;
		channelType = ArchiveChannelType.Main;
	}

	/// <summary>A new archive file on the first drive enabled for archive whose ring's archive makes it; null when none does.</summary>
	private ArchiveFileBase CreateWriteFile()
	{
		foreach (var drive in GetWriteDrives())
		{
			ArchiveManager archiveDriver;
			lock (_lockObject)
				if (!_channelArchives.TryGetValue(drive.Config.RingId, out archiveDriver))
					continue;
			var fileId = Guid.NewGuid();
			if (archiveDriver.PrepareArchiveFile(fileId.ToString("N"), fileId, drive.Config.ArchiveLogicDriveId, true, false, null, null))
			{
				var file = DriveCollection.FindFileById(fileId);
				if (file != null)
					return file;
			}
		}
		return null;
	}

	/// <summary>The video and sound frames written a second since the worker's last pass (elapsedMs ago).</summary>
	private void CountWrittenFrames(int elapsedMs)
	{
		var video = Interlocked.Exchange(ref _videoFramesWritten, 0);
		var sound = Interlocked.Exchange(ref _soundFramesWritten, 0);
		if (elapsedMs <= 0)
			return;
		Interlocked.Exchange(ref _videoFramesPerSecond, video * 1000d / elapsedMs);
		Interlocked.Exchange(ref _soundFramesPerSecond, sound * 1000d / elapsedMs);
	}

	/// <summary>Writes out the data of the file being written, then its header (when changed), so readers see both.</summary>
	private void SaveWriteFileHeader()
	{
		lock (_writeLock)
		{
			var file = _writeFile;
			if (file == null || !file.Header.Changed)
				return;
			file.TryCloseWrite(true);
			if (!file.SetLocked(true))
				_framesSavingFailed = true;
		}
	}

	private void CloseWriteFile()
	{
		var file = _writeFile;
		if (file == null)
			return;
		file.TryCloseWrite(true);
		if (file.Header.Changed && !file.SetLocked(true))
			_framesSavingFailed = true;
	}
}
