/*
 * Registers one generic camera driver under an id supplied by the caller. RegisterGenericDevice
 * builds a device descriptor that holds two factories for the host to call later: one builds
 * detection rules that match the device with a pair of regular expressions, the other builds a
 * configured stream that maps each stream type to a driver type. The descriptor is registered
 * first. Three RTSP channel registrations for the same id follow, stating which video formats may
 * carry which stream types. The regEx argument is used only inside the detection factory, so its
 * pattern is compiled when rules are built, not at registration.
 */
using Gardalor.Config;
using Gardalor.Config.DeviceControl;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using South.DCOctopus;
using DeviceEvents;
using StreamHelpers;
using Gardalor.RealTimeFrameProviding;
using Basic.Device;
using Basic.Device.Discovery.Verificators.RegularExpression;

namespace CameraStreaming
{
    /// <summary>
    /// Предоставляет методы регистрации для драйверов EvFocusEpn_Cap.
    /// </summary>
    internal static class DeviceRegistration
    {
        /// <summary>
        /// Built once and reused as the mask pattern by every rule set this class creates, whatever
        /// device id it is for.
        /// </summary>
        private static readonly Regex IpcRegex = new Regex("IPC", RegexOptions.IgnoreCase);

        /// <summary>
        /// Регистрирует камеру EvFocus.
        /// </summary>
        /// <param name="deviceRegister">Регистратор драйверов.</param>
        /// <param name="deviceId">Идентификатор драйвера.</param>
        /// <param name="regEx">Регулярное выражение для поиска устройства.</param>
        /// <param name="deviceName">Имя устройства.</param>
        public static void RegisterGenericDevice(DeviceHost deviceRegister, Guid deviceId, string regEx, string deviceName)
        {
            
            // The same deviceId is set on this descriptor and on all three channel registrations
            // below. That shared id is what ties the channels to this device.
            DeviceDescriptor descriptor = new DeviceDescriptor()
            {
                Id = deviceId,
                VendorName = regEx,
                ModelName = deviceName,

                CapabilityFlags = DevType_Capabilities.HasAudio | DevType_Capabilities.AutoProtocolType | 
                    DevType_Capabilities.Controllable | DevType_Capabilities.AvailableX1,

                Capabilities = new List<DeviceCapability>
                {
                    CommonPorts.HttpPort,
                    GenericPorts.RtspPort,
                },

                CreateDetectionRules = () =>
                {
                    DetectionRuleSet serviceProvidersFactory = new DetectionRuleSet();
                    serviceProvidersFactory.SetCredential(new NetworkCredential("admin", "admin"));

                    // A new Regex is compiled from regEx each time the factory runs. A malformed
                    // pattern therefore surfaces as an ArgumentException when detection rules are
                    // created, not when RegisterGenericDevice is called.
                    Regex regexProductModel = new Regex(regEx, RegexOptions.IgnoreCase);
                    Regex regexMask = IpcRegex;
                    serviceProvidersFactory.AddRule(new FakeDeviceFinder(),
                        new RegexPairRule(
                            regexProductModel, regexMask, RegexVerificationFlags.DeviceGardalorVersion));

                    return serviceProvidersFactory;
                },

                CreateStream = (connParam, subStreamsParams) =>
                {
                    // The device controller receives the same connection parameters as the stream,
                    // so both address the same camera.
                    ConfiguredStream driver = new ConfiguredStream(connParam, subStreamsParams)
                    {
                        DeviceController = new GenericDeviceController(connParam),
                    };

                    // Primary and PrimarySecondary are always mapped to the RTSP driver, and
                    // SoundOutput to the control stream, however many sub-stream parameter sets
                    // arrive.
                    driver.StreamDrivers[ChannelStreamTypes.Primary] = typeof(GenericRtspStream);
                    driver.StreamDrivers[ChannelStreamTypes.PrimarySecondary] = typeof(GenericRtspStream);
                    driver.StreamDrivers[ChannelStreamTypes.SoundOutput] = typeof(GenericControlStream);

                    // The comparison is exact equality. With one sub-stream parameter set, or with
                    // three, the ExtraStream and ExtraArchiveStream entries stay unset, and only a
                    // count of two maps them.
                    if (subStreamsParams.Length == 2)
                    {
                        driver.StreamDrivers[ChannelStreamTypes.ExtraStream] = typeof(GenericRtspStream);
                        driver.StreamDrivers[ChannelStreamTypes.ExtraArchiveStream] = typeof(GenericRtspStream);
                    }

                    return driver;
                },
            };
            
            /*Регистрация драйвера*/

            deviceRegister.RegisterDevice(descriptor);

            /*/Драйверы*/

            #region Download

            /*тип подключения*/

            ChannelRegistration h264Channel = new ChannelRegistration()
            {
                DeviceId = deviceId,
                ConnectionType = NetworkConnectionTypes.Rtsp,
                StreamFormat = VideoStreamFormats.H264,

                StreamSettings =
                {
                    StreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.SoundOutput, 
                }
            };

            // H265 allows the same five stream types as H264, so either codec may serve every
            // stream type that CreateStream maps.
            ChannelRegistration h265Channel = new ChannelRegistration()
            {
                DeviceId = deviceId,
                ConnectionType = NetworkConnectionTypes.Rtsp,
                StreamFormat = VideoStreamFormats.H265,

                StreamSettings =
                {
                    StreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.SoundOutput,
                }
            };

            // MJPEG is limited to the two extra stream types. It is never offered for Primary,
            // PrimarySecondary or SoundOutput.
            ChannelRegistration mjpegChannel = new ChannelRegistration()
            {
                DeviceId = deviceId,
                ConnectionType = NetworkConnectionTypes.Rtsp,
                StreamFormat = VideoStreamFormats.MJPEG,
                
                StreamSettings =
                {
                    StreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream,
                }
            };
            
            /*/тип подключения*/

            deviceRegister.RegisterChannel(h264Channel);
            // The H265 channel is registered through DeviceRegistry.RegisterChannel with the host
            // passed as an argument. The other two channels call the host directly.
            DeviceRegistry.RegisterChannel(deviceRegister, h265Channel);
            deviceRegister.RegisterChannel(mjpegChannel);
            #endregion
        }
    }
}
