/*
 * Registers one camera type with the host, together with its stream factory, start hook and two
 * channel layouts. The static constructor records the type's name in RombDeviceNames and
 * DeviceRegistry2. Initialize sets the shared logger from the host and adds a descriptor with
 * video and input relay capabilities. The descriptor's CreateStream picks a handler type for each
 * sub-stream from its format, and its OnStreamStart calls that handler's static Start. Two channel
 * registrations then declare an MJPEG layout and an H264 layout, each with primary and extra
 * streams.
 */
using System;
using System.Collections.Generic;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Configuration.Modules;

namespace CameraStreaming
{
    public class RombDriver : DeviceEvents.DeviceDriverBase
    {
        /// <summary>
        /// Public and static, so its entries are shared by every driver instance. The type ID
        /// looked up in RegisterDeviceTypes must be a key here.
        /// </summary>
        public static Dictionary<Guid, string> RombDeviceNames;
        static RombDriver()
        {
            RombDeviceNames = new Dictionary<Guid, string>();
            RombDeviceNames.Add(new Guid("D9E37DD2-C965-4DB3-B7A4-A3E45FD27BE5"), "0712");

            foreach (var item in RombDeviceNames.Keys)
            {
                StreamHelpers.DeviceRegistry2.Register(item, RombDeviceNames[item]);
            }
        }

        public Guid Id
        {
            get
            {
                return new Guid("3EB06399-01C7-4596-B3BB-47ECC339F889");
            }
        }

        public string Name
        {
            get
            {
                return "Romb";
            }
        }

        public string Manufacturer
        {
            get
            {
                return "Macroscop";
            }
        }

        public void Initialize(DeviceEvents.DeviceHost host)
        {
            StreamHelpers.Logger.Output = host.GetLogger();
            RegisterDeviceTypes(host);
        }

        private void RegisterDeviceTypes(DeviceEvents.DeviceHost host)
        {
            #region Тип камеры
            var descriptor = new DeviceEvents.DeviceDescriptor();
            descriptor.TypeId = new Guid("D9E37DD2-C965-4DB3-B7A4-A3E45FD27BE5");
descriptor.Description = RombDeviceNames[descriptor.TypeId];
descriptor.DisplayName = "Romb";
descriptor.Capabilities = DevType_Capabilities.Video | DevType_Capabilities.InputRelay;
descriptor.CreateStream = ((ConnectionParameters conParam, SubStreamParameters[] subParams) =>
            {
                var stream = new StreamHelpers.ConfiguredStream(conParam, subParams);
                // subParams must hold at least one element. MJPEG selects StreamFormat1Handler,
                // H264 selects StreamFormat3Handler, and any other format leaves Primary unmapped.
                if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
                {
                  stream.StreamHandlers[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(StreamFormat1Handler);
                }
                else if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
                {
                  stream.StreamHandlers[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(StreamFormat3Handler);
                }

                // The extra stream is mapped only when exactly two sub-streams are passed, so a
                // single entry, or three or more, leaves ExtraStream unmapped.
                if (subParams.Length == 2)
                {
                    if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
                    {
                      stream.StreamHandlers[Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(StreamFormat1Handler);
                    }
                    else if (subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
                    {
                      stream.StreamHandlers[Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(StreamFormat3Handler);
                    }
                }

                return stream;
            });
// Runs for one sub-stream at a time and returns true for every format, including formats for which
// no Start is called.
descriptor.OnStreamStart = ((conParams, subParams) =>
            {
                if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
                {
                    StreamFormat1Handler.Start(conParams, subParams);
                }
                else if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
                {
                    StreamFormat3Handler.Start(conParams, subParams);
                }

                return true;
            });
            // Both channel registrations below use this descriptor's type ID as their
            // DeviceTypeId.
            host.AddDevice(descriptor);
            #endregion

            #region DeviceParameters MJPEG + MJPEG

            var mjpegChannel = new DeviceEvents.ChannelRegistration();
            mjpegChannel.DeviceTypeId = new Guid("D9E37DD2-C965-4DB3-B7A4-A3E45FD27BE5");
            mjpegChannel.StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG;
            mjpegChannel.ConnectionType = NetworkConnectionTypes.Tcp;
            mjpegChannel.Parameters.StreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
            // Two-slot parameter arrays for the primary and secondary streams, left unfilled here.
            mjpegChannel.Parameters.PrimaryParameters = new DeviceParameters[2];
            mjpegChannel.Parameters.SecondaryParameters = new DeviceParameters[2];
            host.AddChannel(mjpegChannel);

            #endregion DeviceParameters MJPEG + MJPEG

            #region DeviceParameters H264 + H264

            // Same layout as the MJPEG registration, differing only in StreamFormat.
            var h264Channel = new DeviceEvents.ChannelRegistration();
            h264Channel.DeviceTypeId = new Guid("D9E37DD2-C965-4DB3-B7A4-A3E45FD27BE5");
            h264Channel.StreamFormat = Gardalor.Config.VideoStreamFormats.H264;
            h264Channel.ConnectionType = NetworkConnectionTypes.Tcp;
            h264Channel.Parameters.StreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
            h264Channel.Parameters.PrimaryParameters = new DeviceParameters[2];
            h264Channel.Parameters.SecondaryParameters = new DeviceParameters[2];
            host.AddChannel(h264Channel);

            #endregion DeviceParameters H264 + H264
        }
    }
}
