/*
 * Declares a camera driver covering two model families and registers both with the host. A static
 * constructor fills DeviceTypeNames with the two model ids and their display names and forwards
 * each pair to DeviceRegistry2. Both descriptors later read their ModelName from that table, and
 * the static constructor runs before any instance exists, so Initialize always finds the table
 * filled. Initialize registers the RegisterEvSeries family first and the RegisterEv6Series family
 * second. Each of these methods registers one descriptor, then that descriptor's channel
 * registrations under the same id. The EV6 family uses TCP channels and a single stream driver
 * type; the other family adds detection rules, controllers, events, PTZ and sound over RTSP.
 */
using System;
using System.Collections.Generic;
using StreamHelpers;
using Gardalor.RealTimeFrameProviding;
using DeviceEvents;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using System.Net;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Basic.Device.Discovery.Verificators.RegularExpression;
using Basic.Device;
using Gardalor.Config.DeviceControl;

namespace CameraStreaming
{
    /// <summary>
    /// Описывает драйвер для работы с камерами Etrovision
    /// </summary>
    public class EtroVisionDevicePlugin : DeviceDriverBase
    {
        #region Lists

        #region Urls

        #region RecieveEvents

        #region Devices

        /// <summary>
        /// Keyed by descriptor id. The registration methods index it with the same Guid literals,
        /// so an id changed here but not there makes the indexer throw KeyNotFoundException during
        /// registration.
        /// </summary>
        public static Dictionary<Guid, string> DeviceTypeNames = new Dictionary<Guid, string>();

        /// <summary>
        /// Runs once, before the first instance is created or any static member is read.
        /// Dictionary.Add throws on a duplicate key, so adding the same id twice makes type
        /// initialization fail with TypeInitializationException.
        /// </summary>
        static EtroVisionDevicePlugin()
        {
            DeviceTypeNames.Add(new Guid("E5B9A8E9-59C9-4D09-B2EA-E4A2679C40AE"), "EV6xxx");
            DeviceTypeNames.Add(new Guid("4DFCA350-E00E-41E0-A1A1-7E2A0058EA0F"), "EVxxxx(A,U,F,R), Nxx(A,U,F)");
            foreach (Guid guid in DeviceTypeNames.Keys)
            {
                // The loop only reads the dictionary, so enumerating Keys while indexing values by
                // key does not invalidate the enumerator.
                DeviceRegistry2.RegisterModelName(guid, DeviceTypeNames[guid]);
            }
        }

        #endregion

        #endregion

        #endregion

        #endregion

        /// <summary>
        /// Идентификатор драйвера.
        /// </summary>
        public Guid Id => new Guid("9C59CA27-697A-4C1E-ACC1-14A4D2EB4B55");

        /// <summary>
        /// Имя драйвера.
        /// </summary>
        public string Name => "EtroVision";

        /// <summary>
        /// Имя производителя выпускающего устройства.
        /// </summary>
        public string Manufacturer => "Macroscop";

        /// <summary>
        /// Регистрирует драйвер.
        /// </summary>
        /// <param name="deviceRegister">Регистратор драйверов.</param>
        public void Initialize(DeviceHost deviceRegister)
        {
            #region RecieveEvents

            #region Devices

            // Камеры.
            RegisterEvSeries(deviceRegister);
            RegisterEv6Series(deviceRegister);

            #endregion

            #endregion
        }

