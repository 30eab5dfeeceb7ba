/*
 * Acts as the plugin entry point that registers one camera model with the host. The static
 * constructor fills ModelNames with a single GUID-to-name entry and registers it in
 * DeviceTypeRegistry before any instance exists. Initialize then sets the logging manager and
 * registers the device type, its camera-service factory and two identical H.264 media stream
 * descriptions. The factory maps every stream type it sets to PortDiscoveryStream.
 * SequenceStepComparer supplies the RTP packet ordering rule that stream's receiver uses.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.Config;

public class MacroscopPlugin10 : IPlugin
{
    #region Константы

    public const string DeviceTypeGuidText = "5919C131-7955-4E2D-9CEA-AAF77600F86C";

    public const string BrandName = "DiGivi";

    #endregion

    public static Dictionary<Guid, string> ModelNames;

    static MacroscopPlugin10()
    {
        ModelNames = new Dictionary<Guid, string>();

        ModelNames.Add(new Guid(DeviceTypeGuidText), "CND-M1-(VFA10, DNR)");

        foreach (Guid lpGuid in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(lpGuid, ModelNames[lpGuid]);
        }
    }

    #region Реализация интерфейса IPlugin

    public Guid Id
    {
        // The plugin's own fixed identifier is distinct from the device type GUID in
        // DeviceTypeGuidText.
        get { return new Guid("3C039D65-B921-44DE-8104-8C40A7930E34"); }
    }

    public string Name
    {
        get { return BrandName; }
    }

    public String ProductName
    {
        get { return "Macroscop"; }
    }

    public void Initialize(IPluginHost host)
    {
        // This is set before registration, so the host's camera log manager is in place when the
        // device type is registered.
        LogFacade.LogManager = host.GetCamerasLogManager();

        RegisterDeviceType(host);
    }

    private void RegisterDeviceType(IPluginHost host)
    {
        DevType_RegInfo regInfo = new DevType_RegInfo();
        regInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        // This lookup succeeds because the static constructor added this key; a GUID absent from
        // ModelNames would throw KeyNotFoundException.
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = BrandName;

        regInfo.Capabilities = (DevType_Capabilities.SupportsMainStream) |
                               (DevType_Capabilities.SupportsAudio) |
                               (DevType_Capabilities.Ptz);

        regInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor };

        // Primary and PrimarySecondary always get PortDiscoveryStream. The extra and extra-archive
        // types are mapped only when exactly two sub-stream parameter sets are passed, so with one
        // set they stay unmapped.
        regInfo.GetCameraService = (conParam, subParams) =>
        {
            CameraService lpService = new CameraService(conParam, subParams);

            lpService.StreamProviderTypes[ChannelStreamTypes.Primary] =
            typeof(PortDiscoveryStream);

            lpService.StreamProviderTypes[ChannelStreamTypes.PrimarySecondary] =
            typeof(PortDiscoveryStream);

            if (subParams.Length == 2)
            {
                lpService.StreamProviderTypes[ChannelStreamTypes.ExtraStream] =
                typeof(PortDiscoveryStream);

                lpService.StreamProviderTypes[ChannelStreamTypes.ExtraArchiveStream] =
                typeof(PortDiscoveryStream);
            }

            return lpService;
        };

        host.RegisterDevType(regInfo);
        MediaStream_RegInfo stream = new MediaStream_RegInfo();
        stream.DeviceTypeGuid = new Guid(DeviceTypeGuidText);

        stream.StreamFormat = VideoStreamFormats.H264;
        stream.ConnectionType = NetworkConnectionTypes.AudioAndVideo;
        stream.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary |
        ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream;

        host.RegisterMediaStreamInfo(stream);

        MediaStream_RegInfo stream2 = new MediaStream_RegInfo();
        stream2.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        stream2.StreamFormat = VideoStreamFormats.H264;
        stream2.ConnectionType = NetworkConnectionTypes.AudioAndVideo;
        stream2.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary |
        ChannelStreamTypes.ExtraStream | ChannelStreamTypes.ExtraArchiveStream;
        host.RegisterMediaStreamInfo(stream2);
    }
    #endregion
}

/// <summary>
/// This receiver differs from its base only in how it decides whether a packet number follows the
/// previous one.
/// </summary>
internal class SequenceStepComparer : InterleavedRtspReceiver
{
    protected override bool IsNextSequence(int currPacketNumber, int prevPacketNumber)
    {
        // Counts as the next packet when the current number is exactly one above the previous, so
        // numbers are expected to rise by one each packet, with 16-bit wraparound. Example: prev
        // 4, curr 5 gives 1. The second clause also accepts a wrap from 65519 to 0.
        return (UInt16)(currPacketNumber - prevPacketNumber) == 1 ||
               (prevPacketNumber == 65519 && currPacketNumber == 0);
    }
}
