/*
 * Registers one device type with the host. A static constructor adds the single model GUID and
 * name to ModelNames and to DeviceTypeRegistry. Initialize, called by the host, sets the shared
 * log manager and then registers the device type together with two media stream formats. The
 * device registration carries factories rather than instances: discovery kits and camera services
 * are built only when the host invokes the lambdas. Both stream registrations share the device
 * type GUID.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.AK.Detection;
using MacroscopDeviceFinder = UpnpFinder;

/// <summary>
/// Macroscop
/// </summary>
public class MacroscopPlugin29 : IPlugin
{
    #region Fields

    public const string DeviceTypeGuidText = "43BA3BAC-0546-4CFB-A067-41824A2AB02D";

    public const string BrandName = "VIDSTAR";

    /// <summary>
    /// Filled once by the static constructor; RegisterDevices looks up the model name by
    /// DeviceTypeGuidText, so that key must stay present or the lookup throws.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames;

    #endregion

    #region Constructors

    static MacroscopPlugin29()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(DeviceTypeGuidText), "VSx-xxxxxx");
        foreach (Guid modelGuid in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(modelGuid, ModelNames[modelGuid]);
        }
    }

    #endregion

    #region IPlugin Members

    /// <summary>
    /// Builds a new Guid on each read, always from the same text, so the value stays stable.
    /// </summary>
    public Guid Id => new Guid("76387B84-0DE7-4D20-91BA-E807A09F272B");

    public string Name => BrandName;

    public string Vendor => "Macroscop";

    public void Initialize(IPluginHost host)
    { 
        // Set before any registration runs.
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterDevices(host);
    }

    #endregion

    #region Private Methods

    private void RegisterDevices(IPluginHost pluginHost)
    {
        DevType_RegInfo RegInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(DeviceTypeGuidText),
            GetDiscoveryKit = () => new SingleFinderDiscoveryKit(new MacroscopDeviceFinder(), new System.Net.NetworkCredential("admin", "admin")),
            DevTypeModelName = ModelNames[new Guid(DeviceTypeGuidText)],
            DevTypeBrandName = BrandName,
            Capabilities = DevType_Capabilities.WebInterfaceSupported | DevType_Capabilities.WebCredentialsSupported | DevType_Capabilities.SoundOutputSupported,
            ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>
            {
                NetworkPortCatalog.DefaultPortDescriptor
            },
            GetCameraService = (conParam, subParams) =>
            {
                var param = new CameraService(conParam, subParams);

                param.StreamClasses[ChannelStreamTypes.MdStream] = typeof(AK_DetectionSubStream);
                param.StreamClasses[ChannelStreamTypes.Primary] = typeof(AkSubStream);

                // ExtraStream gets a stream class only when exactly two substream parameter
                // entries are passed; with one or three, only MdStream and Primary are mapped.
                if (subParams.Length == 2)
                    param.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(AkSubStream);

                return param;
            }
        };
        pluginHost.RegisterDevType(RegInfo);

        MediaStream_RegInfo mediaStreamRegInfo01 = new MediaStream_RegInfo();
        mediaStreamRegInfo01.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        // The MJPEG and MPEG4 registrations differ only in StreamFormat; both list MdStream,
        // Primary and ExtraStream as supported.
        mediaStreamRegInfo01.StreamFormat = VideoStreamFormats.MJPEG;
        mediaStreamRegInfo01.ConnectionType = NetworkConnectionTypes.Codec;
        mediaStreamRegInfo01.Capabilities.SupportedStreamTypes = ChannelStreamTypes.MdStream | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        pluginHost.RegisterMediaStreamInfo(mediaStreamRegInfo01);

        MediaStream_RegInfo mediaStreamRegInfo02 = new MediaStream_RegInfo();
        mediaStreamRegInfo02.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        mediaStreamRegInfo02.StreamFormat = VideoStreamFormats.MPEG4;
        mediaStreamRegInfo02.ConnectionType = NetworkConnectionTypes.Codec;
        mediaStreamRegInfo02.Capabilities.SupportedStreamTypes = ChannelStreamTypes.MdStream | ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        pluginHost.RegisterMediaStreamInfo(mediaStreamRegInfo02);
    }

    #endregion

}
