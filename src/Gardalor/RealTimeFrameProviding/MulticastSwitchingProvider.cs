/*
 * Switches one sub-stream between a multicast source and a unicast FrameReceiver, starting on
 * multicast. Every received frame or failed connect runs a check, but the check acts at most once
 * per 10-second window. It falls back to unicast when multicast has stopped delivering, and
 * returns to multicast when a probe of the group finds data. Initialize must be called before the
 * first connect so the multicast source has its ports.
 */
namespace Gardalor.RealTimeFrameProviding
{
	using Gardalor;
	using Gardalor.Config;
	using Gardalor.Util;

	public class MulticastSwitchingProvider : StreamSourceSwitcherBase
	{
		private readonly IFrameSource _multicastSource;

		private readonly IFrameSource _unicastSource;

		private readonly IMcLogger _logger;

		/// <summary>
		/// Restarted each time it expires, so there is at most one switch decision per 10 seconds.
		/// </summary>
		private readonly OperationTimeout _switchCheckTimeout = new OperationTimeout(10000);

		public MulticastSwitchingProvider(ConnectionParameters conParams, SubStreamParameters subParams)
			: base(conParams, subParams)
		{
			_logger = ErrorReporter.GetLogger("MulticastAnalytics");
			_multicastSource = new MulticastConnection(conParams, subParams);
			_unicastSource = new FrameReceiver(conParams, subParams);
			SetPendingSource(_multicastSource);
		}

		/// <summary>
		/// The cast depends on the constructor having stored a MulticastConnection in
		/// _multicastSource.
		/// </summary>
		internal void Initialize(IGeneralConfigParamsReader generalConfigParams, IMultiServerConfigReader multiServerConfigReader)
		{
			int multicastPort = generalConfigParams.MulticastPort;
			int multicastAltPort = generalConfigParams.MulticastAltPort;
			((MulticastConnection)_multicastSource).Initialize(multicastPort, multicastAltPort, multiServerConfigReader);
		}

		protected override void OnFrameReceived(IFrameSource b)
		{
			CheckSwitch(b);
		}

		protected override void OnConnectFailed(IFrameSource b)
		{
			CheckSwitch(b);
		}

		/// <summary>
		/// While unicast is active, HasNextFrame probes the multicast group on the calling thread,
		/// with a blocking receive of up to the 2000 ms socket timeout.
		/// </summary>
		private void CheckSwitch(IFrameSource b)
		{
			bool isUnicast = b == _unicastSource;
			if (_switchCheckTimeout.IsExpired())
			{
				_switchCheckTimeout.Restart();
				if (!isUnicast && !_multicastSource.CanContinue())
				{
					SetPendingSource(_unicastSource);
					OnNewRawEvent(new SwitchToUnicastEvent());
					_logger.LogInfo("Переключение на unicast стратегию.");
				}
				else if (isUnicast && _multicastSource.HasNextFrame())
				{
					SetPendingSource(_multicastSource);
					OnNewRawEvent(new SwitchToMulticastEvent());
					_logger.LogInfo("Переключение на multicast стратегию.");
				}
			}
		}
	}
}
