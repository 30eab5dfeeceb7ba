using System;
using Gardalor.Archiving;
using Gardalor.NewArchive;

/// <summary>
/// The archive's reach as the fragments requests read it (ArchiveLimits): its depth is limited by the channels'
/// configured depth (the cleaner's), and it reaches up to its newest record.
/// </summary>
public partial class ArchiveManager2 : IErrorFragmentsSource
{
	public IMediaReader<MediaRequest> CreateMediaReader(MediaRequest request)
	{
		return GetMediaReader(request);
	}

	/// <summary>The archive itself: it keeps no record of fragments it failed to store.</summary>
	public IErrorFragmentsSource GetErrorFragmentsSource()
	{
		return this;
	}

	/// <summary>None: the archive's writing keeps no record of the stretches it failed to store.</summary>
	public int GetChannelErrorFragments(Guid channelId, DateTime fromTimeUtc, DateTime toTimeUtc, int maxFragments, out VideoFragment[] errorFragments)
	{
		errorFragments = new VideoFragment[0];
		return 0;
	}

	/// <summary>True when the cleaner keeps the archive to the channels' configured depth.</summary>
	public bool IsDepthLimited()
	{
		return GetMaxChannelDeepnessInDays() > 0;
	}

	/// <summary>The time before which the cleaner keeps nothing (DateTime.MinValue when the depth is not limited).</summary>
	public DateTime GetLimitTimeUtc()
	{
		var days = GetMaxChannelDeepnessInDays();
		return days > 0 ? DateTime.UtcNow.AddDays(-days) : DateTime.MinValue;
	}

	/// <summary>The time of the archive's newest record (DateTime.MinValue when it holds none).</summary>
	public DateTime GetSpaceMaxEndTimestampUtc()
	{
		return GetLastRecordTime() ?? DateTime.MinValue;
	}
}
