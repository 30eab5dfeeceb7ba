/*
 * Relay output camera whose bistable relay configuration step is overridden to do nothing.
 */
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

internal class DoorPhoneSignalSource : RelayOutputCamera
{
    public DoorPhoneSignalSource(ConnectionParameters conParams)
        : base(conParams)
    {
    }

    protected override void ConfigureBistableRelays()
    {
    }
}
