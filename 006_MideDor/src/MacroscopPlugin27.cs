/*
 * Registers one device model with the host. A static constructor adds the model's GUID and name to
 * DeviceTypeRegistry. Initialize then sets the host's camera log manager and calls
 * RegisterDeviceTypes. That method fills a DevType_RegInfo whose delegates build discovery kits,
 * pick a stream class per channel stream type from each sub-stream's format, and push settings to
 * the camera. It then registers three MediaStream_RegInfo entries, for MJPEG, H.264 and H.265, all
 * under the same device GUID.
 */
using System;
using System.Collections.Generic;
using Basic;
using Gardalor;
using StreamFrameProvider = AudioStreamProvider5;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.Registration;
using Gardalor.Config;
using Gardalor.IpDevices;
using System.Text.RegularExpressions;
using Basic.Device.Discovery;
using Gardalor.Data;
using Basic.Device.Discovery.Verificators.RegularExpression;


/// <summary>
/// Регистрация в системе
/// </summary>
public class MacroscopPlugin27 : IPlugin
{
    /// <summary>
    /// The static constructor, the device registration and all three stream registrations each
    /// build their Guid from this text, and so stay linked by this one constant.
    /// </summary>
    public const String DeviceTypeGuidText = "84491DA3-F6CA-43F5-AD74-EEEB2D9C5888";
    public const String BrandName = "Sarmatt";
    /// <summary>
    /// Filled once by the static constructor and read by RegisterDeviceTypes, whose lookup throws
    /// KeyNotFoundException if its GUID is not a key added here.
    /// </summary>
    public static Dictionary<Guid, String> ModelNames;
    /// <summary>
    /// Runs once, before the class is first used, so the model is already in DeviceTypeRegistry
    /// when Initialize registers it with the host; as written, ModelNames holds a single entry.
    /// </summary>
    static MacroscopPlugin27()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(DeviceTypeGuidText), "SR-(IN25xxx,IC20,ID20Vxxx)");
        foreach (Guid g in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(g, ModelNames[g]);
        }
    }

    public Guid Id
    {
        // A fixed plugin GUID, separate from the device-type GUID; each read returns a new
        // instance, but all of them compare equal.
        get { return new Guid("A2ED2408-1D60-4D31-90FD-AAA335A6BD64"); }
    }

    public String Name
    {
        get { return BrandName; }
    }

    public String Vendor
    {
        get { return "Macroscop"; }
    }

    public void Initialize(IPluginHost host)
    {
        // The log manager is set before any registration, so anything logged during or after
        // registration goes through the host's camera log manager.
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterDeviceTypes(host);
    }

    private void RegisterDeviceTypes(IPluginHost host)
    {
        DevType_RegInfo di = new DevType_RegInfo();

        // discover kit
        di.GetDiscoveryKit +=
        delegate 
        {
            // A new kit is built on each call. The pattern is BrandName itself, unanchored and
            // case-insensitive, so it matches any text containing the brand in any case.
            return new OnvifDiscoveryKit(new Regex(BrandName, RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None);
        };

        // dev type identifier
        di.DeviceTypeGuid = new Guid(DeviceTypeGuidText);

        // human readable name
        di.DevTypeModelName = ModelNames[di.DeviceTypeGuid];

        // manufacturer name
        di.DevTypeBrandName = BrandName;

        // dev type capabilities
        di.Capabilities = DevType_Capabilities.Can_SetNetParam | DevType_Capabilities.None;

        // connection method
        di.GetCameraService += delegate(ConnectionParameters conParam, SubStreamParameters[] subParams) 
        {
            // Primary and MdStream follow the first sub-stream's format. With exactly two
            // sub-streams, the second format sets ExtraStream and overwrites MdStream. Formats
            // {H264, MJPEG} give Primary H264StreamCamera and give MjpegStreamCamera to
            // ExtraStream and MdStream; {H265} alone gives HttpStreamCamera to both Primary and
            // MdStream.
            CameraService connection = new CameraService(conParam, subParams);
            // These two stream types use the aliased StreamFrameProvider type whatever the formats
            // are.
            connection.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(StreamFrameProvider);
            connection.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof(StreamFrameProvider);

            // An empty subParams throws on this index; a format other than the three gives Primary
            // and MdStream no entry here.
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
            {
                connection.StreamClasses[ChannelStreamTypes.Primary] = typeof(MjpegStreamCamera);
                connection.StreamClasses[ChannelStreamTypes.MdStream] = typeof(MjpegStreamCamera);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.H264)
            {
                connection.StreamClasses[ChannelStreamTypes.Primary] = typeof(H264StreamCamera);                  
                connection.StreamClasses[ChannelStreamTypes.MdStream] = typeof(H264StreamCamera);
            }
            else if (subParams[0].StreamFormat == VideoStreamFormats.H265)
            {
                connection.StreamClasses[ChannelStreamTypes.Primary] = typeof(HttpStreamCamera);
                connection.StreamClasses[ChannelStreamTypes.MdStream] = typeof(HttpStreamCamera);
            }

            // Only a length of exactly two is checked, so with three or more sub-streams the ones
            // after the first are ignored.
            if (subParams.Length == 2)
            {
                if (subParams[1].StreamFormat == VideoStreamFormats.MJPEG)
                {
                    connection.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(MjpegStreamCamera);
                    connection.StreamClasses[ChannelStreamTypes.MdStream] = typeof(MjpegStreamCamera);
                }
                else if (subParams[1].StreamFormat == VideoStreamFormats.H264)
                {
                    connection.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(H264StreamCamera);
                    connection.StreamClasses[ChannelStreamTypes.MdStream] = typeof(H264StreamCamera);
                }
                else if (subParams[1].StreamFormat == VideoStreamFormats.H265)
                {
                    connection.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(HttpStreamCamera);
                    connection.StreamClasses[ChannelStreamTypes.MdStream] = typeof(HttpStreamCamera);
                }
            }

            return connection;
        };

        // Settings go to the camera through the static SetCameraSettings of the class matching the
        // format; the delegate returns true in every case, including a format no branch handles.
        di.SetDeviceParameters += 
            delegate(ConnectionParameters conParams, SubStreamParameters subParams)
            {
                if (subParams.StreamFormat == VideoStreamFormats.MJPEG)
                {
                    MjpegStreamCamera.SetCameraSettings(conParams, subParams);
                }
                else if (subParams.StreamFormat == VideoStreamFormats.H264)
                {
                    H264StreamCamera.SetCameraSettings(conParams, subParams);
                }
                else if (subParams.StreamFormat == VideoStreamFormats.H265)
                {
                    HttpStreamCamera.SetCameraSettings(conParams, subParams);
                }
                return true;
            };

        // Each stream entry below points at this device type through the same DeviceTypeGuid.
        host.RegisterDevType(di);

        // == MJPEG =================================================================================================================
        MediaStream_RegInfo strInfo = new MediaStream_RegInfo();

        // dev type identifier
        strInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidText);

        // stream settings
        strInfo.StreamFormat = VideoStreamFormats.MJPEG;
        // The three stream entries differ only in StreamFormat; every other field is set
        // identically in each.
        strInfo.ConnectionType = NetworkConnectionTypes.Tcp;

        // stream capabilities
        strInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary;
        strInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];//не запихивать в матрицу свойства Main Extra
        // SupportedExtraParameters holds two default-valued elements; SupportedDeviceParameters
        // holds two entries, each CameraSettings combined with cmd_JPEG_FlipDisplayParameter.
        strInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[] { DeviceParameters.CameraSettings | DeviceParameters.cmd_JPEG_FlipDisplayParameter, DeviceParameters.CameraSettings | DeviceParameters.cmd_JPEG_FlipDisplayParameter };

        host.RegisterMediaStreamInfo(strInfo);

        // == H264 =================================================================================================================
        MediaStream_RegInfo strInfo_H264 = new MediaStream_RegInfo();

        // dev type identifier
        strInfo_H264.DeviceTypeGuid = new Guid(DeviceTypeGuidText);

        // stream settings
        strInfo_H264.StreamFormat = VideoStreamFormats.H264;
        strInfo_H264.ConnectionType = NetworkConnectionTypes.Tcp;

        // stream capabilities
        strInfo_H264.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary;
        strInfo_H264.Capabilities.SupportedExtraParameters = new DeviceParameters[2];//не запихивать в матрицу свойства Main Extra
        strInfo_H264.Capabilities.SupportedDeviceParameters = new DeviceParameters[] { DeviceParameters.CameraSettings | DeviceParameters.cmd_JPEG_FlipDisplayParameter, DeviceParameters.CameraSettings | DeviceParameters.cmd_JPEG_FlipDisplayParameter };

        host.RegisterMediaStreamInfo(strInfo_H264);


        // == H265 =================================================================================================================
        MediaStream_RegInfo strInfo_H265 = new MediaStream_RegInfo();

        // dev type identifier
        strInfo_H265.DeviceTypeGuid = new Guid(DeviceTypeGuidText);

        // stream settings
        strInfo_H265.StreamFormat = VideoStreamFormats.H265;
        strInfo_H265.ConnectionType = NetworkConnectionTypes.Tcp;

        // stream capabilities
        strInfo_H265.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraArchiveStream | ChannelStreamTypes.MdStream | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.PrimarySecondary;
        strInfo_H265.Capabilities.SupportedExtraParameters = new DeviceParameters[2];//не запихивать в матрицу свойства Main Extra
        strInfo_H265.Capabilities.SupportedDeviceParameters = new DeviceParameters[] { DeviceParameters.CameraSettings | DeviceParameters.cmd_JPEG_FlipDisplayParameter, DeviceParameters.CameraSettings | DeviceParameters.cmd_JPEG_FlipDisplayParameter };

        host.RegisterMediaStreamInfo(strInfo_H265);

    }
}
