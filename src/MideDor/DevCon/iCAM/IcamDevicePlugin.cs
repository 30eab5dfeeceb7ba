/*
 * Registers one camera device type with the plugin host. The registration covers its discovery
 * kit, capabilities, external data port and output sound codec, the mapping from stream types to
 * provider classes, and the H.264 media stream description. The static constructor fills
 * ModelNames and registers each model before Initialize can index it. The shared
 * DataPortDescriptor is both declared in the registration and looked up by the detection
 * sub-stream, which otherwise reuses its base detection sub-stream unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.iCAM;
using MideDor.DevCon.iTech.Models.iTech_IPe_PTZ.Detection;
using Basic.Device.Ptz;
using Basic.Device.Discovery.Verificators.RegularExpression;

public class IcamDevicePlugin : IPlugin
{
   #region Constants
   public const string DeviceTypeId = "98C84BE7-8D2C-4111-B6CB-7012355529D7";
   public const string BrandName = "iCAM";
   /// <summary>
   /// Keyed by device type GUID; filled once by the static constructor and read when the device
   /// type is registered.
   /// </summary>
   public static Dictionary<Guid, string> ModelNames = new Dictionary<Guid, string>();  // Название модели
   #endregion

   #region Static Fields

   private const int DataPortId = 555;
   /// <summary>
   /// Registered with the device type and passed again to ConnectionHelper.GetExternalNetworkPort
   /// by iCam_S2_DetectionSubStream, so both sides use this one descriptor.
   /// </summary>
   public static readonly ExternalNetworkPortDescriptor DataPortDescriptor =
      new ExternalNetworkPortDescriptor(34567, DataPortId,
                                        "WapaDataPortName",
                                        "WapaDataPortComment",
                                        NetworkPortType.BothChannels,
                                        System.Net.Sockets.ProtocolType.Tcp);
   /// <summary>
   /// Case-insensitive and unanchored, so any checked text containing "icam" anywhere matches; it
   /// is given to the ONVIF verificator together with the OR flag.
   /// </summary>
   private static readonly Regex NamePattern = new Regex("icam", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
   #endregion
   #region Constructors

   static IcamDevicePlugin()
   {
       ModelNames.Add(new Guid(DeviceTypeId), "camera");
       // Registers every entry, so a model added to ModelNames above is registered without further
       // changes.
       foreach (var devId in ModelNames.Keys)
           DeviceTypeRegistry.RegisterModel(devId, ModelNames[devId]);
   }

   #endregion

   #region IPlugin

   public Guid Id => new Guid("9D0E5A97-DF8B-4180-9DD3-C1F1240C3C82");
   public string Name => BrandName;
   public string Developer => "Macroscop";

   public void Initialize(IPluginHost host)
   {
      RegisterDeviceTypeAndCapabilities(host);
   }

   private static void RegisterDeviceTypeAndCapabilities(IPluginHost host)
   {
       DevType_RegInfo devTypeInfo = new DevType_RegInfo
       {
           DeviceTypeGuid = new Guid(DeviceTypeId),
           GetDiscoveryKit = () =>
           {
               DiscoveryKit kit = new DiscoveryKit();
               kit.AddTools(new OnvifDeviceFinder(), new OnvifDeviceVerificator(NamePattern, null, RegexVerificationFlags.OrFlag));
               kit.AuthInformation = new System.Net.NetworkCredential("admin", "");
               return kit;
           }
      };
      // Relies on the static constructor having added this GUID; indexing a missing key would
      // throw KeyNotFoundException.
      devTypeInfo.DevTypeModelName = ModelNames[devTypeInfo.DeviceTypeGuid];
       devTypeInfo.DevTypeBrandName = BrandName;
       devTypeInfo.Capabilities = DevType_Capabilities.Video |
                              DevType_Capabilities.BG_PTZ |
                              DevType_Capabilities.EventReports |
                              DevType_Capabilities.Microphone |
                              DevType_Capabilities.OutputSound;
      devTypeInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
                                                                     {
                                                                        DataPortDescriptor
                                                                     };
      devTypeInfo.SupportedOutputSoundCodec = new G711AOutputSoundCodec(320);
       #region Регистрация функций выбора потока
       // Each service maps stream types to provider classes: detection, detection playback and
       // MJPEG playback all go to iCam_S2_DetectionSubStream, while the first stream and its
       // playback go to FrameStreamProvider.
       devTypeInfo.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams)
       {
           var proxy = new CameraService(conParam, subParams);
           proxy.StreamProviderTypes[ChannelStreamTypes.DetectionSubStream] = typeof(iCam_S2_DetectionSubStream);
           proxy.StreamProviderTypes[ChannelStreamTypes.PlaybackH264Detect] = typeof(iCam_S2_DetectionSubStream);
           proxy.StreamProviderTypes[ChannelStreamTypes.PlaybackMjpeg] = typeof(iCam_S2_DetectionSubStream);

           proxy.StreamProviderTypes[ChannelStreamTypes.Stream1H264] = typeof(FrameStreamProvider);
           proxy.StreamProviderTypes[ChannelStreamTypes.PlaybackH264] = typeof(FrameStreamProvider);
           // Second-stream providers are added only when exactly two sub-stream parameter sets
           // arrive.
           if (subParams.Length == 2)
           {
               proxy.StreamProviderTypes[ChannelStreamTypes.Stream2H264] = typeof(FrameStreamProvider);
               proxy.StreamProviderTypes[ChannelStreamTypes.PlaybackH264Stream2] = typeof(FrameStreamProvider);
           }

           return proxy;
       };
      #endregion
      host.RegisterDevType(devTypeInfo);

      #region Q_REGION
      // Describes the H.264 unicast RTP/UDP stream for the same GUID and is registered after the
      // device type itself.
      MediaStream_RegInfo regInfo = new MediaStream_RegInfo
      {
          DeviceTypeGuid = devTypeInfo.DeviceTypeGuid,
          StreamFormat = Gardalor.Config.VideoStreamFormats.H264,
          ConnectionType = NetworkConnectionTypes.Unicast | NetworkConnectionTypes.RtpUdp
      };
      regInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Stream1H264 |
                                                  ChannelStreamTypes.PlaybackH264 |
                                                  ChannelStreamTypes.PlaybackMjpeg |
                                                  ChannelStreamTypes.PlaybackH264Detect |
                                                  ChannelStreamTypes.DetectionSubStream |
                                                  ChannelStreamTypes.Stream2H264;
      host.RegisterMediaStreamInfo(regInfo);
      #endregion
   }
    #endregion
}

namespace MideDor.DevCon.iCAM
{
    internal class iCam_S2_DetectionSubStream : iTech_IPe_PTZ_DetectionSubStream
    {
        #region Constructors

        public iCam_S2_DetectionSubStream(ConnectionParameters conParams,
                                          SubStreamParameters subParams)
            : base(conParams, subParams)
        {
        }

        #endregion
        #region Other Methods

        protected override int InitializeDataPort()
        {
            // The only change from the base sub-stream: its data port comes from this plugin's
            // DataPortDescriptor.
            return ConnectionHelper.GetExternalNetworkPort(ConParams, IcamDevicePlugin.DataPortDescriptor);
        }

        #endregion
    }
}
