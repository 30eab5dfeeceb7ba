internal class DeviceTypeRegistration {
    /// <summary>
    /// Registers the device type with the host, then its media stream formats. A discovery kit is
    /// attached only when one is given.
    /// </summary>
    public static void Register(Gardalor.IPluginHost host, System.Guid deviceTypeGuid, string brandName, string modelName, Gardalor.IpDevices.Discovery.DiscoveryKit discoveryKit = null, System.Guid[] alternativeGuids = null) {
        Gardalor.IpDevices.Registration.DevType_RegInfo regInfo = new Gardalor.IpDevices.Registration.DevType_RegInfo(){DeviceTypeGuid = deviceTypeGuid, DevTypeBrandName = brandName, DevTypeModelName = modelName, DeviceAlternativeGuids = alternativeGuids, Capabilities = (Gardalor.IpDevices.Registration.DevType_Capabilities)4260054L, StorageType = (DeviceStorageType)2, ArchivePlaybackSpeeds = PsiaArchiveStream.SpeedSteps, ExternalNetworkPortDescriptors = new System.Collections.Generic.List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>(){NetworkPortCatalog.DefaultPortDescriptor}, SupportedOutputSoundCodec = new Gardalor.IpDevices.OutputSoundCodecs.DynamicOutputSoundCodec(), GetOutputSoundCodec = new Gardalor.IpDevices.Registration.GetOutputSoundCodec((Gardalor.RealTimeFrameProviding.ConnectionParameters conParam) => {
            return new IsapiTwoWayAudioChannel(conParam).GetOutputSoundCodec();
        } ), GetCameraService = new Gardalor.IpDevices.Registration.GetCameraServiceDelegate((Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subStreamParams) => {
            IsapiChannelProvider channelProvider = new IsapiChannelProvider(conParams, null);
            CameraService cameraService = new CameraService(conParams, subStreamParams){ArchiveProvider = new ArchiveFragmentProvider3(conParams, null, channelProvider)};
            // These fixed stream types get their providers before the loop, so a sub-stream
            // mapping to the same type overrides them.
            cameraService.StreamProviderTypes[(Gardalor.IpDevices.ChannelStreamTypes)32] = typeof(IsapiAnalystSubstream);
            cameraService.StreamProviderTypes[(Gardalor.IpDevices.ChannelStreamTypes)128] = typeof(ArchiveSubStreamProvider2);
            cameraService.StreamProviderTypes[(Gardalor.IpDevices.ChannelStreamTypes)16] = typeof(VeldedorAudioSubStream);
            // Each sub-stream's primary and secondary types are served by the standard provider.
            // Later entries overwrite earlier ones for the same type.
            foreach (Gardalor.RealTimeFrameProviding.SubStreamParameters subStreamParam in subStreamParams) {
                Gardalor.IpDevices.ChannelStreamTypes primaryType = StreamTypeExtensions.ToPrimaryChannelType(subStreamParam.StreamType);
                Gardalor.IpDevices.ChannelStreamTypes secondaryType = StreamTypeExtensions.ToSecondaryChannelType(subStreamParam.StreamType);
                cameraService.StreamProviderTypes[primaryType] = typeof(StandardSubStreamProvider);
                cameraService.StreamProviderTypes[secondaryType] = typeof(StandardSubStreamProvider);
            }
            return cameraService;
        } )};
        if (discoveryKit != null) {
            regInfo.GetDiscoveryKit = new Gardalor.IpDevices.Registration.GetDiscoveryKitDelegate(() => discoveryKit);
        }
        host.RegisterDevType(regInfo);
        MediaStreamRegistrationExtensions.RegisterMediaStreams(host, deviceTypeGuid, new Gardalor.Config.VideoStreamFormats[]{(Gardalor.Config.VideoStreamFormats)3, (Gardalor.Config.VideoStreamFormats)1, (Gardalor.Config.VideoStreamFormats)4}, (Gardalor.IpDevices.Registration.NetworkConnectionTypes)5, new Gardalor.IpDevices.Registration.MediaStream_Capabilities(){SupportedStreamTypes = (Gardalor.IpDevices.ChannelStreamTypes)7871});
    }
}
