/*
 * Wraps a multicast and a unicast frame source and moves between them, starting on multicast. The
 * base class calls OnSourceUsed after each receive attempt and OnSourceFailed after each failed
 * connect, and both lead into TrySwitchSource. That method acts at most once per timer period: it
 * drops to unicast when multicast reports no data, and returns to multicast once the group can be
 * joined again.
 */
using System.Net.Sockets;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;

public class AutoSwitchingFrameSource : SourceSwitchingStreamBase
{
	private readonly IFrameSource _multicastSource;

	private readonly IFrameSource _unicastSource;

	private readonly Gardalor.IMcLogger _logger;

	private readonly ExpiryTimer _switchTimer = new ExpiryTimer(10000);

	public AutoSwitchingFrameSource(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
		: base(conParams, subParams)
	{
		_logger = ErrorLogger.GetLogger("MulticastAnalytics");
		_multicastSource = new MulticastFrameSource(conParams, subParams);
		_unicastSource = new UnicastFrameSource(conParams, subParams);
		SwitchTo(_multicastSource);
	}

	protected override void OnSourceUsed(IFrameSource source)
	{
		TrySwitchSource(source);
	}

	protected override void OnSourceFailed(IFrameSource source)
	{
		TrySwitchSource(source);
	}

	private void TrySwitchSource(IFrameSource source)
	{
		bool flag = source == _unicastSource;

		if (!_switchTimer.IsExpired())
		{
			return;
		}

		// Restarting before either branch means a check that decides to stay put still blocks the
		// next check for a full period.
		_switchTimer.Restart();
		if (!flag && !_multicastSource.IsDataAvailable())
		{
			SwitchTo(_unicastSource);
			base.OnNewRawEvent(new SwitchToUnicastEvent());
			_logger.LogInfo("Переключение на unicast стратегию.");
			return;
		}

		// EnsureConnected runs a full probe of the group; only a successful probe queues the
		// switch back.
		if (flag && _multicastSource.EnsureConnected())
		{
			SwitchTo(_multicastSource);
			base.OnNewRawEvent(new SwitchToMulticastEvent());
			_logger.LogInfo("Переключение на multicast стратегию.");
			return;
		}
	}
}
