/*
 * Builds the controller that drives a device's digital outputs.
 */
using Gardalor.IpDevices.IO;


public interface IDigitalOutputsControllerFactory
{
  Gardalor.IpDevices.IO.IDigitalOutputsController CreateDigitalOutputsController();
}
