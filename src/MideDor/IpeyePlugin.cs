/*
 * Registers one camera type with the host. The static constructor puts the model names into the
 * shared registry. Initialize routes logging to the host's camera log, then registers the device
 * type and its MJPEG stream description. The device-type record carries factories that the host
 * calls later: one builds the output sound codec, and another builds a camera service whose stream
 * slots depend on the formats of the requested sub-streams.
 */
using System;
using System.Collections.Generic;

using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;

using MideDor.DevCon.Torvizo.Models.T_Series.Detection;

namespace MideDor
{
    public class IpeyePlugin : IPlugin
    {
        public const string PluginGuidText = "7201DF65-EE7C-4EC0-ADA6-C0542870B6AB";

        public const string BrandName = "IPEYE";

        /// <summary>
        /// Keyed by device type guid and filled in the static constructor, which runs before any
        /// instance exists. That is why the lookup in RegisterDeviceType finds the PluginGuidText
        /// entry.
        /// </summary>
        public static Dictionary<Guid, string> ModelNames;

        void RegisterDeviceType(IPluginHost host)
        {
            // Alternative device type guid.
            var alternativeGuid = Guid.Parse("B8A2B832-0FE4-4D71-B156-8552FEC4F6F2");

            var devTypeInfo = new DevType_RegInfo
            {
                DeviceTypeGuid = new Guid(PluginGuidText)
            };

            devTypeInfo.DevTypeModelName = ModelNames[devTypeInfo.DeviceTypeGuid];
            devTypeInfo.DevTypeBrandName = BrandName;
            devTypeInfo.Capabilities = DevType_Capabilities.MainStreamDecodingSupported | DevType_Capabilities.VideoWallRotationSupported | DevType_Capabilities.NetworkStreamingLoadDetectable;
            devTypeInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
            {
                NetworkPortCatalog.DefaultPortDescriptor
            };

            devTypeInfo.SupportedOutputSoundCodec = new DynamicOutputSoundCodec();
            devTypeInfo.GetOutputSoundCodec = conParam => new TopSeeClient(conParam).CreateOutputSoundCodec();
            devTypeInfo.DeviceAlternativeGuids = new[] { alternativeGuid };
            devTypeInfo.GetCameraService = (conParam, subParams) =>
            {
                // Each call gets its own controller as archive source, built with no HTTP port
                // override and an unsecured connection.
                var cameraService = new CameraService(conParam, subParams)
                {
                    ArchiveSourceProvider = new IpeyePtzCamera(conParam.Address, conParam.Login, conParam.Password, conParam.Id, null, false)
                };

                // The motion-detection and reverse-audio slots are set whatever the stream format.
                cameraService.SubStreamTypes[ChannelStreamTypes.MdStream] = typeof(Torvizo_TSeries_DetectionSubStream);
                cameraService.SubStreamTypes[ChannelStreamTypes.AudioDirect] = typeof(ReverseAudioSubStream);

                // Assumes at least one sub-stream parameter set. The primary slot gets the MJPEG
                // reader only when the first set asks for MJPEG; otherwise this code leaves it
                // untouched.
                if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
                {
                    cameraService.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(IpeyeVideoStream);
                    cameraService.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(IpeyeVideoStream);
                }

                // The extra slot is filled only when exactly two sets are passed and the second is
                // MJPEG. With one set, index 1 is never read.
                if (subParams.Length == 2 && subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
                {
                    cameraService.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(IpeyeVideoStream);
                    cameraService.SubStreamTypes[ChannelStreamTypes.ExtraStream] = typeof(IpeyeVideoStream);
                }

                return cameraService;
            };

            host.RegisterDevType(devTypeInfo);

            // Describes the stream side under the same guid: MJPEG only, over either connection
            // type.
            var mediaStreamInfo = new MediaStream_RegInfo
            {
                DeviceTypeGuid = new Guid(PluginGuidText),
                StreamFormat = VideoStreamFormats.MJPEG, // MJPEG only format is supported
                ConnectionType = NetworkConnectionTypes.Both,
                Capabilities = { SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.AudioDirect }
            };

            // Motion area width and height are extra stream parameters, while sound and detection
            // rectangles are device parameters.
            mediaStreamInfo.Capabilities.SupportedExtraParameters = new[] { DeviceParameters.MotionDetAreaWidth, DeviceParameters.MotionDetAreaHeight };
            mediaStreamInfo.Capabilities.SupportedDeviceParameters = new[] { DeviceParameters.Sound, DeviceParameters.DetectionRects };

            host.RegisterMediaStreamInfo(mediaStreamInfo);
        }

        static IpeyePlugin()
        {
            ModelNames = new Dictionary<Guid, string>();
            ModelNames.Add(new Guid(PluginGuidText), "3801P, 3802, 3811");

            foreach (var modelGuid in ModelNames.Keys)
            {
                // Iterates the keys and only reads values, so the dictionary is not modified
                // during enumeration.
                DeviceTypeRegistry.RegisterModel(modelGuid, ModelNames[modelGuid]);
            }
        }

        public Guid Id => new Guid(PluginGuidText);
        public string Name => BrandName;
        public string HostPlatformName => "Macroscop";

        public void Initialize(IPluginHost host)
        {
            // Logging is hooked up before the device type is registered.
            LogFacade.LogManager = host.GetCamerasLogManager();
            RegisterDeviceType(host);
        }
    }
}
