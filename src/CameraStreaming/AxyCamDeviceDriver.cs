/*
 * Registers two camera models with the device host. The static constructor fills the shared name
 * table and passes each name to DeviceRegistry2. Initialize then registers the first series
 * through ModelRegistrar, and the second through an explicit descriptor with a stream factory plus
 * a channel registration. Both paths look names up in the table by model id, and the runtime runs
 * the static constructor before any of them.
 */
namespace CameraStreaming
{
    using System;
    using System.Collections.Generic;
    using DeviceEvents;
    using Gardalor.Config;
    using Gardalor.IpDevices;
    using Gardalor.IpDevices.NetworkPorts;
    using Gardalor.IpDevices.Registration;
    using Gardalor.RealTimeFrameProviding;
    using System.Net.Sockets;
    using StreamHelpers;
  
    public class AxyCamDeviceDriver : DeviceDriverBase
    {
        /// <summary>
        /// The control-port capability listed for the second series next to the common HTTP port;
        /// DefaultPorts.ControlPort is passed for both port values.
        /// </summary>
        private static readonly DeviceCapability ControlPortCapability;

        /// <summary>
        /// Maps model id to display name; both register methods read it through the indexer, so an
        /// id missing from it throws KeyNotFoundException there.
        /// </summary>
        public static Dictionary<Guid, string> ModelNames;

        static AxyCamDeviceDriver()
        {
            ControlPortCapability = new DeviceCapability(DefaultPorts.ControlPort, DefaultPorts.ControlPort, "OmnyControlPortName", "OmnyControlPortComment", NetworkPortType.Control, ProtocolType.Tcp);
            ModelNames = new Dictionary<Guid, string>();
            ModelNames.Add(new Guid("3295B695-2D85-497C-AAE0-C6B61A90D662"), "AD-Series");
            ModelNames.Add(new Guid("695240F5-70C0-46CB-8176-3FA49B21B242"), "ATN-Series");
            foreach (var modelId in ModelNames.Keys)
            {
                DeviceRegistry2.RegisterModelName(modelId, ModelNames[modelId]);
            }
        }

        public Guid DriverId => new Guid("D39E0594-B487-4F7E-9B32-132CFA7CA828");

        public string Name => "AxyCam";

        public string Manufacturer => "Macroscop";

        public void Initialize(DeviceHost host)
        {
            this.RegisterAdSeries(host);
            this.RegisterAtnSeries(host);
        }

        private void RegisterAdSeries(DeviceHost host)
        {
            var id = new Guid("3295B695-2D85-497C-AAE0-C6B61A90D662");
            // The first series is registered with its table name, the vendor string and an empty
            // last argument.
            ModelRegistrar.Register(host, id, ModelNames[id], "AxyCam", string.Empty);
        }

        private void RegisterAtnSeries(DeviceHost host)
        {
            var registrationInfo = new DeviceDescriptor
            {
                ModelId = new Guid("695240F5-70C0-46CB-8176-3FA49B21B242"),
                ModelName = ModelNames[new Guid("695240F5-70C0-46CB-8176-3FA49B21B242")],
                Vendor = "AxyCam",
                Capabilities = (DevType_Capabilities)73733L,
                NetworkPorts = new List<DeviceCapability> { CommonCapabilities.HttpPort, ControlPortCapability },
                CreateStream = (ConnectionParameters conParam, SubStreamParameters[] subParams) =>
                {
                    // Every stream this factory creates maps the archive type to the archive
                    // handler and the main stream to the live handler.
                    var res = new ConfiguredStream(conParam, subParams);
                    res.StreamHandlers[ChannelStreamTypes.ARCHIVE] = typeof(AxyCamArchiveStreamHandler);
                    res.StreamHandlers[ChannelStreamTypes.MAIN_STREAM] = typeof(AxyCamLiveStreamHandler);

                    // The dual stream gets the live handler only when exactly two sub-stream
                    // parameter sets arrive; with one set, only main and archive are mapped.
                    if (subParams.Length == 2) res.StreamHandlers[ChannelStreamTypes.DUALSTREAM] = typeof(AxyCamLiveStreamHandler);

                    return res;
                }
            };
            host.RegisterDevice(registrationInfo);

            // The channel registration for the same model id declares H.265 video over RTSP via
            // TCP, with main and dual streams supported.
            var registrationNewStream1 = new ChannelRegistration
            {
                ModelId = new Guid("695240F5-70C0-46CB-8176-3FA49B21B242"),
                VideoFormat = VideoStreamFormats.VSF_H265,
                ConnectionType = NetworkConnectionTypes.RTSPoverTCP
            };
            registrationNewStream1.StreamInfo.SupportedStreams = ChannelStreamTypes.MAIN_STREAM | ChannelStreamTypes.DUALSTREAM;

            host.RegisterChannel(registrationNewStream1);
        }
    }
}
