/*
 * Factory that creates a PTZ controller.
 */
using Gardalor.IpDevices.PTZ;

public interface IPtzFactory
{
    IPtzController CreatePtzController();
}
