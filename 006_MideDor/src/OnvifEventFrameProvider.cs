using Gardalor.RealTimeFrameProviding;



public class OnvifEventFrameProvider : DigitalOutputsBase
{

    private readonly RelayController _relayController;


    public OnvifEventFrameProvider(ConnectionParameters conParams)
        : base(conParams)
    {
        _relayController = new RelayController(conParams);
    }


    public override void InitializeOutputs()
    {
        // Configures the relays as bistable before any state is set through NotifyMotion.
        _relayController.ConfigureBistableRelays();
    }

    public override void NotifyMotion(int output, int state)
    {
        _relayController.SetRelayState(output, state);
    }

}
