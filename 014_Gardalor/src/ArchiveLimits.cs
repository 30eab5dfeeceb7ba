using System;
using Gardalor.Archiving;

/// <summary>
/// How far the archive reaches: whether its depth is limited and the time before which it keeps nothing, and the
/// time of its newest record.
/// </summary>
public interface ArchiveLimits
{
	bool IsDepthLimited();

	DateTime GetLimitTimeUtc();

	DateTime GetSpaceMaxEndTimestampUtc();
}

/// <summary>
/// The fragments of a channel the archive failed to record between two times, at most the given count; the
/// number found is returned.
/// </summary>
public interface IErrorFragmentsSource
{
	int GetChannelErrorFragments(Guid channelId, DateTime fromTimeUtc, DateTime toTimeUtc, int maxFragments, out VideoFragment[] errorFragments);
}
