/*
 * Registers the QTECH QVC-A2SBR22IPC camera type with the plugin host. The static constructor puts
 * the model name from the GUID table into DeviceTypeRegistry, and Initialize then calls the static
 * RegisterDevType. That method fills the registration record and attaches a factory delegate that
 * builds a camera service with a stream-type-to-class table. It then registers the type and
 * declares H.264 and MJPEG over TCP for the same GUID. No log manager is set here.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using MideDor.DevCon.QTech.Models.Qvc_A2Sbr22Ipc.Alarms;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using CameraServiceProvider = Gardalor.IpDevices.Registration.CameraService;

    class QTechPlugin : IPlugin
    {
      #region Constants
      
      private const string _devBrandName = "QTECH";
      /// <summary>
      /// The model GUID also serves as the device type GUID. RegisterDevType uses it both as
      /// DeviceTypeGuid and as the key into the name table.
      /// </summary>
      private const string _caseQvcA2sbr22Ipc_devModelGuid = "5357C530-7BE6-4B54-B342-D7866EE57B1F";

      private static readonly Dictionary<Guid, string> _devModelsNames =
        new Dictionary<Guid, string>()
        {
          { new Guid(_caseQvcA2sbr22Ipc_devModelGuid), "QVC-A2SBR22IPC" }
        };

      /// <summary>
      /// Runs before the first instance is created, so the model is known to DeviceTypeRegistry
      /// before Initialize registers the type.
      /// </summary>
      static QTechPlugin()
      {
        foreach (Guid modelGuid in _devModelsNames.Keys)
          DeviceTypeRegistry.RegisterModel(modelGuid, _devModelsNames[modelGuid]);
      }
      
      #endregion



      #region IPlugin implementation

      public Guid Id
      {
        get { return new Guid("8C3D47E5-AF38-440E-AE83-DBC4A027FDBC"); }
      }

      public string Name
      {
        get { return _devBrandName; }
      }

      public string Description
      {
        get { return String.Empty; }
      }

      #endregion


      #region Registration

      public void Initialize(IPluginHost host)
      {
        RegisterDevType(host);
      }


      /// <summary>
      /// Static because it uses only static members and the host argument.
      /// </summary>
      private static void RegisterDevType(IPluginHost host)
      {
        Guid devTypeGuid = new Guid(_caseQvcA2sbr22Ipc_devModelGuid);

        DevType_RegInfo devRegInfo = new DevType_RegInfo
        {
          DeviceTypeGuid = devTypeGuid,
          DevTypeBrandName = _devBrandName,
          DevTypeModelName = _devModelsNames[devTypeGuid]
        };


        devRegInfo.Capabilities =   DevType_Capabilities.Discovery
                                  | DevType_Capabilities.HasOnvifService
                                  | DevType_Capabilities.IsCamera;

        // The catalog's default descriptor is the only external port.
        devRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };
          
        // Stored for later use. Each call builds a new service for one connection and its
        // sub-streams.
        devRegInfo.GetCameraService = delegate (ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
          CameraServiceProvider camService =
            new CameraServiceProvider(conParam, subParams);

          // The motion-detection stream goes to the alarm sub-stream class. This entry is written
          // before the loop, so a sub-stream whose derived type is MdStream replaces it with the
          // unknown-stream class.
          camService.StreamClasses[ChannelStreamTypes.MdStream] = typeof(QtechQvc_A2Sbr22Ipc_AlarmSubStream);

          // Each sub-stream's primary and secondary channel types map to the same generic class.
          // An empty array leaves only the MdStream entry.
          foreach (SubStreamParameters subStreamParams in subParams)
          {
            ChannelStreamTypes extraStreamType = StreamTypeExtensions.ToPrimaryChannelType(subStreamParams.StreamType);
            ChannelStreamTypes analyticsStreamType = StreamTypeExtensions.ToSecondaryChannelType(subStreamParams.StreamType);

            camService.StreamClasses[extraStreamType] = typeof(QtechQvc_A2Sbr22Ipc_UnknownSubStream);
            camService.StreamClasses[analyticsStreamType] = typeof(QtechQvc_A2Sbr22Ipc_UnknownSubStream);
          }

          return camService;
        };

        host.RegisterDevType(devRegInfo);

        // Stream types are a bitwise OR of primary, extra and motion-detection streams. No
        // parameter arrays are set, so those properties keep the defaults of
        // MediaStream_Capabilities.
        MediaStreamRegistrationExtensions.RegisterMediaStreams(
          host,
          devTypeGuid, 
          new VideoStreamFormats[] { VideoStreamFormats.H264, VideoStreamFormats.MJPEG }, 
          NetworkConnectionTypes.Tcp, 
          new MediaStream_Capabilities
          {
            SupportedStreamTypes =  ChannelStreamTypes.Primary |
                                    ChannelStreamTypes.ExtraStream |
                                    ChannelStreamTypes.MdStream
          });
      }


      #endregion
    }
