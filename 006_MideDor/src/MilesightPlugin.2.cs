/*
 * Registers one camera model with the host. The static constructor adds its GUID and model name to
 * the dictionary and registers the model with DeviceTypeRegistry. Initialize builds the
 * device-type record with brand, capabilities, microSD storage, the archive stream's playback
 * speeds and the default port. It also sets a factory delegate that creates a CameraService and
 * maps each stream type to a source class. Once the device type is registered, the H.264, H.265
 * and MxPEG formats are registered over RTSP for the same GUID.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;

internal class MilesightPlugin : IPlugin
{
    private const string BrandName = "Milesight";

    private const string F100S92Guid = "C01888E7-C8A5-48F2-80AC-2C4BFD8E6DDC";

    /// <summary>
    /// RegisterDevType looks up the model name here by GUID, so the entry added in the static
    /// constructor must exist or the indexer throws KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<Guid, string> SuppordetModels = new Dictionary<Guid, string>();

    static MilesightPlugin()
    {
        SuppordetModels.Add(new Guid(F100S92Guid), "MS-C2972-xxx");

        foreach (var id in SuppordetModels.Keys)
        {
            DeviceTypeRegistry.RegisterModel(id, SuppordetModels[id]);
        }
    }

    /// <summary>
    /// Builds a new Guid on each read, always from the same literal, so the value never changes.
    /// </summary>
    public Guid PluginId => new Guid("8253451A-78CF-4833-B4C3-267ED5F10958");

    Guid IPlugin.Id => PluginId;

    public string Name => BrandName;

    public string Description => string.Empty;

    public void Initialize(IPluginHost host)
    {
        RegisterDevType(host);
    }

    private void RegisterDevType(IPluginHost host)
    {
        var f100s92Guid = new Guid(F100S92Guid);
        var devTypeInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = f100s92Guid
        };

        devTypeInfo.DevTypeModelName = SuppordetModels[devTypeInfo.DeviceTypeGuid];
        devTypeInfo.DevTypeBrandName = BrandName;
        devTypeInfo.Capabilities = DevType_Capabilities.HasArchive |
                                   DevType_Capabilities.GetFrameForPreview |
                                   DevType_Capabilities.ExternalSensors | DevType_Capabilities.SoundOut;

        devTypeInfo.StorageType = DeviceStorageType.MicroSD;
        // Hands over the playback stream's shared speed array, not a copy.
        devTypeInfo.ArchivePlaybackSpeeds = ArchivePlaybackStream.PlaybackSpeeds;
        devTypeInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>
        {
            NetworkPortCatalog.DefaultPortDescriptor
        };
        // Builds a camera service from the connection and sub-stream parameters, attaching an
        // archive provider and the source type for each stream kind.
        devTypeInfo.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
        {
            var camera = new CameraService(conParam, subParams);
            camera.ArchiveProvider = new MobotixArchiveProvider(conParam);

            camera.StreamClasses[ChannelStreamTypes.Primary] = typeof(MobotixRtspSource);
            // Only the archive stream uses the playback class; live and preview streams use the
            // RTSP source type.
            camera.StreamClasses[ChannelStreamTypes.Archive] = typeof(ArchivePlaybackStream);
            camera.StreamClasses[ChannelStreamTypes.ArchivePreview] = typeof(MobotixRtspSource);

            // Secondary streams are mapped only when exactly two sub-stream parameter sets are
            // given.
            if (subParams.Length == 2)
            {
                camera.StreamClasses[ChannelStreamTypes.Secondary] = typeof(MobotixRtspSource);
                camera.StreamClasses[ChannelStreamTypes.SecondaryPreview] = typeof(MobotixRtspSource);
            }

            return camera;
        };

        host.RegisterDevType(devTypeInfo);

        MediaStreamRegistrationExtensions.RegisterMediaStreams(host, f100s92Guid, new[]
        {
            VideoStreamFormats.H264,
            VideoStreamFormats.H265,
            VideoStreamFormats.MxPEG
        }, NetworkConnectionTypes.Rtsp,
            new MediaStream_Capabilities
            {
                SupportedStreamTypes = ChannelStreamTypes.Primary |
                                       ChannelStreamTypes.Secondary |
                                       ChannelStreamTypes.Archive |
                                       ChannelStreamTypes.SecondaryPreview |
                                       ChannelStreamTypes.ArchivePreview
            });
    }
}
