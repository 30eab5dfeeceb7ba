/*
 * Keeps the registered push devices in one in-memory list, loaded at construction through
 * MobilePushSettingsStorage, and writes the whole list back after each add or remove. Devices
 * match by token, compared case-insensitively with the invariant culture. One lock guards the
 * list, and reads hand out copies.
 */
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.MobilePush;

public class MobileDeviceStorage : IMobilePushDeviceRegistry, IService
{
    private readonly List<MobilePushDeviceInfo> _tokenSet;
    private readonly MobilePushSettingsStorage _settingsStorage = new MobilePushSettingsStorage();
    private readonly object _lockObject = new object();

    public MobileDeviceStorage()
    {
        lock (_lockObject)
        {
            _tokenSet = _settingsStorage.LoadTokens();
        }
    }

    public IEnumerable<MobilePushDeviceInfo> Devices
    {
        get
        {
            lock (_lockObject)
            {
                // ToList hands out a copy, so callers can enumerate while devices are added or
                // removed.
                return _tokenSet.ToList();
            }
        }
    }

    IEnumerable<MobilePushDeviceInfo> IMobilePushDeviceRegistry.MobilePushDevices => Devices;

    bool IMobilePushDeviceRegistry.IsDeviceRegistered(MobilePushDeviceInfo device) => Contains(device);

    public bool Contains(MobilePushDeviceInfo device)
    {
        lock (_lockObject)
        {
            return _tokenSet.Exists(a => string.Equals(a.Token, device.Token, System.StringComparison.InvariantCultureIgnoreCase));
        }
    }

    public bool AddDevice(MobilePushDeviceInfo device)
    {
        if (Contains(device))
        {
            lock (_lockObject)
            {
                // Any entry with the same token is replaced by the new one, so re-adding a device
                // updates its stored data; the method returns the save result.
                _tokenSet.RemoveAll(a => string.Equals(a.Token, device.Token, System.StringComparison.InvariantCultureIgnoreCase));
                _tokenSet.Add(device);

                // The shared list itself is passed, so devices that SaveTokens merges back from
                // the file end up in it too; a failed save leaves the change in memory and returns
                // false.
                return _settingsStorage.SaveTokens(_tokenSet);
            }
        }
        else
        {
            lock (_lockObject)
            {
                _tokenSet.RemoveAll(a => string.Equals(a.Token, device.Token, System.StringComparison.InvariantCultureIgnoreCase));
                _tokenSet.Add(device);

                return _settingsStorage.SaveTokens(_tokenSet);
            }
        }
    }

    public bool RemoveDevice(MobilePushDeviceInfo device)
    {
        // An unknown device counts as removed, and nothing is written.
        if (!Contains(device))
            return true;

        lock (_lockObject)
        {
            _tokenSet.RemoveAll(a => string.Equals(a.Token, device.Token, System.StringComparison.InvariantCultureIgnoreCase));

            return _settingsStorage.SaveTokens(_tokenSet);
        }
    }
}
