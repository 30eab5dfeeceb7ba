/*
 * Sends neuro-tracking comparison results to the server, collects archive time intervals for a set
 * of channels from their remote archive sources, and feeds archive frames into a bounded buffer.
 * ArchiveIntervalsService groups channels by the archive source that holds them and queries each
 * source on its own long-running task. The workers share one lock-guarded list, which is copied
 * and sorted once the wait ends. ArchiveReceiverFactory creates the frame receivers and fragment
 * providers, and both are built on one shared ArchiveIntervalsStorage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;

using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.ClientLib;
using Gardalor.Archiving;
using Gardalor.Analysis;
using Gardalor.Analysis.NeuroTracking;
using Gardalor.Config;
using Gardalor.NewArchive;

public partial class NeuroTrackingSender
{
	AuthInfo authInfo;

	public NeuroTrackingSender(AuthInfo authInfo)
		: base()
	{
		this.authInfo = authInfo;
	}

	/// <summary>
	/// Does nothing when target is null; otherwise builds the result, sends it, and logs the target
	/// id.
	/// </summary>
	public void SendNeuroTrackingRequest(FramePartLink target, List<FramePartLink> candidates, List<FramePartLink> matches)
	{
		if (target != null)
		{
			TrackingResult result = BuildTrackingResult(target, candidates, matches);
			TrackingResultSaveRequest request = new TrackingResultSaveRequest(string.Empty, target.srcid, authInfo, result);
			SendRequest(request);
			ErrorReporter.WriteMessage("Neuro data request sent: " + result.TargetID);
		}
	}

	/// <summary>
	/// The target is put at position 0, so its self-comparison (similarity 1.0) comes first. For
	/// example, candidates [A, B] with matches [B] give target 1.0, A 0.0, B 1.0. If candidates is
	/// null or empty, Results stays empty and even the target is left out. Null entries in
	/// candidates are skipped.
	/// </summary>
	TrackingResult BuildTrackingResult(FramePartLink target, List<FramePartLink> candidates, List<FramePartLink> matches)
	{
		TrackingResult result = new TrackingResult();
		result.TargetID = target.id;
		result.Results = new List<NeuroComparison>();
		if (candidates != null && candidates.Count > 0)
		{
			List<FramePartLink> links = new List<FramePartLink>(candidates.ToArray());
			links.Insert(0, target);
			for (int count = links.Count, index = 0; index < count; index++)
			{
				FramePartLink link = links[index];
				if (link != null)
				{
					double similarity = GetSimilarity(link, target, matches);
					NeuroComparison comparison = CreateComparison(link, similarity, target.id);
					result.Results.Add(comparison);
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Scores are binary: 1.0 for the target itself (compared with ==) or for any link found in
	/// matches by Contains, and 0.0 otherwise. A null matches list only lets the target score 1.0.
	/// </summary>
	double GetSimilarity(FramePartLink link, FramePartLink target, List<FramePartLink> matches)
	{
		if (link == target || (matches != null && matches.Contains(link)))
		{
			return 1.0;
		}

		return 0.0;
	}

	IndexClusters CreateIndexClusters(FramePartLink link)
	{
		IndexClusters clusters = new IndexClusters();
		clusters.ObjectID = link.id;
		clusters.Index = link.index;
		return clusters;
	}

	void SendRequest(TrackingResultSaveRequest request)
	{
		ServerRequestExecutor.SendCommand(request);
	}
}

public class ArchiveIntervalsService : IService, IArchiveIntervalsService
{
	readonly IRemoteArchivesHelper remoteArchivesHelper;

	public ArchiveIntervalsService(IRemoteArchivesHelper remoteArchivesHelper)
		: base()
	{
		this.remoteArchivesHelper = remoteArchivesHelper;
	}

	/// <summary>
	/// Auth is read on the calling thread, before the work moves to another thread. With no current
	/// auth, an already completed task holding an empty list is returned and nothing is queried.
	/// </summary>
	public Task<List<ArchiveDateTimeInterval>> GetArchiveIntervalsAsync(List<Guid> channelIds, DateTime from, DateTime to)
	{
		IntervalsLoadContext context = new IntervalsLoadContext();
		context.owner = this;
		context.guids = channelIds;
		context.from = from;
		context.to = to;
		context.auth = AuthInfo.GetCurrent();
		if (context.auth == null)
		{
			return Task.FromResult(new List<ArchiveDateTimeInterval>());
		}

		return Task.Factory.StartNew(context.Run, TaskCreationOptions.LongRunning);
	}

	/// <summary>
	/// Any exception in grouping or waiting is logged and turned into an empty list, so callers
	/// never see a fault from this method.
	/// </summary>
	List<ArchiveDateTimeInterval> GetArchiveIntervals(List<Guid> channelIds, DateTime from, DateTime to, AuthInfo auth)
	{
		ArchiveIntervalsService.RangeContext range = new ArchiveIntervalsService.RangeContext();
		range.owner = this;
		range.from = from;
		range.to = to;
		range.auth = auth;
		try {
			ArchiveIntervalsService.LoadState loadState = new ArchiveIntervalsService.LoadState();
			loadState.context = range;
			loadState.syncLock = new object();
			loadState.collectedIntervals = new List<ArchiveDateTimeInterval>();
			loadState.groupsByKey = new Dictionary<ArchiveSource, List<Guid>>();
			// Builds a map from each archive source to the channels it holds. For example, c1 and
			// c2 on source S1, with c2 also on S2, give {S1: [c1, c2], S2: [c2]}. Matching uses
			// Equals on the keys. A source returned twice for one channel adds that channel twice.
			foreach (Guid channelId in channelIds)
			{
				foreach (ArchiveSource source in remoteArchivesHelper.GetFragments(channelId, loadState.context.auth))
				{
					ArchiveIntervalsService.KeyMatchContext match = new ArchiveIntervalsService.KeyMatchContext();
					match.key = source;
					if (loadState.groupsByKey.Any(match.MatchesKey))
					{
						loadState.groupsByKey.Single(match.MatchesKeyForSingle).Value.Add(channelId);
					} else {
						loadState.groupsByKey[match.key] = new List<Guid>() {channelId};
					}
				}
			}

			// With a single source, the load runs inline on this thread and is passed the full
			// channelIds list. That list includes channels that reported no source.
			if (loadState.groupsByKey.Count == 1)
			{
				LoadIntervalsFromArchive(channelIds, loadState.context.from, loadState.context.to, loadState.context.auth, loadState.groupsByKey.Keys.First(), loadState.syncLock, loadState.collectedIntervals);
			} else {
				List<Task> tasks = new List<Task>();
				foreach (ArchiveSource key in loadState.groupsByKey.Keys)
				{
					Task task = new Task(new ArchiveIntervalsService.KeyLoadWorker()
					{
						state = loadState, workKey = key
					}.Execute, TaskCreationOptions.LongRunning);
					task.Start();
					tasks.Add(task);
				}

				// Waits at most 60 s in total. Workers still running after that are abandoned, and
				// only intervals already added are returned. Worker exceptions are caught inside
				// LoadIntervalsFromArchive, so WaitAll does not throw for them.
				Task.WaitAll(tasks.ToArray(), 60000);
			}

			// The copy is taken under the same lock the workers use, so a late worker cannot
			// change the list while it is being copied and sorted.
			lock (loadState.syncLock)
			{
				List<ArchiveDateTimeInterval> intervals = loadState.collectedIntervals.ToList();
				intervals.Sort();
				return intervals;
			}
		} catch (Exception ex) {
			ErrorReporter.WriteError(ex, "Ошибка при получении архивных интервалов");
			return new List<ArchiveDateTimeInterval>();
		}
	}

	/// <summary>
	/// An unreachable source adds nothing. Every exception is logged and swallowed, so one failing
	/// source does not stop the others from contributing.
	/// </summary>
	void LoadIntervalsFromArchive(List<Guid> channelIds, DateTime from, DateTime to, AuthInfo auth, ArchiveSource source, object syncLock, List<ArchiveDateTimeInterval> collectedIntervals)
	{
		try {
			List<ArchiveDateTimeInterval> intervals = !remoteArchivesHelper.IsUrlAvailable(source.ServerUrl, auth)
			? new List<ArchiveDateTimeInterval>() : RequestIntervals(channelIds, from, to, source.ServerUrl, source.ArchiveType, auth);
			lock (syncLock)
			{
				collectedIntervals.AddRange(intervals);
			}
		} catch (ServerConnectionException) {
			ErrorReporter.WriteMessage("Сетевая ошибка при получении фрагментов.");
		} catch (OutOfMemoryException memoryException) {
			ErrorReporter.WriteError(memoryException, "Произошла ошибка при получении фрагментов.");
		} catch (Exception ex) {
			ErrorReporter.WriteError(ex, "Произошла ошибка при получении фрагментов.");
		}
	}

	/// <summary>
	/// The 30 s per-request timeout lies inside the 60 s overall wait. A response that is not an
	/// interval list gives an empty list.
	/// </summary>
	static List<ArchiveDateTimeInterval> RequestIntervals(List<Guid> channelIds, DateTime from, DateTime to, string serverUrl, ArchiveTypes archiveType, AuthInfo auth)
	{
		ArchiveDateTimeIntervalsRequest request = new ArchiveDateTimeIntervalsRequest(serverUrl, channelIds, from, to, archiveType, auth);
		request.TimeoutMs = 30000;
		using (ServerRequestExecutor executor = new ServerRequestExecutor(request))
		{
			List<ArchiveDateTimeInterval> intervals = executor.GetResponse() as List<ArchiveDateTimeInterval>;
			if (intervals != null)
			{
				return intervals.ToList();
			}
		}

		return new List<ArchiveDateTimeInterval>();
	}

	/// <summary>
	/// Carries the arguments and auth captured by GetArchiveIntervalsAsync into the background
	/// task, whose entry point is Run.
	/// </summary>
	sealed class IntervalsLoadContext
	{
		public List<Guid> guids;
		public DateTime from;
		public DateTime to;
		public AuthInfo auth;
		public ArchiveIntervalsService owner;
		public IntervalsLoadContext() : base()
		{
		}

		internal List<ArchiveDateTimeInterval> Run()
		{
			return owner.GetArchiveIntervals(guids, from, to, auth);
		}
	}

	/// <summary>
	/// Holds the key being looked for, so the lookup by Equals can be passed as a predicate to Any
	/// and Single.
	/// </summary>
	sealed class KeyMatchContext
	{
		public ArchiveSource key;
		public KeyMatchContext()
			: base()
		{
		}

		internal bool MatchesKey(KeyValuePair<ArchiveSource, List<Guid>> pair)
		{
			return pair.Key.Equals(key);
		}

		internal bool MatchesKeyForSingle(KeyValuePair<ArchiveSource, List<Guid>> pair)
		{
			return pair.Key.Equals(key);
		}
	}

	/// <summary>
	/// Shared by all workers of one call. collectedIntervals must only be touched while holding
	/// syncLock.
	/// </summary>
	sealed class LoadState
	{
		public Dictionary<ArchiveSource, List<Guid>> groupsByKey;
		public object syncLock;
		public List<ArchiveDateTimeInterval> collectedIntervals;
		public ArchiveIntervalsService.RangeContext context;
		public LoadState() : base()
		{
		}
	}

	/// <summary>
	/// Each worker loads only the channel list grouped under its own key.
	/// </summary>
	sealed class KeyLoadWorker
	{
		public ArchiveSource workKey;
		public ArchiveIntervalsService.LoadState state;
		public KeyLoadWorker() : base()
		{
		}

		internal void Execute()
		{
			state.context.owner.LoadIntervalsFromArchive(state.groupsByKey[workKey], state.context.from, state.context.to, state.context.auth, workKey, state.syncLock, state.collectedIntervals);
		}
	}

	sealed class RangeContext
	{
		public DateTime from;
		public DateTime to;
		public AuthInfo auth;
		public ArchiveIntervalsService owner;
		public RangeContext()
			: base()
		{
		}
	}
}

/// <summary>
/// Adapts ArchiveFramesProvider's push events to the base class's frame buffer, holding back the
/// provider when the buffer is full.
/// </summary>
class ArchiveFramesReceiver : ArchiveFramesReceiverBase
{
	readonly ArchiveFramesProvider framesProvider;

	public ArchiveFramesReceiver(ArchiveIntervalsStorage intervalsStorage, ArchiveFramesReceiverFabric framesReceiverFabric, ArchiveFramesReceiverParams receiverParams, FrameCallback framesDistributor, int maxBufferedVideoFrames, User user = null, string forceServerUrl = null) : base(receiverParams, framesDistributor,
			maxBufferedVideoFrames)
	{
		framesProvider = new ArchiveFramesProvider(framesReceiverFabric, intervalsStorage, user, forceServerUrl, maxBufferedVideoFrames);
		framesProvider.FrameReceived += new Action<ArchiveFramesMessage>(OnFrameReceived);
	}

	/// <summary>
	/// The provider is stopped before the handler is removed and the base is stopped. Unsubscribing
	/// with a new delegate works because delegates built from the same method and instance are
	/// equal.
	/// </summary>
	public override void Stop()
	{
		framesProvider.Stop();
		framesProvider.FrameReceived -= new Action<ArchiveFramesMessage>(OnFrameReceived);
		base.Stop();
	}

	/// <summary>
	/// The cast throws if the base passes anything other than ArchiveFramesReceiverParams.
	/// </summary>
	protected override void ApplyReceiverParams(object receiverParams)
	{
		ArchiveFramesReceiverParams parameters = (ArchiveFramesReceiverParams)receiverParams;
		framesProvider.Start(parameters);
	}

	/// <summary>
	/// Blocks the provider's calling thread, polling every 10 ms, until the buffer has room or is
	/// stopped. A frame that arrives after stop is dropped.
	/// </summary>
	void OnFrameReceived(ArchiveFramesMessage message)
	{
		while (!framesBuffer.IsStopped() && !framesBuffer.CanAdd())
		{
			Thread.Sleep(10);
		}

		if (!framesBuffer.IsStopped())
		{
			framesBuffer.Add(message);
		}
	}
}

class ArchiveReceiverFactory : ArchiveFramesReceiverFabric, IService
{
	readonly ArchiveIntervalsStorage intervalsStorage;
	readonly ArchiveFramesReceiverFabric framesReceiverFabric;

	public ArchiveReceiverFactory(ArchiveIntervalsStorage intervalsStorage, ArchiveFramesReceiverFabric framesReceiverFabric)
		: base()
	{
		this.intervalsStorage = intervalsStorage;
		this.framesReceiverFabric = framesReceiverFabric;
	}

	/// <summary>
	/// Each call creates a new receiver on the shared intervals storage and underlying fabric.
	/// </summary>
	public ArchiveFramesReceiverBase GetFramesReceiver(ArchiveFramesReceiverParams receiverParams, FrameCallback framesDistributor, int maxBufferedVideoFrames, User user = null, string forceServerUrl =
		null)
	{
		return new ArchiveFramesReceiver(intervalsStorage, framesReceiverFabric, receiverParams, framesDistributor, maxBufferedVideoFrames, user, forceServerUrl);
	}

	public IFragmentsProvider CreateFragmentsReceiver(AuthInfo authInfo)
	{
		return new FragmentsReceiver(intervalsStorage);
	}
}

class FragmentsReceiver : IFragmentsProvider
{
	readonly ArchiveIntervalsStorage intervalsStorage;

	public FragmentsReceiver(ArchiveIntervalsStorage intervalsStorage)
		: base()
	{
		this.intervalsStorage = intervalsStorage;
	}

	/// <summary>
	/// Builds one fragment for each interval in storage, with channelId at both ends, a newly
	/// generated Guid and the default fragment type. Repeated calls therefore give fragments with
	/// different ids.
	/// </summary>
	public List<VideoFragment> GetOriginalFragments(Guid channelId, DateTime from, DateTime to, int count, AuthInfo authInfo)
	{
		List<VideoFragment> fragments = new List<VideoFragment>();
		foreach (ArchiveInterval interval in intervalsStorage.GetIntervals())
		{
			fragments.Add(new VideoFragment(Guid.NewGuid(), new FrameLink(channelId, interval.GetStart(), null), new FrameLink(channelId, interval.GetEnd(), null), default(FragmentTypes)));
		}

		return fragments;
	}
}
