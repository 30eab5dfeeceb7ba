/*
 * Registers one device type with the plugin host. The static constructor adds its model GUID and
 * name to DeviceTypeRegistry. Initialize points camera logging at the host, then registers the
 * type and two media stream descriptions. The type's factory builds a CameraService for each
 * connection, attaches PTZ and digital output controllers, and maps each stream type to a stream
 * class. The device type GUID text links the type record, both stream records and the model
 * dictionary.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Dynacolor.IO;

// ReSharper disable once CheckNamespace

public class DynacolorPlugin : IPlugin
{
  public const string DeviceTypeGuidText = "8D228B00-F99F-4BE3-9287-9D9C203916DB";
  public const string PluginName = "Dynacolor";

  /// <summary>
  /// Filled by the static constructor, which runs before any member is used, so RegisterCameras
  /// always finds its entry here.
  /// </summary>
  public static Dictionary<Guid, string> ModelNamesByGuid;
  static DynacolorPlugin()
  {
    ModelNamesByGuid = new Dictionary<Guid, string>();
    ModelNamesByGuid.Add(new Guid(DeviceTypeGuidText), "DynacolorCam");
    // Registers every model in the dictionary; with the single entry added above, that is one
    // model.
    foreach (var guid in ModelNamesByGuid.Keys)
    {
      DeviceTypeRegistry.RegisterModel(guid, ModelNamesByGuid[guid]);
    }
  }
  public Guid Id
  {
    // A new Guid is built on each read, but from the same text, so the plugin's identity stays
    // constant.
    get { return new Guid("0E60A74B-DBEA-488E-8B2D-A877CAD2365C"); }
  }

  public string Name
  {
    get { return PluginName; }
  }

  public string SourceName
  {
    get { return "Macroscop"; }
  }

  public void Initialize(IPluginHost host)
  {
    // Sets the static log manager used through LogFacade before the device type is registered.
    LogFacade.LogManager = host.GetCamerasLogManager();
    RegisterCameras(host);
  }

  private void RegisterCameras(IPluginHost host)
  {
    var devModelInfo = new DevType_RegInfo
    {
      DeviceTypeGuid = new Guid(DeviceTypeGuidText),
      DevTypeModelName = ModelNamesByGuid[new Guid(DeviceTypeGuidText)],
      DevTypeBrandName = PluginName,
      Capabilities =
      (DevType_Capabilities.EventStreamSupported | 
       DevType_Capabilities.DigitalInputs | 
       DevType_Capabilities.DigitalOutputs | 
       DevType_Capabilities.Ptz |
       DevType_Capabilities.RelaysPollingSupport),
      ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>()
      {
        NetworkPortCatalog.DefaultPortDescriptor
      },
      GetCameraService = (conParam, subParams) =>
      {
        // The host calls this factory with connection parameters and sub-parameters; each call
        // builds a new service with its own PTZ and IO controllers.
        var srv = new CameraService(conParam, subParams)
        {
          PtzController = new DynacolorPtzControl(conParam),
          DigitalOutputsController = new DynacolorIoController(conParam)
        };

        // Event, extra, primary and motion-detection stream types always get a class; all but the
        // event stream share one class.
        srv.StreamClasses[ChannelStreamTypes.Event] = typeof(Dynacolor_IO_SubStream);
        srv.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(DynacolorMotionDetectionStream);
        srv.StreamClasses[ChannelStreamTypes.Primary] = typeof(DynacolorMotionDetectionStream);
        srv.StreamClasses[ChannelStreamTypes.MdStream] = typeof(DynacolorMotionDetectionStream);
        // Audio and auxiliary video get a class only when exactly two sub-parameters are given.
        // For example, a length of 1 or 3 leaves them unmapped, although both media stream records
        // list them as supported.
        if (subParams.Length == 2)
        {
          srv.StreamClasses[ChannelStreamTypes.Audio] = typeof(DynacolorMotionDetectionStream);
          srv.StreamClasses[ChannelStreamTypes.VideoAux] = typeof(DynacolorMotionDetectionStream);
        }

        return srv;
      }
    };
    host.RegisterDevType(devModelInfo);

    //RTP
    host.RegisterMediaStreamInfo(new MediaStream_RegInfo
    {
      DeviceTypeGuid = new Guid(DeviceTypeGuidText),
      StreamFormat = Gardalor.Config.VideoStreamFormats.H264,
      ConnectionType = NetworkConnectionTypes.IP,
      Capabilities =
      {
        SupportedStreamTypes = ChannelStreamTypes.Event |
                               ChannelStreamTypes.ExtraStream |
                               ChannelStreamTypes.Primary |
                               ChannelStreamTypes.MdStream |
                               ChannelStreamTypes.Audio |
                               ChannelStreamTypes.VideoAux,
        SupportedExtraParameters = new DeviceParameters[2],
        SupportedDeviceParameters = new DeviceParameters[2]
      }
    });

    // Second record for the same type: MJPEG over HTTP, next to the H.264 over IP record above,
    // with the same stream types and two-slot parameter arrays.
    host.RegisterMediaStreamInfo(new MediaStream_RegInfo
    {
      DeviceTypeGuid = new Guid(DeviceTypeGuidText),
      StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG,
      ConnectionType = NetworkConnectionTypes.Http,
      Capabilities =
      {
        SupportedStreamTypes = ChannelStreamTypes.Event |
                               ChannelStreamTypes.ExtraStream |
                               ChannelStreamTypes.Primary |
                               ChannelStreamTypes.MdStream |
                               ChannelStreamTypes.Audio |
                               ChannelStreamTypes.VideoAux,
        SupportedExtraParameters = new DeviceParameters[2],
        SupportedDeviceParameters = new DeviceParameters[2]
      }
    });
  }
}
