/*
 * Factory that creates an IDigitalOutputsController.
 */
using Gardalor.IpDevices.IO;

namespace Basic
{
    public interface IDigitalOutputsFactory
    {
        IDigitalOutputsController CreateDigitalOutputsController();
    }
}
