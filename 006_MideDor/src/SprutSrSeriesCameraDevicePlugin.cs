/*
 * Registers the SR camera device type with the plugin host. The static constructor builds the TCP
 * port descriptor that EcholotAudioStream reads its port from, and it adds the single supported
 * model to DeviceTypeRegistry. It runs before any static member is used, so the model table is
 * filled before Initialize reads it. Initialize sets the log manager from the host, then registers
 * the device type and its media stream format.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using Basic.Exceptions;

internal class SprutSrSeriesCameraDevicePlugin : IPlugin
{        
    public const string DeviceTypeGuidText = @"7C90A9E7-2EC9-4B66-83E8-4041CE6C8383";
    public const string DeviceBrandName = "Sprut";

    /// <summary>
    /// Keyed by device type GUID; RegisterCameraDeviceFormats looks up the model name by the same
    /// GUID, so removing the entry makes that lookup throw KeyNotFoundException.
    /// </summary>
    public static Dictionary<Guid, string> _dictOfSupportedModelInfo = new Dictionary<Guid, string>();
    private const int _externalNetworkPort = 9930;
    public static ExternalNetworkPortDescriptor ExternalPortDescriptor;

    static SprutSrSeriesCameraDevicePlugin()
    {
        // The same port value is passed twice; this descriptor is shared with EcholotAudioStream
        // and listed in the device registration.
        ExternalPortDescriptor = new ExternalNetworkPortDescriptor(_externalNetworkPort, _externalNetworkPort, "EcholotAudioPortName", "EcholotAudioPortComment",
                                                 NetworkPortType.Uncranked, ProtocolType.Tcp);

        _dictOfSupportedModelInfo.Add(new Guid(DeviceTypeGuidText), @"SR - series");

        foreach (Guid key in _dictOfSupportedModelInfo.Keys)
        {
            DeviceTypeRegistry.RegisterModel(key, _dictOfSupportedModelInfo[key]);
        }
    }
        
    public Guid Id
    {
        get
        {
            // A new Guid is built on each read, but every read yields the same value.
            return new Guid(@"847A6CB5-FE11-4705-8D75-94FDA46D7403");
        }
    }

    public string Name
    {
        get
        {
            return DeviceBrandName;
        }
    }

    public string Description
    {
        get
        {
            return string.Empty;
        }
    }

    public void Initialize(IPluginHost host)
    {
        // Set first, before any registration code runs.
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterCameraDeviceFormats(host);
    }

    private static void RegisterCameraDeviceFormats(IPluginHost host)
    {
        var commonRegInfo = new DevType_RegInfo
                            {
                                DeviceTypeGuid = new Guid(DeviceTypeGuidText)
                            };
        commonRegInfo.DevTypeModelName = _dictOfSupportedModelInfo[commonRegInfo.DeviceTypeGuid];
        commonRegInfo.DevTypeBrandName = DeviceBrandName;
        commonRegInfo.Capabilities = DevType_Capabilities.Ptz | DevType_Capabilities.SoundFromCamera | DevType_Capabilities.Archive;
        commonRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { ExternalPortDescriptor };
        // Called by the host for each camera; both the main live and the main archive channel map
        // to EcholotAudioStream, so both resolve to the same TCP audio stream class.
        commonRegInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
                                         {
                                             var deviceInfoProvider = new CommonDeviceInfoProvider(conParam, subParams);
                                             deviceInfoProvider.CameraChannelTypes[ChannelStreamTypes.MainStreamLive] = typeof(EcholotAudioStream);
                                             deviceInfoProvider.CameraChannelTypes[ChannelStreamTypes.MainStreamArchive] = typeof(EcholotAudioStream);
                                             return deviceInfoProvider;
                                         };
        host.RegisterDevType(commonRegInfo);

        var managedMediaRegInfo =
            new MediaStream_RegInfo
            {
                DeviceTypeGuid = new Guid(DeviceTypeGuidText),
                StreamFormat =  VideoStreamFormats.H264,
                ConnectionType = NetworkConnectionTypes.GardalorVideoServer
            };
        // The flags are combined with bitwise OR, declaring both main stream kinds for the H264
        // registration.
        managedMediaRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.MainStreamLive | ChannelStreamTypes.MainStreamArchive;
        MediaStream_RegInfo manMediaRegInfo = managedMediaRegInfo;
        host.RegisterMediaStreamInfo(manMediaRegInfo);
    }
}
