/// <summary>
/// Single method that creates an IPtzController.
/// </summary>
public interface IPtzControllerFactory
{
    Gardalor.IpDevices.PTZ.IPtzController CreatePtzController();
}
