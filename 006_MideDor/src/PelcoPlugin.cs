/*
 * Declares one camera model and registers its support with the host. The static constructor fills
 * ModelNames and registers each entry with DeviceTypeRegistry once, before any instance member
 * runs, so the lookup in RegisterIpDevice finds the name. Initialize registers one device type
 * record first. That record carries a discovery kit factory, capabilities, a port list and a
 * camera service factory. After it come three stream records for the same GUID, which differ only
 * in video format.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Gardalor;
using Gardalor.IpDevices.Registration;
using Gardalor.Config;
using Gardalor.IpDevices.Discovery;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;

/// <summary>
/// Class implementing the IPlugin interface. This is the entry point for device support.
/// </summary>

public class PelcoPlugin : IPlugin
{
    /// <summary>
    /// This one GUID keys ModelNames and is set on the device type record and on all three stream
    /// records, so changing it here keeps them consistent.
    /// </summary>
    public const string PelcoDeviceTypeGuid = "EE64574C-CB30-4BCC-993B-7014AE3EB09D";
    public const string BrandName = "Pelco"; //Device description in plugins device list

    //obj_Guid and obj_name declaration
    public static Dictionary<Guid, string> ModelNames;

    static PelcoPlugin()
    {
        // Supported devices with its names
        ModelNames =
        new Dictionary<Guid, string> 
		    { 
			    {new Guid(PelcoDeviceTypeGuid), "IPSXME036-2X"}
		    };

        foreach (var deviceId in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(deviceId, ModelNames[deviceId]);
        }
    }

    public Guid Id
    {
        // A new Guid is parsed on each get, but from a constant string, so callers always see the
        // same value.
        get { return new Guid("1FB42FD2-4BCF-42D2-80D8-324880EB3137"); }
    }

    public string Name
    {
        get { return BrandName; }
    }

    public string PlatformName
    {
        get { return "Macroscop"; }
    }

    public void Initialize(IPluginHost host)
    {
        RegisterIpDevice(host);
    }

    private void RegisterIpDevice(IPluginHost host)
    {
        /////////////////////////////////////////////////////////////////////////////////////////////////////Register device//////////
        DevType_RegInfo devTypeInfo = new DevType_RegInfo { DeviceTypeGuid = new Guid(PelcoDeviceTypeGuid) };
        // Looked up by the same GUID the static constructor inserted; a mismatch would throw
        // KeyNotFoundException here.
        devTypeInfo.DevTypeModelName = ModelNames[devTypeInfo.DeviceTypeGuid];
        devTypeInfo.DevTypeBrandName = BrandName;
        // The delegate builds a fresh kit on every call, holding only fixed credentials and no
        // discovery tools.
        devTypeInfo.GetDiscoveryKit = delegate
        {
            var result = new DiscoveryKit()
            {
                AuthInformation = new NetworkCredential("admin", "admin")
            };
       
            return result;

        };

        devTypeInfo.Capabilities =
            DevType_Capabilities.PresetsSupport |
            DevType_Capabilities.HasPtzDevice |
            DevType_Capabilities.Ptz |
            DevType_Capabilities.MainStreamDecodingSupported;

        devTypeInfo.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>
        {
            NetworkPortCatalog.DefaultPortDescriptor,
        };

        // Called per camera connection. The primary stream and the PTZ controller are always set,
        // and the controller receives the same connection parameters.
        devTypeInfo.GetCameraService = (conParam, subParams) =>
        {

            CameraService camServ = new CameraService(conParam, subParams);

            camServ.PtzController = new PelcoPtzCamera(conParam);

            camServ.StreamClasses[ChannelStreamTypes.Primary] = typeof(PelcoMediaStream);
            // A secondary stream class is added only for exactly two sub-stream parameters; with
            // one, or three, only the primary is set.
            if (subParams.Length == 2)
            {
                camServ.StreamClasses[ChannelStreamTypes.Secondary] = typeof(PelcoMediaStream);
            }
            return camServ;
        };
        host.RegisterDevType(devTypeInfo); //Register devType info needed to register stream

        ////////////////////////////////////////////////////////////////////////////////////////////////////Register stream//////////
		MediaStream_RegInfo mediaStreamInfoTS = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(PelcoDeviceTypeGuid),
            StreamFormat = VideoStreamFormats.Mpeg2TransportStream,  //Format of Video
			ConnectionType = NetworkConnectionTypes.Native,
            
        };
        // Each format record advertises primary and secondary streams, matching the two stream
        // classes the camera service can hold.
        mediaStreamInfoTS.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.Secondary;

        host.RegisterMediaStreamInfo(mediaStreamInfoTS);

        MediaStream_RegInfo mediaStreamInfoMJpeg = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(PelcoDeviceTypeGuid),
            StreamFormat = VideoStreamFormats.MJPEG,
			ConnectionType = NetworkConnectionTypes.Native,
        };

        mediaStreamInfoMJpeg.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.Secondary;

        host.RegisterMediaStreamInfo(mediaStreamInfoMJpeg);

		MediaStream_RegInfo mediaStreamInfoMpeg4 = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(PelcoDeviceTypeGuid),
            StreamFormat = VideoStreamFormats.MPEG4,
			ConnectionType = NetworkConnectionTypes.Native
        };
        mediaStreamInfoMpeg4.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.Secondary;

        host.RegisterMediaStreamInfo(mediaStreamInfoMpeg4);
    }
}
