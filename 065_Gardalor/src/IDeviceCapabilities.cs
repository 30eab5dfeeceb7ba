/*
 * Answers per-device-type questions, each keyed by a device type Guid. It says whether the type is
 * a DVR, video server or doorphone, and whether its channels start from one. It also reports which
 * features the type supports: motion detection, streams, input and output sound, IO, panoramic
 * modes, washer, PTZ, SD video correction and stabilization, archive, concurrent storage access
 * and secure connection. Other members return model, brand and connection descriptions, stream
 * formats, external port descriptors, playback speeds, storage type, analytics descriptions, and a
 * map from stream type and format to device parameters. GetExternalNetworkPorts additionally takes
 * a channel config.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Collections.Generic;

public interface IDeviceCapabilities
{
    bool DeviceIsDvr(Guid devTypeId);
    bool DeviceIsVideoServer(Guid devTypeId);
    bool DeviceIsDoorphone(Guid devTypeId);
    bool IsServerStartChannelFromOne(Guid devTypeId);
    bool MotionDetectionIsSupported(Guid devTypeId);
    bool IsStreamSupported(Guid devTypeId, StreamTypes streamType);
    bool IsSoundSupported(Guid devTypeId, StreamTypes streamType, VideoStreamFormats streamFormat);
    bool IoIsSupported(Guid devTypeId);
    bool PanoramicModesAreSupported(Guid devTypeId);
    bool SoundIsSupported(Guid devTypeId);
    bool OutputSoundIsSupported(Guid devTypeId);
    bool WasherIsSupported(Guid devTypeId);
    bool PtzIsSupported(Guid devTypeId);
    bool SdVideoCorrectionIsSupported(Guid devTypeId); //SD видеокоррекция
    bool SdVideoStabilizationIsSupported(Guid devTypeId); //SD видеостабилизация
    bool ArchiveIsSupported(Guid devTypeId);
    bool StorageConcurrentAccessIsSupported(Guid devTypeId);
    bool OnlyCamerasAreSupported(Guid devTypeId);

    string GetDeviceModelName(Guid devTypeId);
    string GetDeviceBrandName(Guid devTypeId);
    string GetMainConnectionTypeDescription(Guid devTypeId, VideoStreamFormats streamFormat);
    List<VideoStreamFormats> GetVideoStreamFormats(Guid devTypeId, StreamTypes streamType);
    List<ExternalNetworkPortDescriptor> GetExternalNetworkPortDescriptors(Guid devTypeId);

    Dictionary<StreamTypes, Dictionary<VideoStreamFormats, DeviceParameters>> GetDeviceParametersMap(Guid devTypeId);
    NetworkConnectionTypes? TryFindNetworkConnectionType(Guid devTypeId, VideoStreamFormats streamFormat);
    PanoramicMode[] GetPanoramicModes(Guid devTypeId);
    Dictionary<int, ExternalNetworkPortInfo> GetExternalNetworkPorts(Guid devTypeId, IChannelConfig chDef);
    double[] GetArchivePlaybackSpeeds(Guid devTypeId);
    DeviceStorageType GetDeviceStorageType(Guid devTypeId);
    bool IsSecureConnectionSupported(Guid devTypeId);
    CameraBuiltInAnalystDescription[] GetCameraBuiltInAnalystDescriptions(Guid devTypeId);
}
