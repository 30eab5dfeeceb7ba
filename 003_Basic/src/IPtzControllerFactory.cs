/*
 * Builds the controller for a device's pan, tilt and zoom.
 */
using Gardalor.IpDevices.PTZ;


public interface IPtzControllerFactory
{
  Gardalor.IpDevices.PTZ.IPtzController CreatePtzController();
}
