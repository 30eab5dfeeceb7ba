/*
 * Specializes FrameProviderBase5 by supplying its control client from ControlClientFactory and by
 * keeping a connected flag that Start sets after the base start and Stop clears after the base
 * stop.
 */
using Gardalor.RealTimeFrameProviding;

internal class FrameProvider : FrameProviderBase5
{
    private bool _isConnected;

    public FrameProvider(ConnectionParameters conParams) : base(conParams)
    {
    }

    public bool IsConnected
    {
        get { return _isConnected; }
        private set { _isConnected = value; }
    }

    public override void Start()
    {
        base.Start();
        // The flag is set only after base.Start returns, so an exception there leaves it
        // unchanged.
        IsConnected = true;
    }

    public override void Stop()
    {
        base.Stop();
        IsConnected = false;
    }

    protected override ControlClient CreateControlClient(ConnectionParameters conParams)
    {
        return ControlClientFactory.Create(conParams);
    }
}
