/*
 * Registers two camera models with the device host and describes how each one's streams are
 * opened. The static constructor fills ModelNames and registers each id with DeviceRegistry2
 * before any instance exists. Initialize then installs the logger and calls RegisterMp736 and
 * RegisterI2, which both read ModelNames by the same Guids. Each registration pairs a device
 * descriptor with a channel registration. The descriptor's stream-provider lambda maps stream
 * types to handler types per connection, and the channel registration advertises the stream types
 * and TCP-only transport.
 */
using System.Net.Sockets;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon;
using System;
using System.Collections.Generic;
using DeviceEvents;
using StreamHelpers;
using DeviceId = System.Guid;

namespace CameraStreaming
{
    public class MsbDriver : DeviceDriverBase
        {
            #region Values.

            /// <summary>
            /// Shared by the static constructor and both Register methods. Each DeviceTypeId they
            /// use must be a key here, because the indexer lookups throw KeyNotFoundException for
            /// an absent Guid.
            /// </summary>
            public static Dictionary<Guid, string> ModelNames;

            static MsbDriver()
            {
                ModelNames = new Dictionary<Guid, string>();

                ModelNames.Add(new Guid(@"7FC5BF1D-C768-4B1D-ACD9-2032AB348795"), @"MP736");
                ModelNames.Add(new Guid(@"F0BBEE97-6347-40D2-8640-AC6A8C9D623B"), @"i2");

                // A static constructor runs once per process, so each model is registered with
                // DeviceRegistry2 exactly once, before Initialize can run.
                foreach (var eId in ModelNames.Keys)
                    DeviceRegistry2.RegisterModel(eId, ModelNames[eId]);
            }

            #endregion Values.

            #region IDevConBase

            public Guid Id => new Guid("FE5AB355-C884-4696-BCA9-5A9196F64C7B");

            public string Name => @"MSB";

            public string Manufacturer => @"Macroscop";

            /// <summary>
            /// The logger comes from the host and is set before any registration; MP736 is then
            /// registered before I2.
            /// </summary>
            public void Initialize(DeviceHost container)
            {
                Logger.Current = container.GetLogger();

                RegisterMp736(container);
                RegisterI2(container);
            }

            #endregion IDevConBase

            private void RegisterI2(DeviceHost container)
            {
                var registrationInfo =
                    new DeviceDescriptor()
                    {
                        DeviceTypeId = new DeviceId(@"F0BBEE97-6347-40D2-8640-AC6A8C9D623B"),
                        CreateDetectionRules = () =>
                                      {
                                          // Called on demand, so each invocation builds a fresh
                                          // rule set that holds only a default credential pair.
                                          DetectionRuleSet rules = new DetectionRuleSet();
                                          rules.AddCredential(new System.Net.NetworkCredential(@"admin", @"admin"));
                                          return rules;
                                      },
                    };
                registrationInfo.ModelName = ModelNames[registrationInfo.DeviceTypeId];
                registrationInfo.VendorName = @"MSB";
                registrationInfo.Capabilities = DevType_Capabilities.Onvif | DevType_Capabilities.XmlServer;
                registrationInfo.NetworkPorts = new List<DeviceCapability>()
                                      {
                                          DefaultPorts.HttpPort
                                      };
                // Runs per connection. The MJPEG and H264 main handlers are always set. The H264
                // sub-stream handler is added only when exactly two sub-stream parameters are
                // passed, so one entry yields two handlers and two entries yield three.
                registrationInfo.CreateStreamProvider =
                                  (conParam, subParams) =>
                                  {
                                      var eConnection =
                                          new ConfiguredStream(
                                              conParam, subParams);
                                      eConnection.StreamHandlers[ChannelStreamTypes.LivePlaybackMJPEGStream] =
                                          typeof(MsbJpegStream);
                                      eConnection.StreamHandlers[ChannelStreamTypes.LivePlaybackH264MainStream] =
                                          typeof(MsbStream);

                                      if (subParams.Length == 2)
                                      {
                                          eConnection.StreamHandlers[ChannelStreamTypes.LivePlaybackH264SubStream] =
                                              typeof(MsbStream);
                                      }

                                      return eConnection;
                                  };

                container.RegisterDevice(registrationInfo);

                // Advertises the I2 channel as H264 over TCP only, offering all H264 live stream
                // types plus MJPEG; this matches the MJPEG handler set in the stream provider.
                var discoveryInfo =
                    new ChannelRegistration
                    {
                        DeviceTypeId = new DeviceId(@"F0BBEE97-6347-40D2-8640-AC6A8C9D623B"),
                        VideoFormat = VideoStreamFormats.H264,
                        ConnectionType = NetworkConnectionTypes.TcpOnly
                    };
                discoveryInfo.Streams.StreamTypes = ChannelStreamTypes.LivePlaybackH264AllStreams |
                                                    ChannelStreamTypes.LivePlaybackMJPEGStream;



                container.RegisterChannel(discoveryInfo);
            }

            /// <summary>
            /// Unlike I2, MP736 gets no detection rules and no Onvif capability, and advertises PTZ
            /// support instead.
            /// </summary>
            private void RegisterMp736(DeviceHost container)
            {
                DeviceDescriptor registrationInfo = new DeviceDescriptor();
                registrationInfo.DeviceTypeId = new DeviceId(@"7FC5BF1D-C768-4B1D-ACD9-2032AB348795");

                registrationInfo.ModelName = ModelNames[registrationInfo.DeviceTypeId];
                registrationInfo.VendorName = @"MSB";
                registrationInfo.Capabilities = DevType_Capabilities.XmlServer |
                                             DevType_Capabilities.Ptzs;

                registrationInfo.NetworkPorts = new List<DeviceCapability>()
                                      {
                                          DefaultPorts.HttpPort
                                      };
                registrationInfo.CreateStreamProvider =
                                  (conParam, subParams) =>
                                  {
                                      var eConnection =
                                          new ConfiguredStream(
                                              conParam, subParams);

                                      // Requires at least one sub-stream parameter, since index 0
                                      // is read unconditionally. A handler is set only for an H264
                                      // format, so a JPEG main stream gets none; for example,
                                      // formats [H264, JPEG] map only the main stream.
                                      if (subParams[0].StreamFormat == VideoStreamFormats.H264)
                                          eConnection.StreamHandlers[ChannelStreamTypes.LivePlaybackH264MainStream]
                                              = typeof(MsbH264Stream);

                                      // The && short-circuit keeps subParams[1] from being read
                                      // unless the array has exactly two entries.
                                      if ((subParams.Length == 2) &&
                                          (subParams[1].StreamFormat == VideoStreamFormats.H264)
                                          )
                                          eConnection.StreamHandlers[ChannelStreamTypes.LivePlaybackH264SubStream]
                                              = typeof(MsbH264Stream);

                                      return eConnection;
                                  };

                container.RegisterDevice(registrationInfo);

                ChannelRegistration discoveryInfo = new ChannelRegistration();
                discoveryInfo.DeviceTypeId = new DeviceId(@"7FC5BF1D-C768-4B1D-ACD9-2032AB348795");
                discoveryInfo.VideoFormat = VideoStreamFormats.H264;
                discoveryInfo.ConnectionType = NetworkConnectionTypes.TcpOnly;
                // Only H264 stream types are advertised here, in line with the H264-only handlers
                // above.
                discoveryInfo.Streams.StreamTypes = ChannelStreamTypes.LivePlaybackH264AllStreams;
                container.RegisterChannel(discoveryInfo);
            }
        }
}
