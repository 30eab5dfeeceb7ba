/*
 * Keeps the registered mobile push devices in memory, loaded once from PushSettingsStorage at
 * construction, and writes the whole list back after every change. All list access is guarded by
 * one lock object. Devices are identified by token compared case-insensitively, so registering a
 * known token replaces its entry instead of adding a duplicate. Readers get a copy of the list
 * rather than the live one.
 */
using Gardalor;
using Gardalor.MobilePush;
using System;
using System.Collections.Generic;
using System.Linq;

public class MobilePushDeviceRegistry : IService, IDeviceRegistry
{
    /// <summary>
    /// The in-memory list is the working copy; the file is only rewritten from it and never re-read
    /// after construction.
    /// </summary>
    private readonly List<MobilePushDeviceInfo> _devices;
    private readonly PushSettingsStorage _settings = new PushSettingsStorage();
    private readonly object _lockObj = new object();

    public MobilePushDeviceRegistry()
    {
        lock (_lockObj)
        {
            _devices = _settings.LoadDevices();
        }
    }
    
    public IEnumerable<MobilePushDeviceInfo> Devices
    {
        get
        {
            lock (_lockObj)
            {
                // ToList returns a snapshot, so callers can enumerate it while other threads
                // register or remove devices.
                return _devices.ToList();
            }
        }
    }

    public bool Contains(MobilePushDeviceInfo device)
    {
        lock (_lockObj)
        {
            return _devices.Exists(a => string.Equals(a.Token, device.Token, StringComparison.InvariantCultureIgnoreCase));
        }
    }

    public bool RegisterDevice(MobilePushDeviceInfo device)
    {
        lock (_lockObj)
        {
            // The outer lock is held across Contains and the update, so the list cannot change
            // in between.
            if (Contains(device))
            {
                // Monitor locks are re-entrant, so taking _lockObj again on the same thread does
                // not block.
                lock (_lockObj)
                {
                    // This match ignores case like Contains, so an existing token is replaced.
                    if (_devices.RemoveAll(a => string.Equals(a.Token, device.Token, StringComparison.InvariantCultureIgnoreCase)) > 0)
                    {
                        _devices.Add(device);
                    }
                    // The result reports only whether saving succeeded; the in-memory list keeps
                    // the change even when the save fails.
                    return _settings.SaveDevices(_devices);
                }
            }
            // Reached only when no device with this token exists, so the device is appended as a
            // new entry.
            lock (_lockObj)
            {
                _devices.Add(device);
                return _settings.SaveDevices(_devices);
            }
        }
    }
    
    public bool Remove(MobilePushDeviceInfo device)
    {
        // Removing an unknown token counts as success and skips writing the file.
        if (!Contains(device))
        {
            return true;
        }
        lock (_lockObj)
        {
            _devices.RemoveAll(a => string.Equals(a.Token, device.Token, StringComparison.InvariantCultureIgnoreCase));
            return _settings.SaveDevices(_devices);
        }
    }
}
