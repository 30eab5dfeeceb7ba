/*
 * Runs a cross-camera tracking request for one archived frame on a background thread and hands the
 * outcome back on the caller's synchronization context. StartTracking records the parameters,
 * callback and current context, then starts RunTracking. RunTracking fetches the nearest archive
 * frame, shrinks it if large, sends it to the server plugin for one channel, and posts the links
 * plus connection and compatibility flags back to the starting context. The volatile _stopped
 * flag, together with a check that the posting thread is still _workerThread, discards results
 * from stopped or superseded runs. The class also builds frame-part and pattern searches and
 * merges their results.
 */
using Gardalor;
using Gardalor.Analysis.CrossCameraTracking;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.ClientServer;
using Gardalor.ClientServer.ClientLib;
using Gardalor.Config;
using Gardalor.Services;
using CommonTools.Indexing;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

internal class CrossCameraTrackingClient : TrackingClientBase
{
	/// <summary>
	/// Set once by the static constructor and used as the target plugin of each channel command.
	/// </summary>
	private static readonly Guid CrossCameraPluginId;

	private readonly AuthInfo _auth;

	private CrossCameraTrackingStartParameters _startParameters;

	private List<FramePartLink> _foundLinks;

	private SynchronizationContext _syncContext;

	/// <summary>
	/// Identity of the latest run: a posted result is applied only if it came from this thread, so
	/// an older run that finishes late is discarded.
	/// </summary>
	private Thread _workerThread;

	private TrackingResultCallback _callback;

	private bool _connectionError;

	private bool _serverIncompatible;

	/// <summary>
	/// Written on the caller's thread and read on the worker, hence volatile. StopTracking sets it
	/// and only StartTracking clears it.
	/// </summary>
	private volatile bool _stopped;

	private readonly IEnumerable<Plan> _plans;

	private readonly AnalysisFabric _analyseSystemFabric;

	private readonly FrameDecoder _frameDecodingService;

	private readonly IMultiServerConfigReader _multiServerConfigReader;

	private readonly IPluginClientToolSet _pluginClientToolSet;

	public CrossCameraTrackingClient(IEnumerable<Plan> plans, AnalysisFabric analyseSystemFabric, FrameDecoder frameDecodingService, IMultiServerConfigReader multiServerConfigReader, AuthInfo auth, IPluginClientToolSet pluginClientToolSet)
	{
		if (plans == null)
		{
			throw new ArgumentNullException("plans");
		}
		if (analyseSystemFabric == null)
		{
			throw new ArgumentNullException("analyseSystemFabric");
		}
		if (frameDecodingService == null)
		{
			throw new ArgumentNullException("frameDecodingService");
		}
		if (multiServerConfigReader == null)
		{
			throw new ArgumentNullException("multiServerConfigReader");
		}
		_plans = plans;
		_analyseSystemFabric = analyseSystemFabric;
		_frameDecodingService = frameDecodingService;
		_multiServerConfigReader = multiServerConfigReader;
		_auth = auth;
		_pluginClientToolSet = pluginClientToolSet;
	}

	private void RunTracking()
	{
		// Read once into a local because StopTracking may null the field at any time. A run
		// stopped before this read sees null and reports no links.
		CrossCameraTrackingStartParameters startParameters = _startParameters;
		Thread workerThread = Thread.CurrentThread;
		List<FramePartLink> foundLinks = null;
		bool connectionError = false;
		bool serverIncompatible = false;
		try
		{
			if (startParameters != null && TryGetStartFrame(_pluginClientToolSet.ArchiveEventsReader, startParameters, out ImageData image))
			{
				// Frames whose width × height × 3 exceeds 1310720 are scaled by one common factor
				// so that the product lands at about two thirds of that limit. For 1920×1080:
				// factor = sqrt(1310720 / 6220800 / 1.5) ≈ 0.375, giving 719×404 and a product of
				// 871428.
				if (image.Width * image.Height * 3f > 1310720f)
				{
					double num = Math.Sqrt(1310720.0 / ((double)image.Width * (double)image.Height * 3.0) / 1.5);
					int newWidth = (int)(image.Width * num);
					int newHeight = (int)(image.Height * num);
					image = _pluginClientToolSet.ImageResizer.ScaleImage(image, new Size(newWidth, newHeight), ScaleQuality.Fastest);
				}
				Guid channelId = startParameters.ChannelId;
				List<Guid> channelsIds = new List<Guid>
				{
					channelId
				};
				FindObjectsCrossCameraCommand command = new FindObjectsCrossCameraCommand(image);
				// The command is sent for a single channel, and the reply is looked up by that
				// same channel id. A reply that is not a List<FramePartLink> yields null links.
				Dictionary<Guid, object> dictionary = (Dictionary<Guid, object>)_pluginClientToolSet.SendChannelsCommand(CrossCameraPluginId, channelsIds, command);
				object extPluginObject = dictionary[channelId];
				// A stop requested while the server call was in flight throws the reply away.
				if (!_stopped)
				{
					foundLinks = (extPluginObject as List<FramePartLink>);
				}
				else
				{
					foundLinks = null;
				}
			}
			else
			{
				foundLinks = null;
			}
		}
		catch (ServerConnectionException errorInfo)
		{
			connectionError = true;
			ErrorLogger.LogError(errorInfo, "Ошибка соединения с сервером при старте межкамерного трекинга");
		}
		catch (ServerRequestDeserializationException errorInfo2)
		{
			serverIncompatible = true;
			ErrorLogger.LogError(errorInfo2, "Ошибка запроса межкамерного трекинга: сервер несовместим");
		}
		// Shared fields are written only inside the posted delegate on the starting context, so
		// the callback reads them without racing the worker. The delegate does not use its state
		// argument.
		_syncContext.Post(delegate
		{
			if (!_stopped && _workerThread == workerThread)
			{
				_foundLinks = foundLinks;
				_connectionError = connectionError;
				_serverIncompatible = serverIncompatible;
				OnTrackingCompleted(connectionError);
			}
		}, connectionError);
	}

