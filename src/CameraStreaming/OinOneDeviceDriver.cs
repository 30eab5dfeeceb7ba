/*
 * Registers two device types with a device host, a camera and a recorder, each with its own
 * descriptor, stream factory and channel registrations. The static constructor fills KnownDevices
 * with the two GUIDs and their names and registers each name with DeviceRegistry2. Both register
 * methods look names up by the same GUID literals, so the dictionary entries and those literals
 * must match. Initialize registers the camera, then the recorder. Each stream factory maps stream
 * types to a single connection class and adds the video-switch types only when exactly two
 * sub-stream parameter sets are given.
 */
using System;
using System.Collections.Generic;

namespace CameraStreaming
{
    public class OinOneDeviceDriver : DeviceEvents.DeviceDriverBase
    {
        /* Fields */
        public static Dictionary<Guid, string> KnownDevices;

        /* Constructors */
        static OinOneDeviceDriver()
        {
            // Runs once, before any member is used, so KnownDevices is filled before
            // RegisterCamera or RegisterRecorder look it up.
            Dictionary<Guid, string> dictionary = new Dictionary<Guid, string>();
            dictionary.Add(new Guid("2B57C28F-D4BE-4126-AC18-4A6BB027C0CD"), "OinOne Cam");
            dictionary.Add(new Guid("2C09C428-FB01-4319-926E-2C8D3D09F4CD"), "OinOne Nvr");
            KnownDevices = dictionary;
            foreach (Guid guid in KnownDevices.Keys)
            {
                // Registers each of the two names with DeviceRegistry2 under its GUID.
                StreamHelpers.DeviceRegistry2.RegisterDeviceName(guid, KnownDevices[guid]);
            }
        }

        /* Properties */
        public Guid Id
        {
            get
            {
                // Builds a new Guid on each call, but the value is always the same.
                return new Guid("04FBED7C-5232-4432-8360-9A6AB42C2D97");
            }
        }

        public string Name
        {
            get
            {
                return "OinOne";
            }
        }

        public string Manufacturer
        {
            get
            {
                return "Macroscop";
            }
        }

        /* Methods */
        public void Initialize(DeviceEvents.DeviceHost host) 
        {
            // The camera is registered before the recorder.
            this.RegisterCamera(host);
            this.RegisterRecorder(host);
        }

