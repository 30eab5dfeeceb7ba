using System;
using Gardalor.NewArchive;

/// <summary>
/// A channel's figures as the server's archive holds them (CameraStatisticsBuilder): the average bitrate of its stored
/// frames of the last minute, read through the archive's stream readers.
/// </summary>
public class ArchiveStatistics
{
	private static readonly TimeSpan Window = TimeSpan.FromMinutes(1);
	private readonly ArchiveReader _archive;

	public ArchiveStatistics(ArchiveReader archive)
	{
		_archive = archive;
	}

	/// <summary>Megabits a second (as the streams' figures) of the channel's frames of the media type stored in the last minute; 0 when none are.</summary>
	public double GetAverageBitrate(Guid channelId, Gardalor.NewArchive.MediaTypes mediaType)
	{
		var request = new MediaRequest(ArchiveTypes.Archive, mediaType, channelId);
		long bytes = 0;
		using (var reader = _archive.GetMediaReader(request))
		using (var stream = reader.CreateStream(DateTime.UtcNow - Window, SearchTypes.AfterOrEqual))
		{
			if (stream == null)
				return 0;
			using (var frames = _archive.CreateSyncStreamReader(stream, request))
			{
				MediaStreamStatuses status;
				do
				{
					var read = frames.Read(new ReadParams { FramesCount = 100, ReadForvard = true }, out status);
					if (read == null || read.Length == 0)
						break;
					foreach (var frame in read)
						bytes += frame.Chunk.UndecodedRefData?.Length ?? 0;
				} while (status == MediaStreamStatuses.OK);
			}
		}
		return bytes * 8 / Window.TotalSeconds / 1024 / 1024;
	}
}

public static class ArchiveStatisticsExtensions
{
	public static ArchiveStatistics GetStatistics(this ArchiveReader archive)
	{
		return new ArchiveStatistics(archive);
	}
}
