using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;

public class MacroscopPlugin28 : IPlugin
{
    public const string DeviceTypeGuidText = "47B2C08D-6D65-4302-A882-58D18720701D";
    public const string MacroscopTypeName = "HTTP (MJPEG) device";

    public static Dictionary<Guid, string> DeviceTypeNames = new Dictionary<Guid, string>();

    /// <summary>
    /// Runs once per process before first use, so each device type is registered with the model
    /// registry only once.
    /// </summary>
    static MacroscopPlugin28()
    {
        // Dictionary.Add throws on a duplicate key, so this static constructor fails if the GUID
        // is already present.
        DeviceTypeNames.Add(new Guid(DeviceTypeGuidText), MacroscopTypeName);

        foreach (var guid in DeviceTypeNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid, DeviceTypeNames[guid]);
        }
    }

    #region IPlugin Members

    /// <summary>
    /// Plugin identity; it must stay the same across builds so the host can recognise the plugin.
    /// </summary>
    public Guid Id => new Guid("05539F4C-707C-4807-ABF9-7287D1D8A7DE");

    public string Name => MacroscopTypeName;

    public string Manufacturer => "Macroscop";

    public void Initialize(IPluginHost host)
    {
        // The logger must be set before registration so later stream code can log.
        LogFacade.LogManager = host.GetCamerasLogManager();

        RegisterPluginInterfaces(host);
    }

    private void RegisterPluginInterfaces(IPluginHost host)
    {
        var devTypeRegInfo = new DevType_RegInfo();
        devTypeRegInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        // Lookup relies on the static constructor having added this GUID.
        devTypeRegInfo.DevTypeModelName = DeviceTypeNames[devTypeRegInfo.DeviceTypeGuid];
        devTypeRegInfo.DevTypeBrandName = MacroscopTypeName;
        devTypeRegInfo.Capabilities =
          DevType_Capabilities.CanProvideConfiguratorIstance;
        // Main and minor streams both use MjpegStream6; the stream class picks the format from
        // content types at run time.
        devTypeRegInfo.GetCameraService = (conParam, subParams) =>
        {
            var retunValue =
              new CameraService(conParam, subParams);
            retunValue.StreamClasses[
              ChannelStreamTypes.Primary] = typeof(MjpegStream6);
            retunValue.StreamClasses[
              ChannelStreamTypes.ExtraStream] = typeof(MjpegStream6);
            return retunValue;
        };
        // The device type is registered before its media formats, which all refer to the same
        // GUID.
        host.RegisterDevType(devTypeRegInfo);

        var video264StreamRegInfo = new MediaStream_RegInfo();
        video264StreamRegInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        video264StreamRegInfo.StreamFormat = VideoStreamFormats.H264;
        video264StreamRegInfo.ConnectionType = NetworkConnectionTypes.Rtsp;
        video264StreamRegInfo.Capabilities.SupportedStreamTypes =
          ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        host.RegisterMediaStreamInfo(video264StreamRegInfo);

        var mjpegStreamRegInfo = new MediaStream_RegInfo();
        mjpegStreamRegInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        mjpegStreamRegInfo.StreamFormat = VideoStreamFormats.MJpeg;
        mjpegStreamRegInfo.ConnectionType = NetworkConnectionTypes.Rtsp;
        mjpegStreamRegInfo.Capabilities.SupportedStreamTypes =
          ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        // MJPEG goes through a registrar helper instead of the host call used for the other
        // formats.
        MediaStreamRegistrationExtensions.RegisterIfKnownFormat(host, mjpegStreamRegInfo);

        var mP4StreamRegInfo = new MediaStream_RegInfo();
        mP4StreamRegInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        mP4StreamRegInfo.StreamFormat = VideoStreamFormats.Mpeg4;
        mP4StreamRegInfo.ConnectionType = NetworkConnectionTypes.Rtsp;
        mP4StreamRegInfo.Capabilities.SupportedStreamTypes =
          ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        host.RegisterMediaStreamInfo(mP4StreamRegInfo);

        var custStreamRegInfo = new MediaStream_RegInfo();
        custStreamRegInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        custStreamRegInfo.StreamFormat = VideoStreamFormats.Custom;
        custStreamRegInfo.ConnectionType = NetworkConnectionTypes.Rtsp;
        custStreamRegInfo.Capabilities.SupportedStreamTypes =
          ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream;
        host.RegisterMediaStreamInfo(custStreamRegInfo);
    }
    #endregion
}