        private void RegisterEv6Series(DeviceHost deviceRegister)
        {
            #region RecieveEvents

            #region Devices

            #region EV6xxx
            // Unlike the other family, this descriptor has no CreateDetectionRules factory, no
            // Controllable flag and no output sound codec. Its capabilities declare RTSP port 1852
            // alongside the common HTTP port.
            DeviceDescriptor ev6Descriptor = new DeviceDescriptor()
            {
                Id = new Guid("E5B9A8E9-59C9-4D09-B2EA-E4A2679C40AE"),
                ModelName = DeviceTypeNames[new Guid("E5B9A8E9-59C9-4D09-B2EA-E4A2679C40AE")],
                VendorName = "EtroVision",
                CapabilityFlags = DevType_Capabilities.HasAudio |
                    DevType_Capabilities.AutoProtocolType | DevType_Capabilities.AvailableX1,
                Capabilities = new List<DeviceCapability>
                {
                    new DeviceCapability(
                        1852,
                        1852,
                        "RtspPortName",
                        "RtspPortComment",
                        NetworkPortType.Rtsp,
                        ProtocolType.Tcp),
                    CommonPorts.HttpPort,
                },
               
                CreateStream = (conParam, subParams) =>
                {
                    // No PTZ, device or IO controller is attached here, and only Ev6StreamDriver
                    // is ever mapped as a driver type.
                    ConfiguredStream driver = new ConfiguredStream(conParam, subParams);

                    driver.StreamDrivers[ChannelStreamTypes.Primary] = typeof(Ev6StreamDriver);
                    // ExtraStream is mapped only when exactly two sub-stream parameter sets are
                    // passed. Any other count leaves Primary as the only mapped stream type.
                    if (subParams.Length == 2)
                    { driver.StreamDrivers[ChannelStreamTypes.ExtraStream] = typeof(Ev6StreamDriver); }

                    return driver;
                }

            };

            /*Регистрация драйвера*/

            deviceRegister.RegisterDevice(ev6Descriptor);

            /*/Драйверы*/

            #region Download

            /*тип подключения*/

            ChannelRegistration mjpegChannel = new ChannelRegistration()
            {
                DeviceId = new Guid("E5B9A8E9-59C9-4D09-B2EA-E4A2679C40AE"),
                StreamFormat = VideoStreamFormats.MJPEG,
                ConnectionType = NetworkConnectionTypes.Tcp,
                StreamSettings = { StreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream, }
            };

            // All three EV6 channels use TCP and allow Primary and ExtraStream, and differ only in
            // StreamFormat. Any of MJPEG, MPEG4 or H264 may therefore carry either stream.
            ChannelRegistration mpeg4Channel = new ChannelRegistration()
            {
                DeviceId = new Guid("E5B9A8E9-59C9-4D09-B2EA-E4A2679C40AE"),
                StreamFormat = VideoStreamFormats.MPEG4,
                ConnectionType = NetworkConnectionTypes.Tcp,
                StreamSettings = { StreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream, }
            };

            ChannelRegistration h264Channel = new ChannelRegistration()
            {
                DeviceId = new Guid("E5B9A8E9-59C9-4D09-B2EA-E4A2679C40AE"),
                StreamFormat = VideoStreamFormats.H264,
                ConnectionType = NetworkConnectionTypes.Tcp,
                StreamSettings = { StreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream, }
            };
            /*/тип подключения*/

            deviceRegister.RegisterChannel(mjpegChannel);
            deviceRegister.RegisterChannel(mpeg4Channel);
            // All three channels are built before any is registered, and all are registered after
            // the descriptor, under its Id.
            deviceRegister.RegisterChannel(h264Channel);

            #endregion

            #endregion

            #endregion

            #endregion
        }

