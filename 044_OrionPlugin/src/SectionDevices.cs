/*
 * Immutable holder that pairs one section with its device items, already split by type into loops,
 * readers and relays. The lists are stored as passed in, not copied.
 */
using System.Collections.Generic;
using Gardalor;
using OrionPlugin.Settings;
using OrionWsdlService;

class SectionDevices
{
    public SectionDevices(TSection section, List<TDeviceItem> deviceLoops, List<TDeviceItem> deviceReaders, List<TDeviceItem> deviceRelays)
    {
        Section = section;
        DeviceLoops = deviceLoops;
        DeviceReaders = deviceReaders;
        DeviceRelays = deviceRelays;
    }

    public TSection Section { get; }

    public List<TDeviceItem> DeviceReaders { get; }

    public List<TDeviceItem> DeviceLoops { get; }

    public List<TDeviceItem> DeviceRelays { get; }
}
