/*
 * Chooses between a multicast and a unicast connection for one sub-stream, starting on multicast.
 * Both base-class hooks route into one throttled decision. It falls back to unicast when multicast
 * is not connected, returns to multicast when a probe shows multicast accepts frames, and raises
 * an event for each switch.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.Config.CameraStreams;
using Gardalor.RealTimeFrameProviding;

public class SwitchingMulticastReceiver : SwitchableSubStreamBase
{
    private readonly IConnectionStrategy _multicastConnection;
    private readonly IConnectionStrategy _unicastConnection;
    private readonly IMcLogger _mcLogger;
    /// <summary>
    /// Allows at most one switch decision per 0x2710 (10,000) interval of this gate.
    /// </summary>
    private readonly ThrottleGate _timeWatcher = new ThrottleGate(0x2710);

    public SwitchingMulticastReceiver(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
        this._mcLogger = ErrorLogger.CreateMcLogger("MulticastAnalytics");
        this._multicastConnection = new MulticastReceiver(conParams, subParams);
        this._unicastConnection = new UnicastConnectionStrategy(conParams, subParams);
        this.PerformSwitchToConnectionStrategy(this._multicastConnection);
    }

    /// <summary>
    /// Must run before the multicast receiver is opened; the cast depends on _multicastConnection
    /// always being the MulticastReceiver created in the constructor.
    /// </summary>
    internal void Initialize(IMultiServerConfigReader multiServerConfigReader, ICameraStreamSettingsProvider cameraStreamSettingsProvider)
    {
        ((MulticastReceiver) this._multicastConnection).Initialize(multiServerConfigReader, cameraStreamSettingsProvider);
    }

    protected override void PrepareSubStream(IConnectionStrategy newStrategy)
    {
        this.SwitchStrategiesAndSendEvent(newStrategy);
    }

    protected override void DisposeSubStream(IConnectionStrategy newStrategy)
    {
        this.SwitchStrategiesAndSendEvent(newStrategy);
    }

    private void SwitchStrategiesAndSendEvent(IConnectionStrategy newStrategy)
    {
        // True when the base class proposes the unicast strategy, the only case in which a return
        // to multicast is considered.
        bool needLogResultStatusInfo = newStrategy == this._unicastConnection;
        // If the interval has not elapsed, this call switches nothing.
        if (this._timeWatcher.HasTimedOut())
        {
            this._timeWatcher.Start();
            // Example: the proposal is multicast, unicast is not suppressed, and the multicast
            // receiver reports not connected, so the stream moves to unicast. With unicast
            // suppressed it stays on multicast.
            if (!base.ConParams.IsUnicastSuppressed && !needLogResultStatusInfo && !this._multicastConnection.IsConnected())
            {
                this.PerformSwitchToConnectionStrategy(this._unicastConnection);
                base.OnNewRawEvent(new SwitchToUnicastEvent());
                this._mcLogger.LogInfo("Переключение на unicast стратегию.");
            }
            else if (needLogResultStatusInfo && this._multicastConnection.AcceptsFrames())
            {
                // AcceptsFrames may open and close a probe socket, so reaching this switch can
                // take up to the probe's receive timeout.
                this.PerformSwitchToConnectionStrategy(this._multicastConnection);
                base.OnNewRawEvent(new SwitchToMulticastEvent());
                this._mcLogger.LogInfo("Переключение на multicast стратегию.");
            }
        }
    }
}
