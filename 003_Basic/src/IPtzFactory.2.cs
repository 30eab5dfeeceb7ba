/*
 * Factory that creates an IPtzController.
 */
using Gardalor.IpDevices.PTZ;

public interface IPtzFactory
{
    IPtzController CreatePtzController();
}
