using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Archiving;

/// <summary>
/// Gives the recorded fragments of a channel's archive between two times (ArchiveFramesReceiverFabric's
/// CreateFragmentsReceiver).
/// </summary>
public interface IFragmentsProvider
{
	List<VideoFragment> GetOriginalFragments(Guid channelId, DateTime from, DateTime to, int count, AuthInfo authInfo);
}
