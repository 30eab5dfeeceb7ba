/*
 * Digital outputs adapter over a DoorPhoneSignalSource that lets the DoorPhoneController claim
 * output indexes and can pulse the door output.
 */
using Gardalor.IpDevices;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;

internal class NetworkDigitalOutputsController : DigitalOutputsAdapter2
{
    private const int DoorOutputIndex = 0;
    private readonly DoorPhoneController doorPhoneController;

    public NetworkDigitalOutputsController(ConnectionParameters conParams, DoorPhoneController doorPhoneController)
        : base(conParams, new DoorPhoneSignalSource(conParams))
    {
        this.doorPhoneController = doorPhoneController;
    }

    public override void SetOutput(int outputIndex, int state)
    {
        // Indexes the door phone controller handles are dropped here without reaching the base.
        if (doorPhoneController.HandlesOutput(outputIndex))
        {
            return;
        }

        base.SetOutput(outputIndex, state);
    }

    public void PulseOutput()
    {
        // Calls base directly, skipping the HandlesOutput check, and sets 1 then 0 with no pause
        // between.
        base.SetOutput(DoorOutputIndex, 1);
        base.SetOutput(DoorOutputIndex, 0);
    }
}
