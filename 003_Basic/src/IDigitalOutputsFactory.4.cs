/*
 * Creates a controller for a device's digital outputs.
 */
using Gardalor.IpDevices.IO;

public interface IDigitalOutputsFactory
{
    IDigitalOutputsController CreateDigitalOutputsController();
}
