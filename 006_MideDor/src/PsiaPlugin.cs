/*
 * Registers the PSIA camera type with the plugin host. Before the class is first used, a static
 * constructor adds each model in the GUID-to-name table to DeviceTypeRegistry. Initialize installs
 * the host's camera log manager and then calls RegisterDevType. That method builds the
 * registration record and attaches a factory delegate that assembles a camera service for each
 * connection. It then registers the type and declares its media formats and stream types under the
 * same device GUID.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;



    public class PsiaPlugin : IPlugin
    {
      #region Constants
      
      /// <summary>
      /// The model table, the registration record and the media stream registration all parse this
      /// same GUID text, so changing it changes the device type everywhere at once.
      /// </summary>
      public const string DeviceGuidText = "CCC8B8FA-E814-4371-86AE-24D74368A675";
      public const string BrandName = "PSIA";

      /// <summary>
      /// Single-entry table from device type GUID to model name. RegisterDevType reads the name
      /// back by that GUID, so the key must stay present or the lookup throws KeyNotFoundException.
      /// </summary>
      private static readonly Dictionary<Guid, string> _devModelsNames =
        new Dictionary<Guid, string>()
        {
          { new Guid(DeviceGuidText), "PSIA camera" }
        };

      /// <summary>
      /// Runs once, before the first access to the class. Because an instance must exist before
      /// Initialize can be called, the model names are in DeviceTypeRegistry before the device type
      /// is registered.
      /// </summary>
      static PsiaPlugin()
      {
        foreach (Guid modelGuid in _devModelsNames.Keys)
          DeviceTypeRegistry.RegisterModel(modelGuid, _devModelsNames[modelGuid]);
      }

#endregion



      #region IPlugin implementation

      public Guid Id
      {
        // A new Guid is built on each call, but always from the same text, so the value never
        // changes.
        get { return new Guid("8B9D67C6-BDBC-403A-ADCE-2FC5E263226E"); }
      }

      public string Name
      {
        get { return BrandName; }
      }

      public string Description
      {
        get { return string.Empty; }
      }

      public void Initialize(IPluginHost host)
      {
        // Set before RegisterDevType runs, so logging from this point on goes through the host's
        // camera log manager.
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterDevType(host);
      }

      #endregion
      
      #region Other members

    private void RegisterDevType(IPluginHost host)
    {

      DevType_RegInfo devRegInfo = new DevType_RegInfo
      {
        DeviceTypeGuid = new Guid(DeviceGuidText)
      };
      devRegInfo.DevTypeModelName = _devModelsNames[devRegInfo.DeviceTypeGuid];
      devRegInfo.DevTypeBrandName = BrandName;


      // Flags are combined with bitwise OR, so naming a flag twice leaves the result unchanged.
      devRegInfo.Capabilities = DevType_Capabilities.DiscoverableByUdp |
                                  DevType_Capabilities.DiscoverableByOnvif |
                                    DevType_Capabilities.CanGetCamera |
                                      DevType_Capabilities.DiscoverableByOnvif |
                                        DevType_Capabilities.CanReset |
                                          DevType_Capabilities.CanGetRebootStatus |
                                           DevType_Capabilities.CanBeCreatedFromEmptyTemplate;

      // The HTTP port is the only external port declared for this device type.
      devRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortDescriptors.HttpPort };
      
      // The delegate is only stored here. It runs later, on each camera service request, with that
      // camera's connection and sub-stream parameters.
      devRegInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
      {
        CameraServiceProvider camService = new CameraServiceProvider(conParam, subParams)
        {
          HTTPHandler = new HttpHandler(conParam),
          EventsHandler = new EventsHandler(conParam)
        };
        
        // Two fixed entries map the audio and alarm channel types to handler classes before any
        // per-sub-stream entries are added.
        camService.SubStreamTypeToClassMap[Gardalor.IpDevices.ChannelStreamTypes.ChannelTypeAudio] = typeof(MideDor.DevCon.PSIA.IO.Psia_AlarmSubStream);
        camService.SubStreamTypeToClassMap[Gardalor.IpDevices.ChannelStreamTypes.ChannelTypeAlarms] = typeof(AnalystAlarmStreamBase);

        // For each sub-stream, the derived extra and analytics stream types both get
        // RecordingStreamHandler. Because these assignments come after the fixed entries, a
        // derived type equal to the audio or alarm type replaces that entry. With an empty array,
        // only the two fixed entries remain.
        foreach (SubStreamParameters subStreamParams in subParams)
        {
          ChannelStreamTypes extraStreamType = StreamTypeMapper.GetCorrespondingExtraStream(subStreamParams.StreamType);
          ChannelStreamTypes analyticsStreamType = StreamTypeMapper.GetCorrespondingAnalyticsStream(subStreamParams.StreamType);

          camService.SubStreamTypeToClassMap[extraStreamType] = typeof(RecordingStreamHandler);
          camService.SubStreamTypeToClassMap[analyticsStreamType] = typeof(RecordingStreamHandler);
        }

        return camService;
      };


      // The type is registered first, and its media streams are then declared under the same GUID.
      host.RegisterDevType(devRegInfo);

      // Declares MPEG-4, MJPEG and H.264 over TCP. The stream types are primary, secondary and
      // subsidiary streams in plain, constant and variable bitrate forms, plus alarms and audio.
      // Both parameter arrays hold four default-valued entries.
      MediaStreamRegistrationExtensions.RegisterMediaStreams(host,
                          new Guid(DeviceGuidText),
                          new VideoStreamFormats[] { VideoStreamFormats.Mpeg4, VideoStreamFormats.MJPEG, VideoStreamFormats.H264 },
                          NetworkConnectionTypes.Tcp,
                          new MediaStream_Capabilities
                          {
                            SupportedStreamTypes =  ChannelStreamTypes.ChannelTypePrimary | ChannelStreamTypes.ChannelTypePrimaryConstBitrate | ChannelStreamTypes.ChannelTypePrimaryVarBitRate |
                                                    ChannelStreamTypes.ChannelTypeSecondary | ChannelStreamTypes.ChannelTypeSecondaryConstBitrate | ChannelStreamTypes.ChannelTypeSecondaryVarBitRate |
                                                    ChannelStreamTypes.ChannelTypeSubsidiary | ChannelStreamTypes.ChannelTypeSubsidiaryConstBitrate | ChannelStreamTypes.ChannelTypeSubsidiaryVarBitRate |
                                                    ChannelStreamTypes.ChannelTypeAlarms | ChannelStreamTypes.ChannelTypeAudio,
                            SupportedExtraParameters = new DeviceParameters[4],
                            SupportedDeviceParameters = new DeviceParameters[4]
                          });
    }

#endregion
  }
