using System;
using System.Collections.Generic;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.Archiving.ArchiveExport
{
	/// <summary>How the channels of one export are laid out in its file (ArchiveFileExporter: the first channel's video).</summary>
	public enum ExportType
	{
		VideoAsFirstChannel
	}

	/// <summary>The outcome of one export as the exporter reports it (ArchiveFileExporter.Result).</summary>
	public enum ExportResult
	{
		Undefined,
		SuccessfullyCompleted,
		ConversionError,
		FileCreationError,
		NotEnoughSpace
	}

	/// <summary>Why an export stopped (ArchiveFileExporter.OnExportError).</summary>
	public enum ExportArchiveErrorType
	{
		/// <summary>No frames to write, or the frames could not be muxed.</summary>
		ExporterError,
		DestinationFileError,
		DiskSpaceError,
		DestinationDirectoryError
	}

	/// <summary>One channel of an export (DownloadArchiveFileProcessor, "exportarchive"): which, how turned, from the device or the server's archive, with its sound.</summary>
	public class ArchiveChannelInfo
	{
		public ArchiveChannelInfo(Guid id, string name, bool fromDevice, RotationModes rotation, Guid devTypeId, bool sound)
		{
			Id = id;
			Name = name;
			FromDevice = fromDevice;
			Rotation = rotation;
			DevTypeId = devTypeId;
			Sound = sound;
		}

		public Guid Id { get; }
		public string Name { get; }
		public bool FromDevice { get; }
		public RotationModes Rotation { get; }
		public Guid DevTypeId { get; }
		public bool Sound { get; }
	}

	/// <summary>
	/// One export: the channels' archive between the two times into the file(s) named by Parts. Speed is the frame rate
	/// the frames are laid out at unless UseTimestamps keeps the archive's own times ("exportarchive": fps, usetimestamps).
	/// </summary>
	public class ArchiveExportRequest
	{
		public ArchiveExportRequest(List<ArchiveChannelInfo> channels, bool needMuxing, DateTime startTime, DateTime endTime,
			ExportType exportType, List<string> parts, double speed, Predicate<Guid> channelFilter,
			Predicate<RawFrameWrapper> cameraFilter, bool splitFiles, bool overwriteExisting, bool useTimestamps)
		{
			Channels = channels;
			NeedMuxing = needMuxing;
			StartTime = startTime;
			EndTime = endTime;
			ExportType = exportType;
			Parts = parts;
			Speed = speed;
			ChannelFilter = channelFilter;
			CameraFilter = cameraFilter;
			SplitFiles = splitFiles;
			OverwriteExisting = overwriteExisting;
			UseTimestamps = useTimestamps;
		}

		public List<ArchiveChannelInfo> Channels { get; }
		/// <summary>The channels' sound is muxed in beside the video.</summary>
		public bool NeedMuxing { get; }
		public DateTime StartTime { get; }
		public DateTime EndTime { get; }
		public ExportType ExportType { get; }
		public List<string> Parts { get; }
		public double Speed { get; }
		public Predicate<Guid> ChannelFilter { get; }
		public Predicate<RawFrameWrapper> CameraFilter { get; }
		public bool SplitFiles { get; }
		public bool OverwriteExisting { get; }
		public bool UseTimestamps { get; }
	}

	/// <summary>The channels an export takes (ArchiveFileExporter): all it is given.</summary>
	public static class ChannelFilterFactory
	{
		public static Predicate<Guid> Create()
		{
			return channelId => true;
		}
	}

	/// <summary>The frames of a camera an export takes (ArchiveFileExporter): all of them.</summary>
	public static class CameraFilterFactory
	{
		public static Predicate<RawFrameWrapper> Create()
		{
			return frame => true;
		}
	}

	/// <summary>A finished export: the files written and how many frames they hold.</summary>
	public class ArchiveExportCompletion
	{
		public ArchiveExportCompletion(List<string> files, int framesCount)
		{
			Files = files;
			FramesCount = framesCount;
		}

		public List<string> Files { get; }
		public int FramesCount { get; }
	}

	public interface IArchiveExportProcessor : IDisposable
	{
		void StartExport(ArchiveExportRequest request);
	}
}
