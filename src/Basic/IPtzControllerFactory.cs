/*
 * Factory that creates an IPtzController.
 */
using Gardalor.IpDevices.PTZ;

namespace Basic
{
    public interface IPtzControllerFactory
    {
        IPtzController CreatePtzController();
    }
}