	private static bool TryGetStartFrame(IArchiveEventsReader archiveEventsReader, CrossCameraTrackingStartParameters parameters, out ImageData image)
	{
		ArchiveFrameSearchDirection searchDirection = ToArchiveSearchDirection(parameters.SearchDirection);
		// When the archive has no frame in the requested direction, no image is produced and
		// RunTracking reports null links with no error flag.
		if (!archiveEventsReader.FindVideoFrameNearest(parameters.ChannelId, parameters.OriginalFrameUtcTime, out int width, out int height, out int timeFromStart, out int frameInterval, out byte[] sourceData, out DateTime? timeStamp, searchDirection))
		{
			image = null;
			return false;
		}
		// If the reader returns no timestamp, the requested time is used as the frame time.
		image = new ImageData(width, height, sourceData, timeStamp ?? parameters.OriginalFrameUtcTime, 24, 0);
		return true;
	}

	private static ArchiveFrameSearchDirection ToArchiveSearchDirection(CrossCameraTrackingStartSearchDirection direction)
	{
		switch (direction)
		{
		// Any direction other than Backward or Forward, including undefined enum values, searches
		// for the nearest frame.
		default:
			return ArchiveFrameSearchDirection.Nearest;
		case CrossCameraTrackingStartSearchDirection.Backward:
			return ArchiveFrameSearchDirection.Backward;
		case CrossCameraTrackingStartSearchDirection.Forward:
			return ArchiveFrameSearchDirection.Forward;
		}
	}

	private void OnTrackingCompleted(object _)
	{
		// Checked again because StopTracking may have run between the post and this call.
		if (!_stopped)
		{
			TrackingResultCallback callback = _callback;
			if (callback != null)
			{
				TrackingResult resultArgs = new TrackingResult
				{
					Links = _foundLinks,
					IsConnectionError = _connectionError,
					IsServerIncompatible = _serverIncompatible
				};
				callback.Invoke(resultArgs);
			}
		}
	}

	public bool StartTracking(Guid channelId, DateTime frameUtcTime, CrossCameraTrackingStartSearchDirection direction, bool isStart, TrackingResultCallback callback)
	{
		// Only flags the previous worker. That worker is not joined; its result is dropped because
		// it is no longer the current worker.
		StopTracking();
		_stopped = false;
		_startParameters = new CrossCameraTrackingStartParameters
		{
			OriginalFrameUtcTime = frameUtcTime,
			ChannelId = channelId,
			SearchDirection = direction,
			DecreaseRate = ThresholdDecreaseRate.Fixed2,
			IsStart = isStart
		};
		_callback = callback;
		_syncContext = SynchronizationContext.Current;
		_workerThread = new Thread(RunTracking)
		{
			Name = "CrossCameraTrackingClientThread",
			IsBackground = true
		};
		_workerThread.Start();
		// Always returns true; failures show up later through the flags passed to the callback.
		return true;
	}

	public void StopTracking()
	{
		// Setting the flag blocks any result still in flight. Clearing the stored results means
		// later reads see empty state.
		_stopped = true;
		_foundLinks = null;
		_startParameters = null;
		_connectionError = false;
		_serverIncompatible = false;
	}

	public virtual ISearchOperation CreateFramePartSearch(FramePartLink link, ISearchSettings searchSettings, ArchiveReceiverFabric resultsCallback)
	{
		return new MotionPartSearch(_plans, _analyseSystemFabric, link, resultsCallback, searchSettings, _frameDecodingService, _multiServerConfigReader);
	}

	public virtual ISearchOperation CreatePatternSearch(IndexatorPattern targetPattern, ObjectFrameImage sampleImage, ISearchSettings searchSettings)
	{
		return new PatternFramePartSearch(_plans, _analyseSystemFabric, _frameDecodingService, targetPattern, sampleImage, searchSettings, _multiServerConfigReader);
	}

	public List<MergedFramePart> MergeFramePartResults(List<FramePartWithReqId> links)
	{
		// The links list is reordered in place by time before merging.
		return FramePartMerger.SortAndMergeFrameParts(links);
	}

	static CrossCameraTrackingClient()
	{
		CrossCameraPluginId = Guid.Parse("11EA4B56-559B-4AB7-B8A7-80EB116BF56D");
	}
}
