/*
 * Provides the live, archive and motion-detection variants that address the device's ISAPI paths
 * and its "dynamic streaming" channel tree. Several providers return a DynamicStreamingSource from
 * CreateClient. ChannelCountDetectingSource picks between that client and a plain PsiaClient by
 * comparing the channel number with an analog channel count read from the model name. For
 * archives, DynamicStreamingArchiveSource resolves the channel's track and searches its fragments.
 * ArchiveSubStreamSource plays frames through ArchiveReadLoop and requests a restart to jump over
 * gaps between fragments.
 */
using Gardalor.RealTimeFrameProviding;

internal class DynamicStreamingSource : IsapiSourceBase
{
	/// <summary>
	/// PathPrefix is "/ISAPI" from IsapiSourceBase, so this yields
	/// "/ISAPI/Custom/SelfExt/ContentMgmt/DynStreaming/channels".
	/// </summary>
	protected override string ChannelsPath => string.Format("{0}/Custom/SelfExt/ContentMgmt/DynStreaming/channels", PathPrefix);
	protected override string VideoInputsPath => string.Format("{0}/Custom/SelfExt/ContentMgmt/DynVideo/inputs", PathPrefix);
	protected override string ChannelElementName => "dynStreamingChannel";
	protected override string VideoInputElementName => "DynVideoInputChannel";
	public DynamicStreamingSource(ConnectionParameters conParams)
		: base(conParams)
	{
	}
}
internal class DynamicStreamingChannelSource : AnalogRtspStream
{
	protected override PsiaClient CreateClient()
	{
		return new DynamicStreamingSource(conParams);
	}
	public DynamicStreamingChannelSource(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}
}
internal class DynamicStreamingArchiveSource : ArchiveProviderBase
{
	private readonly PsiaArchiveSearch _archiveSearch;
	private readonly DynamicStreamingSource _dynamicStreamingSource;
	public DynamicStreamingArchiveSource(ConnectionParameters conParams)
		: base(conParams)
	{
		_archiveSearch = new PsiaArchiveSearch(ConParams);
		_dynamicStreamingSource = new DynamicStreamingSource(ConParams);
	}
	public override System.Collections.Generic.List<Gardalor.IpDevices.Storage.Archive.ArchiveFragment> GetArchiveFragments(System.DateTime from, System.DateTime to)
	{
		// The track id, not the raw channel number, is what the fragment search is keyed on.
		ArchiveTrack dynVideoInputChannel = _dynamicStreamingSource.GetArchiveChannel(ConParams.ChannelNum);
		return _archiveSearch.SearchArchiveFragments(dynVideoInputChannel.Id, from, to, null);
	}
}
internal class ArchiveReadLoop : ArchiveReadLoopBase
{
	/// <summary>
	/// When true, the reader must be initialized before the next read and cancelled before it is
	/// released.
	/// </summary>
	private bool _restartPending;
	public override void ReadArchive(out bool finished)
	{
		finished = false;
		// Setting the flag first makes the first ReadNextFragment call initialize the reader.
		_restartPending = true;
		while (!finished)
		{
			try
			{
				ReadNextFragment();
			}
			catch (Basic.Exceptions.EndOfArchiveException)
			{
				// OnEndOfArchive sets finished through ref, which decides whether the loop stops
				// or keeps reading.
				OnEndOfArchive(ref finished);
			}
			catch (System.Threading.ThreadAbortException)
			{
				// Marking a restart before rethrowing makes the finally block cancel the reader,
				// not just release it.
				_restartPending = true;
				throw;
			}
			finally
			{
				// Runs after every read, whether it succeeded or threw, so each fragment is
				// released.
				ReleaseFragment();
			}
		}
	}
	protected override void ReadNextFragment()
	{
		base.ThrowIfStopped();
		if (_restartPending)
		{
			ArchiveReader.Initialize();
			// The flag clears only after Initialize returns, so a failing Initialize leaves it set
			// and ReleaseFragment cancels.
			_restartPending = false;
		}
		ArchiveReader.ReadNext();
	}
	protected override void ReleaseFragment()
	{
		if (_restartPending)
		{
			ArchiveReader.Cancel();
		}
		ArchiveReader.Release();
	}
}
internal class ArchiveSubStreamSource : PsiaArchiveFrameProvider
{
	public ArchiveSubStreamSource(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams)
		: base(conParams, archiveSubParams)
	{
		// Replaces the base read loop with the restart-aware one above.
		readLoop = new ArchiveReadLoop();
	}
	protected override PsiaClient CreateClient()
	{
		return new DynamicStreamingSource(conParams);
	}
	protected override void OnArchiveStart()
	{
	}
	protected override System.TimeSpan GetTimeout()
	{
		return new System.TimeSpan(0, 0, 1);
	}
	protected override void CheckFragmentBoundary(Gardalor.Frames.Video.RawVideoFrame frame)
	{
		// Within one second of a fragment's end, if the next fragment does not start exactly
		// there, playback restarts at the next fragment's start to skip the gap. The last
		// fragment has no next fragment and is left as is.
		if (CurrentFragmentIndex + 1 < Fragments.Count && CurrentTime >= Fragments[CurrentFragmentIndex].EndTime.AddSeconds(-1.0) && Fragments[CurrentFragmentIndex].EndTime != Fragments[CurrentFragmentIndex + 1].StartTime)
		{
			// Example: a fragment ends at 600 s and the next starts at 900 s. From 599 s on,
			// StartTime becomes 900 s and a restart is requested.
			base.ArchiveSubParams.StartTime = Fragments[CurrentFragmentIndex + 1].StartTime;
			SubStreamState.RestartRequested = true;
		}
	}
}
internal class ChannelCountDetectingSource : AnalogRtspStream
{
	protected override PsiaClient CreateClient()
	{
		int num = GetAnalogChannelCount();
		if (base.ConParams.ChannelNum > num)
		{
			// Channels above the analog count map to a zero-based index among dynamic channels.
			// For example, with 16 analog channels, channel 18 gives index 1.
			channelIndex = base.ConParams.ChannelNum - 1 - num;
		}
		if (base.ConParams.ChannelNum > num)
		{
			return new DynamicStreamingSource(base.ConParams);
		}
		return new PsiaClient(base.ConParams);
	}
	private int GetAnalogChannelCount()
	{
		// Takes the first dash followed by two digits in the model string, so a model like
		// "ABC-16XY" gives 16. With no match the count is 0, and every channel number above 0 goes
		// to DynamicStreamingSource.
		System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("-(?<channelsCount>\\d{2})");
		string text = CameraCommandSender.ExecuteGetRequest(new HttpRequester(), base.ConParams, "/PSIA/System/deviceInfo");
		System.Xml.Linq.XDocument xDocument = System.Xml.Linq.XDocument.Parse(text);
		System.Xml.Linq.XNamespace defaultNamespace = xDocument.Root.GetDefaultNamespace();
		// A deviceInfo without a model element makes Element return null, and reading Value then
		// throws.
		string value = xDocument.Root.Element(defaultNamespace + "model").Value;
		System.Text.RegularExpressions.Match match = regex.Match(value);
		if (match.Success)
		{
			return int.Parse(match.Groups["channelsCount"].Value);
		}
		return 0;
	}
	public ChannelCountDetectingSource(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}
}
internal class PanoramicSubStreamSource : BaseAvStreamProvider
{
	protected override string GetAreaStreamingPath()
	{
		// The cast goes through object, so PanoramicMode must really hold a
		// PanoramicModeAreaNumber or an InvalidCastException is thrown. Area 2 gives
		// "/Streaming/Channels/201".
		PanoramicModeAreaNumber panoramicModeAreaNumber = (PanoramicModeAreaNumber)(object)base.ConParams.PanoramicMode;
		string text = $"/Streaming/Channels/{panoramicModeAreaNumber.AreaNumber}01";
		return text;
	}
	protected override int GetRtspPort()
	{
		// The port is fixed at 554, whatever the connection parameters say.
		return 554;
	}
	public PanoramicSubStreamSource(ConnectionParameters conParams, SubStreamParameters subParams)
		: base(conParams, subParams)
	{
	}
}
internal class IsapiSourceBase : PsiaClient
{
	public override string PathPrefix => "/ISAPI";
	protected override string BuildMotionDetectionPath(int channel)
	{
		// For example, channel 3 gives "/ISAPI/System/Video/inputs/channels/3/motionDetection".
		return $"{PathPrefix}/System/Video/inputs/channels/{channel}/motionDetection";
	}
	public IsapiSourceBase(ConnectionParameters conParams)
		: base(conParams)
	{
	}
}
