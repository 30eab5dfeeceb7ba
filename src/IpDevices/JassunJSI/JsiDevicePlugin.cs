/*
 * Registers one camera model with the host. The static constructor records the model GUID and
 * name, and Initialize wires the host logger, then builds the device-type registration. That
 * registration supplies several parts: a discovery kit that matches devices by brand and model
 * text with default credentials, an HTTP external port, a factory that builds a GenericCamera
 * mapping stream slots to StreamProvider, and two media stream entries for MJPEG and H.264 over
 * TCP. RegisterDevTypes reads the model name from the shared dictionary by the same GUID the
 * static constructor added.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Basic.Device.Discovery.Verificators.RegularExpression;

using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

namespace IpDevices.JassunJSI
{
    public class JsiDevicePlugin : IPlugin
    {
        public const string DeviceTypeGuidText = "9E66BE22-586B-4B30-A478-C5C66823A30A";

        public const string BrandName = "Jassun";

        /// <summary>
        /// Maps model GUID to display model name. It is filled once in the static constructor,
        /// which runs before any member of the class is used, so the lookup in RegisterDevTypes
        /// finds the key added there.
        /// </summary>
        public static Dictionary<Guid, string> _ModelsDictionary;
                
        /// <summary>
        /// Each dictionary entry is also registered with DeviceTypeRegistry, so adding a model to
        /// the dictionary registers it with no further code.
        /// </summary>
        static JsiDevicePlugin()
        {
            _ModelsDictionary = new Dictionary<Guid, string>();
            _ModelsDictionary.Add(new Guid(DeviceTypeGuidText), "JSI-C,D,DV,DPV,XV-200,300IR");
                              
            foreach (Guid model_guid in _ModelsDictionary.Keys)
            {
                DeviceTypeRegistry.RegisterModel(model_guid, _ModelsDictionary[model_guid]);
            }
        }

        public Guid Id
        {
            // Builds the same GUID on every call, so the plugin identity stays stable.
            get { return new Guid("7CDB087E-4F55-4237-9E8F-9B0C3109982F"); }
        }

        public string Name
        {
            get { return BrandName; }
        }

        public string ProducerName
        {
            get { return "LtvGorizont"; }
        }

        public void Initialize(IPluginHost host)
        {
            Logger.Real = host.GetCamerasLogManager();
            RegisterDevTypes(host);      
        }

        private void RegisterDevTypes(IPluginHost host)
        {           
            #region Register all dev types of LTV Gorizont manufacturer

            // Register Jassun devices.
            DevType_RegInfo regInfo = new DevType_RegInfo();

            // The kit is built anew each time the delegate runs. The brand pattern is
            // case-insensitive. The model pattern needs "JSI", optional spaces, a dash and at
            // least one more character, so "JSI-C" or "jsi -200" match but "JSI" alone does not.
            regInfo.GetDiscoveryKit = delegate
                    {
                        return new DeviceDiscoveryKit(
                            new Regex(BrandName, RegexOptions.IgnoreCase),
                            new Regex(@"JSI\s*-.+", RegexOptions.IgnoreCase),
                            new NetworkCredential("admin", "admin"),
                            RegexVerificationFlags.None);
                    };

            regInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
            // Looks up the dictionary filled by the static constructor; the key must equal
            // DeviceTypeGuidText or this throws KeyNotFoundException.
            regInfo.DevTypeModelName = _ModelsDictionary[regInfo.DeviceTypeGuid];
            regInfo.DevTypeBrandName = JsiDevicePlugin.BrandName;
            // Bitmask of capabilities: video-only streaming, compression support and an external
            // network port.
            regInfo.Capabilities = DevType_Capabilities.DeviceStreamingIsVideoOnly
                                 | DevType_Capabilities.CompressionIsSupported
                                 | DevType_Capabilities.HasExternalNetworkPort;

            // Register the Network port input.
            List<ExternalNetworkPortDescriptor> ports = new List<ExternalNetworkPortDescriptor>()
            {
                CommonNetworkPorts.Http
            };
            // HTTP is the only external port offered for this device type.
            regInfo.ExternalNetworkPortDescriptors = ports;

            // Register a function to generate a camera.
            regInfo.GetCameraService = delegate(ConnectionParameters conParam,
                                                SubStreamParameters[] subParams)
                  {
                      GenericCamera camera = new GenericCamera(conParam, subParams);

                      camera.ProviderTypes[ChannelStreamTypes.ExternalNetworkPortMainStream] =
                          typeof(StreamProvider);

                      camera.ProviderTypes[ChannelStreamTypes.ExternalNetworkPortSubStream] =
                          typeof(StreamProvider);

                      // The two external-port slots always get StreamProvider. The direct main and
                      // second sub stream slots are mapped only when exactly two sub-stream
                      // parameter sets arrive, so one set leaves only the external-port slots
                      // filled.
                      if (subParams.Length == 2)
                      {
                          camera.ProviderTypes[ChannelStreamTypes.MainStream] =
                              typeof(StreamProvider);
                          camera.ProviderTypes[ChannelStreamTypes.SubStream2] =
                              typeof(StreamProvider);
                      }

                      return camera;
                  };

            // No device-parameter hook is supplied for this type.
            regInfo.SetDeviceParameters = null;
            host.RegisterDevType(regInfo);

            #region Stream registration for Jassun devices.

            {
                // Both media stream entries use the same device GUID, TCP connection type and
                // stream slots; they differ only in format, MJPEG here and H.264 below.
                MediaStream_RegInfo regCodec = new MediaStream_RegInfo();

                regCodec.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
                regCodec.StreamFormat = VideoStreamFormats.MJpeg;
                regCodec.ConnectionType = NetworkConnectionTypes.TcpNonConstrained;
                // Bitwise OR of slot flags, listing the same four slots the camera factory can
                // map.
                regCodec.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExternalNetworkPortMainStream |
                    ChannelStreamTypes.ExternalNetworkPortSubStream | ChannelStreamTypes.MainStream |
                    ChannelStreamTypes.SubStream2;
                host.RegisterMediaStreamInfo(regCodec);
            }
            {
                MediaStream_RegInfo regCodec = new MediaStream_RegInfo();

                regCodec.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
                regCodec.StreamFormat = VideoStreamFormats.H264;
                regCodec.ConnectionType = NetworkConnectionTypes.TcpNonConstrained;
                regCodec.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExternalNetworkPortMainStream |
                    ChannelStreamTypes.ExternalNetworkPortSubStream | ChannelStreamTypes.MainStream |
                    ChannelStreamTypes.SubStream2;
                host.RegisterMediaStreamInfo(regCodec);
            }

            #endregion

            #endregion
        }
    }
}
