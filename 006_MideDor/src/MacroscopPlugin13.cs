/*
 * Registers two TVT camera models with the host so that it can create cameras for them. The static
 * constructor fills ModelNamesById and registers each model with DeviceTypeRegistry before any
 * member runs, and the registration methods rely on this when they look up names by GUID.
 * Initialize sets the logging manager and then registers each device type. Each type gets a
 * factory that builds a CameraService with a driver class per stream type, plus a
 * MediaStream_RegInfo describing MJPEG over HTTP. Both aliases at the top name MjpegStream6, so
 * every mapped stream uses that one class.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.Util;
using Gardalor.RealTimeFrameProviding;
using MjpegStreamHandler = MjpegStream6;
using Mpeg4StreamHandler = MjpegStream6;

/// <summary>
/// Сборка-плагин с типами устройств камер 
/// </summary>
public class MacroscopPlugin13 : IPlugin
{
    /// <summary>
    /// Device type GUID strings; the same constants are parsed in the static constructor and in
    /// both registration methods, so the dictionary keys match.
    /// </summary>
    public const string Td9322TypeGuid = "C0688821-4E4E-4E21-A630-76792BF9FD27";
    public const string Td2304TypeGuid = "D2948912-78FE-403C-B860-04E377C07534";
    public const string BRAND_NAME = "TVT";
    /// <summary>
    /// Список моделей устройств
    /// </summary>
    public static Dictionary<Guid, string> ModelNamesById;

    /// <summary>
    /// Ид-р плагина
    /// </summary>
    public Guid Id
    {
        // Builds a new Guid on each call, always with the same value.
        get { return new Guid("9DC15232-A38D-4000-8954-ECD4CCC54AAF"); }
    }

    /// <summary>
    /// Наименование плагина
    /// </summary>
    public string Name
    {
        get { return BRAND_NAME; }
    }

    /// <summary>
    /// Вендор плагина
    /// </summary>
    public string Vendor
    {
        get { return "Macroscop"; }
    }
    
    /// <summary>
    /// Метод вызывается вышестоящим софтом. Точка входа в плагин.
    /// </summary>
    /// <param name="host">Контейнер с методами авторизации</param>
    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterDevType_0(host);
        RegisterDevType_1(host);
    }

    private void RegisterDevType_0(IPluginHost host)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo { DeviceTypeGuid = new Guid(Td2304TypeGuid) };
        // Throws KeyNotFoundException if the GUID is absent; the static constructor adds both
        // model GUIDs.
        regInfo.DevTypeModelName = ModelNamesById[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BRAND_NAME;
        regInfo.Capabilities = DevType_Capabilities.Video
                               | DevType_Capabilities.HttpAddressable
                               | DevType_Capabilities.MultiStream;
        regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NvrTypeRegistration.LtvNvrDataPortDescriptor };
        // Factory the host calls per camera: Primary always maps to MjpegStream6, and ExtraStream
        // does only when exactly two substream parameter sets are given.
        regInfo.GetCameraService = (conParam, subParams) =>
            {
                CameraService cam = new CameraService(conParam, subParams);
                cam.StreamClasses[ChannelStreamTypes.Primary] = typeof(MjpegStreamHandler);
                if (subParams.Length == 2)
                {
                    cam.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(MjpegStreamHandler);
                }
                return cam;
            };

        host.RegisterDevType(regInfo);
        MediaStream_RegInfo inf = new MediaStream_RegInfo
                                      {
                                          DeviceTypeGuid = new Guid(Td2304TypeGuid),
                                          StreamFormat = VideoStreamFormats.MJPEG,
                                          ConnectionType = NetworkConnectionTypes.Http
                                      };
        // Advertises both Primary and ExtraStream, matching the two mappings this model's factory
        // can make.
        inf.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        MediaStream_RegInfo regInfo1 = inf;

        host.RegisterMediaStreamInfo(regInfo1);        
    }

    private void RegisterDevType_1(IPluginHost host)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo { DeviceTypeGuid = new Guid(Td9322TypeGuid) };
        regInfo.DevTypeModelName = ModelNamesById[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BRAND_NAME;
        regInfo.Capabilities = DevType_Capabilities.Video
                               | DevType_Capabilities.HttpAddressable;
        // Only this model lists resolutions; TD-2304SS-C leaves AvailableResolutions unset here.
        regInfo.AvailableResolutions = GetResolutions();
        regInfo.GetCameraService = (conParam, subParams) =>
        {
            CameraService cam = new CameraService(conParam, subParams);

            // Reads subParams[0] without a length check, so the host must pass at least one
            // substream. Only when it is MJPEG is Main mapped, to the MJPEG driver MjpegStream6 (the
            // Mpeg4StreamHandler alias names that same class).
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
            {
                cam.StreamClasses[ChannelStreamTypes.Primary] = typeof(Mpeg4StreamHandler);
            }
            return cam;
        };

        host.RegisterDevType(regInfo);

        MediaStream_RegInfo regInfo1 = new MediaStream_RegInfo
                                       {
                                           DeviceTypeGuid = new Guid(Td9322TypeGuid),
                                           StreamFormat = VideoStreamFormats.MJPEG,
                                           ConnectionType = NetworkConnectionTypes.Http
                                       };
        // Only Primary is advertised for this model, and Get_MJPEG_FPS is offered as its one extra
        // parameter.
        regInfo1.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;
        regInfo1.Capabilities.SupportedExtraParameters = new[] { DeviceParameters.Get_MJPEG_FPS };

        host.RegisterMediaStreamInfo(regInfo1);
    }

    /// <summary>
    /// Builds a new list on every call with four fixed sizes, from 320x240 up to 1920x1080.
    /// </summary>
    private static List<Resolution> GetResolutions()
    {
        var list = new List<Resolution>
                       {
                           new Resolution(320,240),
                           new Resolution(640,480),
                           new Resolution(1280, 720),
                           new Resolution(1920, 1080),
                       };
        return list;
    }

    /// <summary>
    /// Runs once before the type is first used, so ModelNamesById is filled before Initialize looks
    /// names up; Add would throw on a duplicate GUID.
    /// </summary>
    static MacroscopPlugin13()
    {
        ModelNamesById = new Dictionary<Guid, string>();
        ModelNamesById.Add(new Guid(Td9322TypeGuid), "TD-9322");
        ModelNamesById.Add(new Guid(Td2304TypeGuid), "TD-2304SS-C");

        // Registers each model name with DeviceTypeRegistry; the dictionary is only read inside
        // the loop, so enumerating its keys is valid.
        foreach (var guid in ModelNamesById.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid, ModelNamesById[guid]);
        }
    }
}
