using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The load other decoders put on one video card (BalanceScheduler): each estimator reports its own balancer's load
/// (megapixels per second and GPU channels) and gets back what the other estimators of the same card report, the use
/// its balancer must leave room for.
/// </summary>
internal class LoadEstimator
{
    private static readonly Dictionary<Guid, Dictionary<LoadEstimator, KeyValuePair<double, int>>> Loads =
        new Dictionary<Guid, Dictionary<LoadEstimator, KeyValuePair<double, int>>>();

    private readonly Guid _deviceId;

    public LoadEstimator(Guid deviceId)
    {
        _deviceId = deviceId;
    }

    public void Estimate(double megapixels, int channels, out double usedMegapixels, out int usedChannels)
    {
        lock (Loads)
        {
            Dictionary<LoadEstimator, KeyValuePair<double, int>> device;
            if (!Loads.TryGetValue(_deviceId, out device))
                Loads[_deviceId] = device = new Dictionary<LoadEstimator, KeyValuePair<double, int>>();
            device[this] = new KeyValuePair<double, int>(megapixels, channels);
            var others = device.Where(load => load.Key != this).Select(load => load.Value).ToList();
            usedMegapixels = others.Sum(load => load.Key);
            usedChannels = others.Sum(load => load.Value);
        }
    }
}
