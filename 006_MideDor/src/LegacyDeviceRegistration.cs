/*
 * Registers a legacy network-video-recorder device type and a single MJPEG media stream over
 * ICMP_WCFsoap. RegisterLegacyDevice fills the registration info with the names, the optional
 * discovery kit and alternative GUIDs, the capability flags and the SOAP port. It attaches a
 * factory that maps channel stream types to StandardSubStream or LegacyDetectionSubStream behind a
 * LegacyStreamProvider, then registers the device type and after it the stream. The class also
 * exposes a static TCP port descriptor built from PortConstants.DataPort.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices.Registration;
using MideDor;
using Gardalor.IpDevices.Discovery;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;
using Basic.Utils.Network;

class LegacyDeviceRegistration
{
    /// <summary>
    /// The class provides registration of the device types in the system
    /// </summary>
    /// <param name="host"></param>
    /// <param name="devTypeGuid"></param>
    public static void RegisterLegacyDevice(IPluginHost host, Guid devTypeGuid, string sBrandName, string sModelName, 
        DiscoveryKit discoveryKit = null, Guid[] deviceAlternativeGuids = null)
    {
        var devTypeRegInfo = new DevType_RegInfo { DeviceTypeGuid = devTypeGuid };
        // Both optional arguments default to null; without a discovery kit the delegate returns
        // null, and no alternative GUIDs are set.
        devTypeRegInfo.GetDiscoveryKit = () => discoveryKit;
        devTypeRegInfo.DevTypeModelName = sModelName;
        devTypeRegInfo.DevTypeBrandName = sBrandName;
        devTypeRegInfo.DeviceAlternativeGuids = deviceAlternativeGuids;
        devTypeRegInfo.Capabilities = DevType_Capabilities.SecondaryStatuses |
                                      DevType_Capabilities.NativeMotionDetection |
                                      DevType_Capabilities.ArchiveVideoGrayscaleMode |
                                      DevType_Capabilities.NetworkConnectionTypeSetup |
                                      DevType_Capabilities.ArchiveVideo_Codec_Resolution_Fps_Compression_Settings;

        devTypeRegInfo.StorageType = DeviceStorageType.NetworkVideoRecorder;
        devTypeRegInfo.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>() {
            NetworkPortDescriptors.SoapCamExtPort };

        // Each call of the factory builds a new provider; the stream provider can be assigned
        // after the first mappings because nothing inside the delegate reads it.
        devTypeRegInfo.GetCameraService = (conParam, subParams) => {
            var cameraServiceProvider = new CameraServiceProvider(conParam, subParams);

            cameraServiceProvider.substreamTypes[ChannelStreamTypes.Unknown] = typeof(StandardSubStream);
            cameraServiceProvider.substreamTypes[ChannelStreamTypes.Encoding] = typeof(StandardSubStream);
            cameraServiceProvider.streamProvider = new LegacyStreamProvider(conParam);

            // History push and HTTP retransmission get StandardSubStream only when subParams has a
            // length of exactly two.
            if (subParams.Length == 2)
            {
                cameraServiceProvider.substreamTypes[ChannelStreamTypes.HistoryInPush] = typeof(StandardSubStream);
                cameraServiceProvider.substreamTypes[ChannelStreamTypes.RetransmissionInHttp] = typeof(StandardSubStream);
            }

            // UDP retransmission is mapped to LegacyDetectionSubStream for every subParams length.
            cameraServiceProvider.substreamTypes[ChannelStreamTypes.RetransmissionInUdp] = typeof(LegacyDetectionSubStream);

            return cameraServiceProvider;
        };

        host.RegisterDevType(devTypeRegInfo);

        var mediaStreamRegInfo_MJPEG_Soap = new MediaStream_RegInfo
        {
            DeviceTypeGuid = devTypeGuid,
            StreamFormat = VideoStreamFormats.MJPEG,
            ConnectionType = NetworkConnectionTypes.ICMP_WCFsoap
        };

        // The advertised set covers the four stream types that StandardSubStream is mapped to
        // above.
        mediaStreamRegInfo_MJPEG_Soap.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Unknown
            | ChannelStreamTypes.HistoryInPush
            | ChannelStreamTypes.Encoding
            | ChannelStreamTypes.RetransmissionInHttp;

        host.RegisterMediaStreamInfo(mediaStreamRegInfo_MJPEG_Soap);

    }

    /// <summary>
    /// The same PortConstants.DataPort value is passed as both port numbers, and TCP is used as
    /// both the port type and the socket protocol.
    /// </summary>
    public static readonly Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor DataPortDescriptor = new Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor(
            PortConstants.DataPort, PortConstants.DataPort, "LtvNvrDataPortName", "LtvNvrDataPortComment",
            Gardalor.IpDevices.NetworkPorts.NetworkPortType.Tcp, System.Net.Sockets.ProtocolType.Tcp);



}
