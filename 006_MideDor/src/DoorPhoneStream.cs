/*
 * Live ONVIF stream for a door phone that also exposes a digital outputs controller. OpenStream
 * creates a DoorPhoneController and an outputs controller sharing it, then subscribes to call and
 * door events; PlaybackLoop polls the controller every 500 ms, which is where those events can be
 * raised. Call start and end drive input 0 high and low, a door-open request pulses the door
 * output, and ClearSources unsubscribes and forces input 0 low.
 */
using Gardalor.IpDevices;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;
// The stream gives the service its outputs as the built streams do.
using IDigitalOutputsProvider = IDigitalOutputsControllerFactory;

public class DoorPhoneStream : OnvifLiveStream, IDigitalOutputsProvider
{
    private DoorPhoneController doorPhoneController;
    private NetworkDigitalOutputsController digitalOutputsController;

    public DoorPhoneStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    /// <summary>
    /// Returns null until OpenStream has run, and a new controller instance after each later
    /// OpenStream.
    /// </summary>
    public IDigitalOutputsController CreateDigitalOutputsController()
    {
        return digitalOutputsController;
    }

    protected override bool OpenStream(System.Threading.CancellationToken cancellationToken)
    {
        doorPhoneController = new DoorPhoneController();
        digitalOutputsController = new NetworkDigitalOutputsController(ConParams, doorPhoneController);

        doorPhoneController.AddCallStartedHandler(OnCallStarted);
        doorPhoneController.AddCallEndedHandler(OnCallEnded);
        doorPhoneController.AddDoorOpenHandler(OnDoorOpenRequested);

        return base.OpenStream(cancellationToken);
    }

    protected override void ClearSources()
    {
        // Relies on OpenStream having created doorPhoneController.
        doorPhoneController.RemoveCallStartedHandler(OnCallStarted);
        doorPhoneController.RemoveCallEndedHandler(OnCallEnded);
        doorPhoneController.RemoveDoorOpenHandler(OnDoorOpenRequested);

        // Called directly after unsubscribing so input 0 is left low even if a call was in
        // progress.
        OnCallEnded();

        base.ClearSources();
    }

    protected override void OnResolutionChanged(int width, int height)
    {
        var isFirstChange = (height == 1);
        if (isFirstChange)
        {
            doorPhoneController.Reset();
        }

        base.OnResolutionChanged(width, height);
    }

    protected override void PlaybackLoop(System.Threading.CancellationToken cancellationToken)
    {
        // Runs until cancellation or a failed connection; each pass sleeps first, so the first
        // poll comes 500 ms after start.
        while (!cancellationToken.IsCancellationRequested && !HasConnectionFailed())
        {
            System.Threading.Thread.Sleep(500);
            doorPhoneController.Poll();
        }
    }

    private void OnCallStarted()
    {
        OnInputSignalLevelChanged(0, 1);
    }

    private void OnCallEnded()
    {
        OnInputSignalLevelChanged(0, 0);
    }

    private void OnDoorOpenRequested()
    {
        digitalOutputsController.PulseOutput();
    }
}
