/*
 * Groups one Orion section with the loop, reader and relay device items that belong to it, stored
 * as they were passed in.
 */
using OrionWsdlService;
using System.Collections.Generic;

namespace OrionPlugin
{
    internal class SectionEntities
    {
        /// <summary>
        /// The lists are kept by reference, so later changes made by the caller show through the
        /// properties.
        /// </summary>
        public SectionEntities(TSection section, List<TDeviceItem> deviceLoops, List<TDeviceItem> deviceReaders, List<TDeviceItem> deviceRelays)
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
}
