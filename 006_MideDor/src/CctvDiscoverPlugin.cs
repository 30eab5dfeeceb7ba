/*
 * Registers the HD-730QPI camera model with the host and supplies a camera-service factory for it.
 * The static constructor fills ModelNames and the model catalog. Initialize then gives LogFacade
 * the host's camera log manager and registers one device type and one MPEG4 stream description
 * under the same device GUID. The factory runs later, once per camera, and picks the stream
 * provider class from the formats of that camera's substreams.
 */
using System;
using System.Collections.Generic;

using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor;

public class CctvDiscoverPlugin : IPlugin
{
    public const string CctvDiscoverDeviceGuid = "281A57C5-77B5-49C0-8607-23D06626053E";
    public const string DevTypeName = "CCTV Discover";
    public static Dictionary<Guid, string> ModelNames;

    #region static constructor
    /// <summary>
    /// The model is added to both ModelNames and the model catalog (DeviceTypeRegistry).
    /// </summary>
    static CctvDiscoverPlugin()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(CctvDiscoverDeviceGuid), "HD-730QPI");
        DeviceTypeRegistry.RegisterModel(new Guid(CctvDiscoverDeviceGuid), "HD-730QPI");

        {
            // The loop registers every entry of ModelNames with DeviceTypeRegistry, including the
            // pair added by the direct call just above.
            foreach (var guid in ModelNames.Keys)
                DeviceTypeRegistry.RegisterModel(guid, ModelNames[guid]);
        }
    }
    #endregion
    public Guid Id
    {
        get { return new Guid("948032C9-F786-4151-AEEE-AAD6BD47F2F7"); }
    }
    public string Name
    {
        get { return DevTypeName; }
    }
    public string VendorName
    {
        get { return "Macroscop"; }
    }

    public void Initialize(IPluginHost host)
    {
        // The log manager is assigned before RegisterMyDevTypes, so it is set before any
        // registration of this plugin reaches the host.
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterMyDevTypes(host);
    }


    void RegisterMyDevTypes(IPluginHost host)
    {
        {
            var info = new DevType_RegInfo();
            info.DeviceTypeGuid = new Guid(CctvDiscoverPlugin.CctvDiscoverDeviceGuid);
            // Looked up with the GUID the static constructor added, so the key is present by the
            // time this runs.
            info.DevTypeModelName = CctvDiscoverPlugin.ModelNames[info.DeviceTypeGuid];
            info.DevTypeBrandName = CctvDiscoverPlugin.DevTypeName;
            info.Capabilities = Gardalor.IpDevices.Registration.DevType_Capabilities.SupportsMainStream |
                        Gardalor.IpDevices.Registration.DevType_Capabilities.SupportsSubStream;
            // Called per camera with its connection and substream parameters. Formats other than
            // MPEG4 leave the matching slots in StreamClasses as CameraService set them.
            info.GetCameraService = (cParams, subParams) =>
            {
                var service = new CameraService(cParams, subParams);
                #region serviceChooser
                // Reads subParams[0] without a length check, so the array must hold at least one
                // entry. A single MPEG4 substream fills only the two primary slots.
                if (subParams[0].StreamFormat == VideoStreamFormats.MPEG4)
                {
                    service.StreamClasses[ChannelStreamTypes.Primary] = typeof(CameraStreamProvider6);
                    service.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(CameraStreamProvider6);
                }

                // The extra slots are filled only when there are exactly two substreams and the
                // second is MPEG4. With three entries this branch is skipped entirely.
                if (subParams.Length == 2 && subParams[1].StreamFormat == VideoStreamFormats.MPEG4)
                {
                    service.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(CameraStreamProvider6);
                    service.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(CameraStreamProvider6);
                }
                #endregion
                return service;
            };

            host.RegisterDevType(info);

        }
        {
            // The single stream description registers MPEG4 over HTTP, which is the only format
            // the factory above maps to CameraStreamProvider6.
            var info = new MediaStream_RegInfo();
            info.DeviceTypeGuid = new Guid(CctvDiscoverPlugin.CctvDiscoverDeviceGuid);
            info.StreamFormat = VideoStreamFormats.MPEG4;
            info.ConnectionType = NetworkConnectionTypes.Http;
            info.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
            info.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
            info.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
            host.RegisterMediaStreamInfo(info);
        }
    }
}
