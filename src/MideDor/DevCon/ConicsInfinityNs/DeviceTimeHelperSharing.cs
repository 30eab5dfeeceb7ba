using Gardalor.RealTimeFrameProviding;
using Basic.Device.Storage.Archive;
using Basic.Utils;

namespace MideDor.DevCon.ConicsInfinityNs
{
    /// <summary>
    /// Infinity NS series equipment time helper factory
    /// </summary>
    /// <responsibility>
    /// Provide centralized creation, sharing, and cleanup of device time helper objects
    /// </responsibility>
    internal static class DeviceTimeHelperSharing
    {
        public static DeviceTimeHelper GetDeviceTimeSharedHelper
            (ConnectionParameters conParams)
        {
            var helper =
                SharedObject<DeviceTimeHelper>.Get
                    (conParams.Address,
                     () => new DeviceTimeHelper (conParams));
            return helper;
        }

        public static void ReturnDeviceTimeSharedHelper
            (ConnectionParameters conParams)
        {
            SharedObject<DeviceTimeHelper>.Return (conParams.Address);
        }

        // *** SHARED OBJECT POOl **************************************

        private class InfinityNsSeriesDeviceTimeHelperSharedObject :
            SharedObject<DeviceTimeHelper>
        {
        }
    }
}