        private void RegisterEvSeries(DeviceHost deviceRegister)
        {
            #region RecieveEvents

            #region Devices

            #region EV2xxx_...

            // The descriptor's Id is the key used in DeviceTypeNames and on the three channel
            // registrations below. The three AlternativeIds are listed on the descriptor only.
            // Compared with the EV6 descriptor, it adds the NoDiscoverTestStreaming, Controllable
            // and CapAv flags, a detection rule factory and a G711U output codec, and declares
            // only the HTTP port.
            DeviceDescriptor evDescriptor = new DeviceDescriptor()
            {
                Id = new Guid("4DFCA350-E00E-41E0-A1A1-7E2A0058EA0F"),
                AlternativeIds = new[]
                {
                    Guid.Parse("AE2F681B-68DA-4191-8352-E09C453DEF37"),
                    Guid.Parse("21730F76-CBC2-45A0-AB57-D82A793CF12F"),
                    Guid.Parse("9EC6BCB9-1115-45C9-BF1C-67A11F82AF99"),
                },
                ModelName = DeviceTypeNames[new Guid("4DFCA350-E00E-41E0-A1A1-7E2A0058EA0F")],
                VendorName = "EtroVision",
                CapabilityFlags = DevType_Capabilities.HasAudio | DevType_Capabilities.AutoProtocolType |
                    DevType_Capabilities.NoDiscoverTestStreaming | DevType_Capabilities.Controllable |
                    DevType_Capabilities.CapAv | DevType_Capabilities.AvailableX1,
                CreateDetectionRules = () =>
                {
                    // A fresh rule set, with its own credential, is created on every call of this
                    // factory.
                    DetectionRuleSet rules = new DetectionRuleSet();
                    rules.SetCredential(new NetworkCredential("root", "pass"));
                    // Two rules are added in order. The first is a connect check through the HTTP
                    // finder. The second checks the Server header against a case-insensitive
                    // vendor pattern and a case-sensitive model pattern.
                    rules.AddRule(new HttpDeviceFinder(), new ConnectRule());
                    // The model pattern is unanchored and matches "EV" or "N", two to five digits,
                    // one or two word characters, then optional "-" and "/" suffixes. For example,
                    // "EV12345X-Y1/Z2" splits as EV, 12345, X, -Y1, /Z2. A lowercase "ev" prefix
                    // does not match the "EV" branch.
                    rules.AddRule(
                        new ServerHeaderRule(),
                        new RegexRule(
                            new Regex("Etrovision", RegexOptions.IgnoreCase),
                            new Regex("((EV)|N)(\\d{2,5})(\\w{1,2})(-?\\w{0,2})(/?\\w{0,2})"),
                            RegexVerificationFlags.DeviceGardalorVersion));
                    return rules;
                },
                Capabilities = new List<DeviceCapability>
                {
                    CommonPorts.HttpPort
                },
                OutputSoundCodec = new G711UOutputSoundCodec(16000, 512),

                CreateStream = (conParam, subParams) =>
                {
                    // Each controller receives the same connection parameters as the stream it
                    // belongs to.
                    ConfiguredStream driver = new ConfiguredStream(conParam, subParams)
                    {
                        PtzController = new EtroVisionPtzController(conParam),
                        DeviceController = new EtroVisionDeviceController(conParam),
                        IoController = new EtroVisionIoController(conParam),
                    };
                    // Events, SoundOutput and Ptz are mapped for every stream, whatever the
                    // sub-stream count. SoundOutput and Ptz share EtroVisionControlStream as their
                    // driver type.
                    driver.StreamDrivers[ChannelStreamTypes.Events] = typeof(EtroVisionEventStream);
                    driver.StreamDrivers[ChannelStreamTypes.SoundOutput] = typeof(EtroVisionControlStream);
                    driver.StreamDrivers[ChannelStreamTypes.Ptz] = typeof(EtroVisionControlStream);
                    
                    driver.StreamDrivers[ChannelStreamTypes.Primary] = typeof(EtroVisionRtspStream);
                    driver.StreamDrivers[ChannelStreamTypes.PrimarySecondary] = typeof(EtroVisionRtspStream);
                    // ExtraStream and ExtraArchiveStream are added only for exactly two sub-stream
                    // parameter sets. Primary and PrimarySecondary are always mapped to the RTSP
                    // driver.
                    if (subParams.Length == 2)
                    {
                        driver.StreamDrivers[ChannelStreamTypes.ExtraStream] = typeof(EtroVisionRtspStream);
                        driver.StreamDrivers[ChannelStreamTypes.ExtraArchiveStream] = typeof(EtroVisionRtspStream);
                    }
                    return driver;
                },
            };

            /*Регистрация драйвера*/

            deviceRegister.RegisterDevice(evDescriptor);

            /*/Драйверы*/

            #region Download

            /*тип подключения*/

            ChannelRegistration mjpegChannel = new ChannelRegistration()
            {
                DeviceId = new Guid("4DFCA350-E00E-41E0-A1A1-7E2A0058EA0F"),
                StreamFormat = VideoStreamFormats.MJPEG,
                ConnectionType = NetworkConnectionTypes.Rtsp,
                StreamSettings =
                {
                    StreamTypes = ChannelStreamTypes.Primary
                        | ChannelStreamTypes.PrimarySecondary
                        | ChannelStreamTypes.ExtraStream
                        | ChannelStreamTypes.ExtraArchiveStream
                        | ChannelStreamTypes.Events
                        | ChannelStreamTypes.Ptz
                        | ChannelStreamTypes.SoundOutput,
                    Parameters = new DeviceParameters[]
                    {
                        DeviceParameters.AudioTrack1024Kbps,
                        DeviceParameters.AudioTrack1024Kbps,
                    }
                }
            };
            // In this family each channel is registered right after it is built, still after the
            // descriptor itself.
            deviceRegister.RegisterChannel(mjpegChannel);

            // MPEG4 uses the same RTSP transport, seven stream types and two-entry Parameters
            // array as the MJPEG channel; only StreamFormat differs.
            ChannelRegistration mpeg4Channel = new ChannelRegistration()
            {
                DeviceId = new Guid("4DFCA350-E00E-41E0-A1A1-7E2A0058EA0F"),
                StreamFormat = VideoStreamFormats.MPEG4,
                ConnectionType = NetworkConnectionTypes.Rtsp,
                StreamSettings =
                {
                    StreamTypes = ChannelStreamTypes.Primary
                        | ChannelStreamTypes.PrimarySecondary
                        | ChannelStreamTypes.ExtraStream
                        | ChannelStreamTypes.ExtraArchiveStream
                        | ChannelStreamTypes.Events
                        | ChannelStreamTypes.Ptz
                        | ChannelStreamTypes.SoundOutput,
                    Parameters = new DeviceParameters[]
                    {
                        DeviceParameters.AudioTrack1024Kbps,
                        DeviceParameters.AudioTrack1024Kbps,
                    }
                }
            };
            deviceRegister.RegisterChannel(mpeg4Channel);

            // H264 repeats the same stream types and parameters again, so all three formats are
            // interchangeable for every mapped stream type.
            ChannelRegistration h264Channel = new ChannelRegistration()
            {
                DeviceId = new Guid("4DFCA350-E00E-41E0-A1A1-7E2A0058EA0F"),
                StreamFormat = VideoStreamFormats.H264,
                ConnectionType = NetworkConnectionTypes.Rtsp,
                StreamSettings =
                {
                    StreamTypes = ChannelStreamTypes.Primary
                        | ChannelStreamTypes.PrimarySecondary
                        | ChannelStreamTypes.ExtraStream
                        | ChannelStreamTypes.ExtraArchiveStream
                        | ChannelStreamTypes.Events
                        | ChannelStreamTypes.Ptz
                        | ChannelStreamTypes.SoundOutput,
                    Parameters = new DeviceParameters[]
                    {
                        DeviceParameters.AudioTrack1024Kbps,
                        DeviceParameters.AudioTrack1024Kbps,
                    }
                }
            };
            deviceRegister.RegisterChannel(h264Channel);
            
            /*/тип подключения*/

            #endregion

            #endregion

            #endregion

            #endregion
        }
    }
}
