/*
 * Registers a camera device type that keeps its own archive, together with six built-in analysts
 * and three video formats over WCFsoap_Soap. RegisterDiscoveryDevice creates the analyst
 * descriptions first, so the same instances can be listed in the registration info and also used
 * by Id inside the camera service factory. Each call of that factory maps analyst Ids to
 * AnalystStreamSource and maps channel stream types to service, editable or secondary substream
 * classes. After the device type is registered, MJPEG and H264 go straight to the host and MPEG4
 * goes through MediaStreamRegistrar.RegisterIfKnownFormat.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Gardalor.IpDevices.Registration;
using Gardalor.Config;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding;


using MideDor;
using MideDor.DevCon.CALLEVEL.Cameras.ICDMx_Exxx;
using Basic.Utils.Network;
using Gardalor.IpDevices.Discovery;
using Newtonsoft.Json;
using System.Net.Sockets;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using Gardalor.IpDevices.NetworkPorts;

class DiscoveryDeviceRegistration
{
    /// <summary>
    /// The class provides registration of the device types in the system
    /// </summary>
    /// <param name="host"></param>
    /// <param name="devTypeGuid"></param>
    public static void RegisterDiscoveryDevice(IPluginHost host, Guid devTypeGuid, string sBrandName, string sModelName,
         DiscoveryKit discoveryKit = null, Guid[] deviceAlternativeGuids = null)
    {
        // The analyst objects are created once per registration and captured by the factory below,
        // so the Ids it maps belong to the exact descriptions published in
        // CameraBuiltInAnalystDescriptions.
        var analystOne = new CameraAnalystTwo();
        var analystTwo = new MotionAnalystDescription();
        var analystThree = new LineCrossingAnalystDescription();
        var analystFour = new CameraAnalystFour();
        var analystFive = new CameraAnalystFive();
        var analystSix = new CameraAnalystSix();

        var devTypeRegInfo = new DevType_RegInfo { DeviceTypeGuid = devTypeGuid };
        // The delegate returns the captured discoveryKit, which stays null when the caller leaves
        // it out; deviceAlternativeGuids below is likewise null by default.
        devTypeRegInfo.GetDiscoveryKit = () => discoveryKit;
        devTypeRegInfo.DevTypeModelName = sModelName;
        devTypeRegInfo.DevTypeBrandName = sBrandName;
        devTypeRegInfo.DeviceAlternativeGuids = deviceAlternativeGuids;
        devTypeRegInfo.SupportedOutputSoundCodec = new G711AOutputSoundCodec(320);
        devTypeRegInfo.Capabilities = DevType_Capabilities.EnableDisableBuildinMicrophone | DevType_Capabilities.NativeMotionDetection |
                                      DevType_Capabilities.ArchiveVideoGrayscaleMode |
                                      DevType_Capabilities.PtzMaintenance |
                                      DevType_Capabilities.CustomCommandsFromInterface |
                                      DevType_Capabilities.ArchiveVideo_Codec_Resolution_Fps_Compression_Settings;

        // Playback speeds are taken from ServiceSubStream.ArchivePlaybackSpeeds rather than listed
        // here, so the registered list is whatever that member holds.
        devTypeRegInfo.ArchivePlaybackSpeeds = ServiceSubStream.ArchivePlaybackSpeeds;
        devTypeRegInfo.StorageType = DeviceStorageType.DeviceItself;

        // Two external ports are declared: the SOAP camera port and the data port taken from
        // LtvNvr_IO_Helper.
        devTypeRegInfo.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>() {
            NetworkPortDescriptors.SoapCamExtPort,
            LtvNvr_IO_Helper.LtvDataPortExtPort
        };
        devTypeRegInfo.CameraBuiltInAnalystDescriptions = new CameraBuiltInAnalystDescription[] {
            analystOne,
            analystTwo,
            analystThree,
            analystFour,
            analystFive,
            analystSix
        };

        devTypeRegInfo.GetCameraService = (conParam, subParams) =>
        {
            var cameraServiceProvider = new CameraServiceProvider(conParam, subParams);
            cameraServiceProvider.streamProvider = new ServiceStreamProvider(conParam);

            // Editable structure, motion zone configuration and tripwire configuration all use the
            // same LTV_ICDMx_Exxx_ServiceSubStream class.
            cameraServiceProvider.substreamTypes[ChannelStreamTypes.EditableStructure] = typeof(LTV_ICDMx_Exxx_ServiceSubStream);
            cameraServiceProvider.substreamTypes[ChannelStreamTypes.ConfigureMotionDetectionZones] = typeof(LTV_ICDMx_Exxx_ServiceSubStream);
            cameraServiceProvider.substreamTypes[ChannelStreamTypes.ConfigureTripwiresAndSaveIceFragments] = typeof(LTV_ICDMx_Exxx_ServiceSubStream);


            // UDP retransmission is served by ServiceSubStream, while Unknown and Encoding below
            // are served by SecondaryStreamSource.
            cameraServiceProvider.substreamTypes[ChannelStreamTypes.RetransmissionInUdp] = typeof(ServiceSubStream);

            cameraServiceProvider.substreamTypes[ChannelStreamTypes.Unknown] = typeof(SecondaryStreamSource);
            cameraServiceProvider.substreamTypes[ChannelStreamTypes.Encoding] = typeof(SecondaryStreamSource);

            // History push and HTTP retransmission get SecondaryStreamSource only when subParams
            // has a length of exactly two.
            if (subParams.Length == 2)
            {
                cameraServiceProvider.substreamTypes[ChannelStreamTypes.HistoryInPush] = typeof(SecondaryStreamSource);
                cameraServiceProvider.substreamTypes[ChannelStreamTypes.RetransmissionInHttp] = typeof(SecondaryStreamSource);
            }

            // All six analyst Ids map to the same AnalystStreamSource type, each looked up by the
            // Id of the description captured above.
            cameraServiceProvider.cbaDescriptionToSubstreamType[analystOne.Id] = typeof(AnalystStreamSource);
            cameraServiceProvider.cbaDescriptionToSubstreamType[analystTwo.Id] = typeof(AnalystStreamSource);
            cameraServiceProvider.cbaDescriptionToSubstreamType[analystThree.Id] = typeof(AnalystStreamSource);
            cameraServiceProvider.cbaDescriptionToSubstreamType[analystFour.Id] = typeof(AnalystStreamSource);
            cameraServiceProvider.cbaDescriptionToSubstreamType[analystFive.Id] = typeof(AnalystStreamSource);
            cameraServiceProvider.cbaDescriptionToSubstreamType[analystSix.Id] = typeof(AnalystStreamSource);

            return cameraServiceProvider;
        };

        // The device type is registered before its media streams, and each stream entry refers to
        // it through the same devTypeGuid.
        host.RegisterDevType(devTypeRegInfo);

        var mediaStreamRegInfo_MJPEG = new MediaStream_RegInfo
        {
            DeviceTypeGuid = devTypeGuid,
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.WCFsoap_Soap
        };

        // MJPEG and MPEG4 advertise the same seven stream types, listed in a different order,
        // which does not change the combined flag value.
        mediaStreamRegInfo_MJPEG.Capabilities.SupportedStreamTypes = ChannelStreamTypes.EditableStructure |
                               ChannelStreamTypes.HistoryInPush |
                               ChannelStreamTypes.Encoding |
                               ChannelStreamTypes.RetransmissionInHttp |
                               ChannelStreamTypes.ConfigureTripwiresAndSaveIceFragments |
                               ChannelStreamTypes.ConfigureMotionDetectionZones |
                               ChannelStreamTypes.Unknown;

        host.RegisterMediaStreamInfo(mediaStreamRegInfo_MJPEG);

        var mediaStreamRegInfo_MPEG4 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = devTypeGuid,
            StreamFormat = VideoStreamFormats.MPEG4,
            ConnectionType = NetworkConnectionTypes.WCFsoap_Soap
        };

        mediaStreamRegInfo_MPEG4.Capabilities.SupportedStreamTypes = ChannelStreamTypes.EditableStructure |
                               ChannelStreamTypes.HistoryInPush |
                               ChannelStreamTypes.RetransmissionInHttp |
                               ChannelStreamTypes.ConfigureTripwiresAndSaveIceFragments |
                               ChannelStreamTypes.Unknown |
                               ChannelStreamTypes.ConfigureMotionDetectionZones |
                               ChannelStreamTypes.Encoding;

        // MPEG4 is passed to MediaStreamRegistrar.RegisterIfKnownFormat instead of straight to the
        // host, unlike the MJPEG and H264 entries.
        MediaStreamRegistrar.RegisterIfKnownFormat(host, mediaStreamRegInfo_MPEG4);

        var mediaStreamRegInfo_H264 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = devTypeGuid,
            StreamFormat = VideoStreamFormats.H264,
            ConnectionType = NetworkConnectionTypes.WCFsoap_Soap
        };

        // H264 advertises five stream types; it leaves out Unknown and Encoding, which the two
        // other formats include.
        mediaStreamRegInfo_H264.Capabilities.SupportedStreamTypes = ChannelStreamTypes.EditableStructure |
                               ChannelStreamTypes.HistoryInPush |
                               ChannelStreamTypes.RetransmissionInHttp |
                               ChannelStreamTypes.ConfigureTripwiresAndSaveIceFragments |
                               ChannelStreamTypes.ConfigureMotionDetectionZones;

        host.RegisterMediaStreamInfo(mediaStreamRegInfo_H264);

    }
};
