/*
 * Keeps one shared device per stream key: the first GetDevice call for a key creates it with the
 * parameterless constructor, and later calls return the same object. Each TDevice gets its own
 * static dictionary, and the lock makes lookup and add atomic.
 */
using System.Collections.Generic;

namespace Basic.Device.MultiChanneling
{
    public static class MultiChannelDeviceManager<TDevice>
        where TDevice : MultiChannelDevice, new()
    {
        private static readonly Dictionary<StreamKey, TDevice> DeviceDitctionary =
            new Dictionary<StreamKey, TDevice> ();

        public static TDevice GetDevice(StreamKey ssKey)
        {
            lock (DeviceDitctionary)
            {
                TDevice dev;
                if (!DeviceDitctionary.TryGetValue(ssKey, out dev))
                {
                    dev = new TDevice();
                    DeviceDitctionary.Add(ssKey, dev);
                }
                return dev;
            }
        }
    }
}