        private void RegisterCamera(DeviceEvents.DeviceHost host)
        {
            DeviceEvents.DeviceDescriptor descriptor = new DeviceEvents.DeviceDescriptor
            {
                Id = new Guid("2B57C28F-D4BE-4126-AC18-4A6BB027C0CD")
            };
            // Throws KeyNotFoundException if this GUID is absent from KnownDevices.
            descriptor.Name = KnownDevices[descriptor.Id];
            descriptor.Vendor = "OinOne";
            descriptor.OutputSoundCodec = new Gardalor.IpDevices.OutputSoundCodecs.G711AOutputSoundCodec(320);
            // The capabilities are a raw numeric flag value cast to the enum.
            descriptor.Capabilities = (Gardalor.IpDevices.Registration.DevType_Capabilities)90254L;
            descriptor.Features = new List<DeviceEvents.DeviceCapability>
            {
                OinOneEnvironment.Capability,
                StreamHelpers.StandardCapabilities.Default,
                ExtendedCapabilities.Default
            };
            // Called with the connection and sub-stream parameters and returns
            // OinOneStreamParameters that carry session settings and a PTZ controller.
            descriptor.StreamFactory = new DeviceEvents.StreamFactory(
                (conParams, subParams) =>
                {
                    OinOneStreamParameters parameters = new OinOneStreamParameters(conParams, subParams);
                    parameters.SessionSettings = new OinOneSessionSettings(conParams, false);
                    // Passing null makes OinOnePtzController build its own PtzControl from
                    // conParams.
                    parameters.OutputController = new OinOnePtzController(conParams, null);
                    // All four basic stream types map to the same connection class.
                    parameters.StreamTypeMap[Gardalor.IpDevices.ChannelStreamTypes.Motion] = typeof(OinOneVideoStreamConnection);
                    parameters.StreamTypeMap[Gardalor.IpDevices.ChannelStreamTypes.Audio] = typeof(OinOneVideoStreamConnection);
                    parameters.StreamTypeMap[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(OinOneVideoStreamConnection);
                    parameters.StreamTypeMap[Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(OinOneVideoStreamConnection);
                    // The video-switch types are mapped only when exactly two sub-stream parameter
                    // sets are given; a null array would throw here.
                    if (subParams.Length == 2)
                    {
                        parameters.StreamTypeMap[Gardalor.IpDevices.ChannelStreamTypes.VideoSwitchMainStream] = typeof(OinOneVideoStreamConnection);
                        parameters.StreamTypeMap[Gardalor.IpDevices.ChannelStreamTypes.VideoSwitchSubStream] = typeof(OinOneVideoStreamConnection);
                    }
                    return parameters;
                }
            );
            descriptor.ConnectionFactory = new DeviceEvents.ConnectionFactory(
                OinOneConnectionFactory.Create
            );
            // The device is registered before its channels.
            host.RegisterDevice(descriptor);
            // The three camera channel registrations are identical apart from the video format:
            // YuvI420, Yuvj420p and YuvJ422p.
            DeviceEvents.ChannelRegistration registration = new DeviceEvents.ChannelRegistration
            {
                DeviceId = new Guid("2B57C28F-D4BE-4126-AC18-4A6BB027C0CD"),
                VideoFormat = Gardalor.Config.VideoStreamFormats.YuvI420,
                ConnectionType = (Gardalor.IpDevices.Registration.NetworkConnectionTypes)5
            };
            registration.StreamSettings.StreamTypes = (Gardalor.IpDevices.ChannelStreamTypes)111;
            DeviceEvents.ChannelRegistration registration2 = registration;
            // Two entries with the same value.
            registration2.StreamSettings.Parameters = new Gardalor.IpDevices.Registration.DeviceParameters[]
            {
                (Gardalor.IpDevices.Registration.DeviceParameters)7L,
                (Gardalor.IpDevices.Registration.DeviceParameters)7L
            };
            host.RegisterChannel(registration2);
            DeviceEvents.ChannelRegistration registration3 = new DeviceEvents.ChannelRegistration
            {
                DeviceId = new Guid("2B57C28F-D4BE-4126-AC18-4A6BB027C0CD"),
                VideoFormat = Gardalor.Config.VideoStreamFormats.Yuvj420p,
                ConnectionType = (Gardalor.IpDevices.Registration.NetworkConnectionTypes)5
            };
            registration3.StreamSettings.StreamTypes = (Gardalor.IpDevices.ChannelStreamTypes)111;
            DeviceEvents.ChannelRegistration registration4 = registration3;
            registration4.StreamSettings.Parameters = new Gardalor.IpDevices.Registration.DeviceParameters[]
            {
                (Gardalor.IpDevices.Registration.DeviceParameters)7L,
                (Gardalor.IpDevices.Registration.DeviceParameters)7L
            };
            host.RegisterChannel(registration4);
            DeviceEvents.ChannelRegistration registration5 = new DeviceEvents.ChannelRegistration
            {
                DeviceId = new Guid("2B57C28F-D4BE-4126-AC18-4A6BB027C0CD"),
                VideoFormat = Gardalor.Config.VideoStreamFormats.YuvJ422p,
                ConnectionType = (Gardalor.IpDevices.Registration.NetworkConnectionTypes)5
            };
            registration5.StreamSettings.StreamTypes = (Gardalor.IpDevices.ChannelStreamTypes)111;
            DeviceEvents.ChannelRegistration registration6 = registration5;
            registration6.StreamSettings.Parameters = new Gardalor.IpDevices.Registration.DeviceParameters[]
            {
                (Gardalor.IpDevices.Registration.DeviceParameters)7L,
                (Gardalor.IpDevices.Registration.DeviceParameters)7L
            };
            // Unlike the first two, the third channel goes through DeviceRegistry.RegisterChannel
            // with the host instead of host.RegisterChannel.
            StreamHelpers.DeviceRegistry.RegisterChannel(host, registration6);
        }

        private void RegisterRecorder(DeviceEvents.DeviceHost host)
        {
            DeviceEvents.DeviceDescriptor descriptor = new DeviceEvents.DeviceDescriptor
            {
                Id = new Guid("2C09C428-FB01-4319-926E-2C8D3D09F4CD")
            };
            descriptor.Name = KnownDevices[descriptor.Id];
            descriptor.Vendor = "OinOne";
            // Uses a different raw capability value from the camera and lists only the standard
            // capability set.
            descriptor.Capabilities = (Gardalor.IpDevices.Registration.DevType_Capabilities)65678L;
            descriptor.Features = new List<DeviceEvents.DeviceCapability>
            {
                StreamHelpers.StandardCapabilities.Default
            };
            // The recorder gets no ConnectionFactory or OutputSoundCodec here.
            descriptor.StreamFactory = new DeviceEvents.StreamFactory(
                (conParams, subParams) =>
                {
                    // A plain ConfiguredStream with no session settings or output controller, and
                    // no mapping for the Motion or Audio types.
                    StreamHelpers.ConfiguredStream stream = new StreamHelpers.ConfiguredStream(conParams, subParams);
                    stream.StreamTypeMap[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(OinOneAudioStreamConnection);
                    stream.StreamTypeMap[Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(OinOneAudioStreamConnection);
                    if (subParams.Length == 2)
                    {
                        stream.StreamTypeMap[Gardalor.IpDevices.ChannelStreamTypes.VideoSwitchMainStream] = typeof(OinOneAudioStreamConnection);
                        stream.StreamTypeMap[Gardalor.IpDevices.ChannelStreamTypes.VideoSwitchSubStream] = typeof(OinOneAudioStreamConnection);
                    }
                    return stream;
                }
            );
            host.RegisterDevice(descriptor);
            DeviceEvents.ChannelRegistration registration = new DeviceEvents.ChannelRegistration
            {
                DeviceId = new Guid("2C09C428-FB01-4319-926E-2C8D3D09F4CD"),
                VideoFormat = Gardalor.Config.VideoStreamFormats.YuvI420,
                ConnectionType = (Gardalor.IpDevices.Registration.NetworkConnectionTypes)5
            };
            // The recorder's single channel sets stream types but no Parameters array.
            registration.StreamSettings.StreamTypes = (Gardalor.IpDevices.ChannelStreamTypes)15;
            DeviceEvents.ChannelRegistration registration2 = registration;
            host.RegisterChannel(registration2);
        }
    }
}
