/*
 * Adapts a RelayOutputCamera to the digital outputs controller: reinitialization reloads the
 * device I/O, and setting an output forwards the channel number and new state to the relay client.
 */
using Gardalor.RealTimeFrameProviding;

class DigitalOutputsAdapter2 : DigitalOutputsControllerBase
{
    private readonly RelayOutputCamera _digitalOutputsClient;

    public DigitalOutputsAdapter2(ConnectionParameters conParams, RelayOutputCamera digitalOutputsClient = null)
        : base(conParams)
    {
        _digitalOutputsClient = digitalOutputsClient ?? new RelayOutputCamera(conParams);
    }

    public override void Reinitialization()
    {
        _digitalOutputsClient.LoadDeviceIo();
    }
    
    public override void SetOutput(int iChannelNr, int newState)
    {
        _digitalOutputsClient.SetRelayState(iChannelNr,newState);
    }
}
