/// <summary>
/// Registers one device type with the plugin host, then its media streams. Register fills a
/// DevType_RegInfo with fixed capabilities, DVR storage, archive speeds from PsiaArchiveStream, one
/// default network port and several delegates. The host calls those delegates later: one gets an
/// output sound codec through IsapiTwoWayAudioChannel, another builds a CameraService whose stream
/// kinds map to provider types. Alternative GUIDs are stored as given, and an optional discovery
/// kit is wrapped in a delegate.
/// </summary>
internal class DeviceTypeRegistration {
    public static void Register(Gardalor.IPluginHost host, System.Guid deviceTypeGuid, string brandName, string modelName, Gardalor.IpDevices.Discovery.DiscoveryKit discoveryKit = null, System.Guid[] alternativeGuids = null) {
        // Each host call to these lambdas builds new objects from the ConnectionParameters it
        // passes in.
        Gardalor.IpDevices.Registration.DevType_RegInfo regInfo = new Gardalor.IpDevices.Registration.DevType_RegInfo(){DeviceTypeGuid = deviceTypeGuid, DevTypeBrandName = brandName, DevTypeModelName = modelName, DeviceAlternativeGuids = alternativeGuids, Capabilities = Gardalor.IpDevices.Registration.DevType_Capabilities.WebCredentialsSupported | Gardalor.IpDevices.Registration.DevType_Capabilities.DevType_DoHaveConfigurableStreamApplyingParameters | Gardalor.IpDevices.Registration.DevType_Capabilities.WebInterfaceSupported | Gardalor.IpDevices.Registration.DevType_Capabilities.EventStreamSupported | Gardalor.IpDevices.Registration.DevType_Capabilities.ExternalNetworkPorts, StorageType = Gardalor.IpDevices.Registration.DeviceStorageType.DVR, ArchivePlaybackSpeeds = PsiaArchiveStream.SpeedSteps, ExternalNetworkPortDescriptors = new System.Collections.Generic.List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>(){NetworkPortCatalog.DefaultPortDescriptor}, SupportedOutputSoundCodec = new Gardalor.IpDevices.OutputSoundCodecs.DynamicOutputSoundCodec(), GetOutputSoundCodec = new Gardalor.IpDevices.OutputSoundCodecs.GetOutputSoundCodec((Gardalor.RealTimeFrameProviding.ConnectionParameters conParam) => {
            return new IsapiTwoWayAudioChannel(conParam).GetOutputSoundCodec();
        } ), GetCameraService = new Gardalor.IpDevices.Registration.GetCameraServiceDelegate((Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subStreamParams) => {
            // Each camera service gets one IsapiChannelProvider, which is handed to
            // ArchiveFragmentProvider3 as its channel source.
            IsapiChannelProvider channelProvider = new IsapiChannelProvider(conParams, null);
            Gardalor.IpDevices.Registration.CameraService cameraService = new Gardalor.IpDevices.Registration.CameraService(conParams, subStreamParams){ArchiveProvider = new ArchiveFragmentProvider3(conParams, null, channelProvider)};
            // The fixed mappings for MdStream, PrimaryArchive and AudioDirect are written first.
            // The loop below writes after them, so a converted stream type equal to one of these
            // keys is replaced by StandardSubStreamProvider.
            cameraService.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.MdStream] = typeof(IsapiAnalystSubstream);
            cameraService.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.PrimaryArchive] = typeof(ArchiveSubStreamProvider2);
            cameraService.StreamProviderTypes[Gardalor.IpDevices.ChannelStreamTypes.AudioDirect] = typeof(VeldedorAudioSubStream);
            // Each sub-stream writes both its primary and its secondary channel type. When several
            // parameters convert to the same key, they overwrite it with the same type.
            foreach (Gardalor.RealTimeFrameProviding.SubStreamParameters subStreamParam in subStreamParams) {
                Gardalor.IpDevices.ChannelStreamTypes primaryType = StreamTypeExtensions.ToPrimaryChannelType(subStreamParam.StreamType);
                Gardalor.IpDevices.ChannelStreamTypes secondaryType = StreamTypeExtensions.ToSecondaryChannelType(subStreamParam.StreamType);
                cameraService.StreamProviderTypes[primaryType] = typeof(StandardSubStreamProvider);
                cameraService.StreamProviderTypes[secondaryType] = typeof(StandardSubStreamProvider);
            }
            return cameraService;
        } )};
        // Without a kit no GetDiscoveryKit delegate is set; with one, the delegate returns that
        // same instance on every call.
        if (discoveryKit != null) {
            regInfo.GetDiscoveryKit = new Gardalor.IpDevices.Registration.GetDiscoveryKitDelegate(() => discoveryKit);
        }
        host.RegisterDevType(regInfo);
        // Media streams are registered for the same GUID after the device type. They offer MPEG4,
        // MJPEG and H264 over HTTP or RTSP, with the listed stream types combined as flags.
        MediaStreamRegistrationExtensions.RegisterMediaStreams(host, deviceTypeGuid, new Gardalor.Config.VideoStreamFormats[]{Gardalor.Config.VideoStreamFormats.MPEG4, Gardalor.Config.VideoStreamFormats.MJPEG, Gardalor.Config.VideoStreamFormats.H264}, Gardalor.IpDevices.Registration.NetworkConnectionTypes.Http | Gardalor.IpDevices.Registration.NetworkConnectionTypes.Rtsp, new Gardalor.IpDevices.Registration.MediaStream_Capabilities(){SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.Video | Gardalor.IpDevices.ChannelStreamTypes.Primary | Gardalor.IpDevices.ChannelStreamTypes.Hd | Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary | Gardalor.IpDevices.ChannelStreamTypes.AudioDirect | Gardalor.IpDevices.ChannelStreamTypes.MdStream | Gardalor.IpDevices.ChannelStreamTypes.IO | Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream | Gardalor.IpDevices.ChannelStreamTypes.Extra2ArchiveStream | Gardalor.IpDevices.ChannelStreamTypes.ExtraStream | Gardalor.IpDevices.ChannelStreamTypes.Extra2Stream});
    }
}
