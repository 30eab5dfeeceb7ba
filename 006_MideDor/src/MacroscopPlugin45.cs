/*
 * Registers one device type with the plugin host. The static constructor fills a table of model
 * names and registers each model with DeviceTypeRegistry. Initialize then registers the device
 * type, whose camera-service factory sends both the primary and custom stream types to one alarm
 * sub-stream class. After that it registers MJPEG-over-TCP media stream info under the same GUID.
 */
using Gardalor;
using System;
using System.Collections.Generic;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Basic.Helpers;

internal class MacroscopPlugin45 : IPlugin
{
    private const string BrandName = "Concept Smoke Screen";

    private const string DeviceTypeId = "548E200C-CC79-4A73-8C20-9B526D8B0E29";

    private static readonly Dictionary<Guid, string> ModelNames;

    /// <summary>
    /// Each read builds a new Guid from the constant, so every call returns an equal value.
    /// </summary>
    public Guid Id => new Guid(DeviceTypeId);

    public string Name => BrandName;

    public string Vendor => "Macroscop";

    /// <summary>
    /// This runs once, before any member of the type is used, so ModelNames already holds the GUID
    /// by the time RegisterDeviceType looks it up.
    /// </summary>
    static MacroscopPlugin45()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(DeviceTypeId), "IP Card");
        foreach (Guid key in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(key, ModelNames[key]);
        }
    }

    public void Initialize(IPluginHost host)
    {
        RegisterDeviceType(host);
    }

    private static void RegisterDeviceType(IPluginHost host)
    {
        Guid guid = new Guid(DeviceTypeId);
        DevType_RegInfo regInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = guid,
            DevTypeBrandName = BrandName,
            DevTypeModelName = ModelNames[guid],
            Capabilities = (DevType_Capabilities.DigitalOutputs | DevType_Capabilities.DigitalOutputs),
            GetCameraService = delegate(ConnectionParameters conParameters, SubStreamParameters[] subParameters)
            {
                // The factory runs for each camera and builds a fresh CameraService. It maps both
                // stream types that SupportedStreamTypes declares below.
                var service = new CameraService(conParameters, subParameters);
                service.SubStreamTypes[ChannelStreamTypes.CustomStreamType] = typeof(MideDor.DevCon.ConceptSmokeScreen.IO.IpCardAlarmSubStream);
                service.SubStreamTypes[ChannelStreamTypes.Primary] = typeof(MideDor.DevCon.ConceptSmokeScreen.IO.IpCardAlarmSubStream);
                return service;
            }
        };
        host.RegisterDevType(regInfo);
        var mediaStreamInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = regInfo.DeviceTypeGuid,
            StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.TCP,
            Capabilities =
            {
                SupportedStreamTypes = (ChannelStreamTypes.Primary | ChannelStreamTypes.CustomStreamType)
            }
        };
        host.RegisterMediaStreamInfo(mediaStreamInfo);
    }
}
