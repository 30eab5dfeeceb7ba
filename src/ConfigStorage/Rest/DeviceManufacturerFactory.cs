    /*
     * Builds a sorted catalog of device manufacturers and their models for REST output. It walks
     * the registry's grouping of device ids by manufacturer and builds one model record per id.
     * Each record's capability flags, stream formats and default external ports come from queries
     * to the checker supplied at construction. Models are then sorted by name within each
     * manufacturer, and manufacturers are sorted by name. Every call builds a new list, so results
     * are never shared between callers.
     */
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Gardalor;
    using Gardalor.IpDevices.NetworkPorts;
    using ConfigStorage.Rest.Configure.Objects.DeviceManufacturers;
    namespace ConfigStorage.Rest
    {
        internal class DeviceManufacturerFactory
        {
            /// <summary>
            /// Answers every capability question asked below; it is assigned once in the
            /// constructor and never replaced.
            /// </summary>
            private readonly ArchiveSupportChecker _supportChecker;

            public DeviceManufacturerFactory(ArchiveSupportChecker supportChecker)
            {
                _supportChecker = supportChecker;
            }

            /// <summary>
            /// Returns a new list with one entry per manufacturer key of DeviceIdsByManufacturer,
            /// each holding one model per id listed under that key; both levels are sorted by name
            /// before returning.
            /// </summary>
            public List<RestDeviceManufacturer> GetDeviceManufacturers()
            {
                var list = new List<RestDeviceManufacturer>();
                // The name lookup below indexes DeviceNames with each listed id, so every id in
                // this grouping is expected to have a name entry.
                foreach (var pair in AnalystRegistry.GetInstance().DeviceIdsByManufacturer)
                {
                    var manufacturer = CreateDeviceManufacturer(pair.Key);
                    foreach (var deviceId in pair.Value)
                    {
                        // Each model costs fourteen checker calls: three stream-support flags, six
                        // other capability flags, four format lists and one descriptor query for
                        // ports. The main stream gets only a format list and no supported flag.
                        var deviceModel = new RestDeviceModel
                        {
                            Id = deviceId,
                            Name = AnalystRegistry.GetInstance().DeviceNames[deviceId],
                            AltStreamSupported = _supportChecker.IsStreamSupported(deviceId, StreamTypes.Alt),
                            SecondAltStreamSupported = _supportChecker.IsStreamSupported(deviceId, StreamTypes.SecondAlt),
                            ThirdAltStreamSupported = _supportChecker.IsStreamSupported(deviceId, StreamTypes.ThirdAlt),
                            MultiChannelServerSupported = _supportChecker.DeviceIsVideoServer(deviceId),
                            DeviceArchiveSupported = _supportChecker.ArchiveIsSupported(deviceId),
                            PtzSupported = _supportChecker.PtzIsSupported(deviceId),
                            SoundReceivingSupported = _supportChecker.SoundIsSupported(deviceId),
                            SoundTransmittingSupported = _supportChecker.OutputSoundIsSupported(deviceId),
                            IoProcessingEnabledSupported = _supportChecker.IoIsSupported(deviceId),
                            MainVideoStreamFormatsSupported = _supportChecker.GetVideoStreamFormats(deviceId, StreamTypes.Main),
                            AltVideoStreamFormatsSupported = _supportChecker.GetVideoStreamFormats(deviceId, StreamTypes.Alt),
                            SecondAltVideoStreamFormatsSupported = _supportChecker.GetVideoStreamFormats(deviceId, StreamTypes.SecondAlt),
                            ThirdAltVideoStreamFormatsSupported = _supportChecker.GetVideoStreamFormats(deviceId, StreamTypes.ThirdAlt),
                            DefaultExternalNetworkPorts = GetDefaultExternalNetworkPorts(deviceId)
                        };
                        manufacturer.DeviceModels.Add(deviceModel);
                    }
                    // Ordinal comparison sorts by character code and is case-sensitive, so "Zeta"
                    // sorts before "alpha" because 'Z' (90) is less than 'a' (97).
                    manufacturer.DeviceModels.Sort((model1, model2) => string.CompareOrdinal(model1.Name, model2.Name));
                    list.Add(manufacturer);
                }
                // Manufacturers use the same ordinal ordering as models, so the output order does
                // not depend on the culture settings of the host.
                list.Sort((manufacturer1, manufacturer2) => string.CompareOrdinal(manufacturer1.Name, manufacturer2.Name));
                return list;
            }

            /// <summary>
            /// Starts the model list empty, so the caller can add models without a null check.
            /// </summary>
            private RestDeviceManufacturer CreateDeviceManufacturer(string name)
            {
                return new RestDeviceManufacturer
                {
                    Name = name,
                    DeviceModels = new List<RestDeviceModel>()
                };
            }

            /// <summary>
            /// Maps each descriptor to its default port, keeping descriptor order and any
            /// duplicates; descriptors with defaults 80 and 554 give [80, 554]. A null descriptor
            /// list yields an empty list, so the result is never null.
            /// </summary>
            private List<int> GetDefaultExternalNetworkPorts(Guid deviceId)
            {
                List<int> list = new List<int>();
                List<ExternalNetworkPortDescriptor> portDescriptors = _supportChecker.GetExternalNetworkPortDescriptors(deviceId);
                if (portDescriptors == null)
                {
                    return list;
                }
                list = portDescriptors.Select(portDescriptor => portDescriptor.DefaultPortValue).ToList();
                return list;
            }
        }
    }
