/// <summary>
/// Single method that creates an IDigitalOutputsController.
/// </summary>
public interface IDigitalOutputsFactory
{
    Gardalor.IpDevices.IO.IDigitalOutputsController CreateDigitalOutputsController();
}
