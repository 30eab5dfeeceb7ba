using Gardalor.RealTimeFrameProviding;



public class OnvifEventFrameProvider : DigitalOutputsControllerBase
{

    private readonly RelayController _relayController;


    public OnvifEventFrameProvider(ConnectionParameters conParams)
        : base(conParams)
    {
        _relayController = new RelayController(conParams);
    }


    public override void Reinitialization()
    {
        // Configures the relays as bistable before any state is set through SetOutput.
        _relayController.ConfigureBistableRelays();
    }

    public override void SetOutput(int output, int state)
    {
        _relayController.SetRelayState(output, state);
    }

}
