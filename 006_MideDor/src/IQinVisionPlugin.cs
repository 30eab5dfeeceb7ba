/*
 * Registers one camera model with the plugin host so it can be discovered, connected and
 * configured as a single-stream MJPEG device over HTTP. The static constructor fills the
 * model-name table and passes each entry to DeviceTypeRegistry before any member of the class is
 * used. Initialize then sets the log manager and calls RegisterDevice. RegisterDevice looks the
 * model name up in that table, builds and registers the device-type record with its discovery,
 * service and settings callbacks, and finally registers the stream description.
 */
using System;
using System.Collections.Generic;

using Gardalor;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.IpDevices;
using Gardalor.IpDevices.DeviceObjects;
using Gardalor.IpDevices.DeviceRegistration;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.ConnectionMonitoring;
using Gardalor.PluginSupport.Logging;
using Gardalor.RealTimeFrameProviding;

using Basic.Device.DeviceDiscovery;
using Basic.Device.CameraService;
using Basic.Device.Discovery.Verificators.RegularExpression;

using Basic.Utils.IO;
using Gardalor.IpDevices.Util;

using System.Text.RegularExpressions;


public class IQinVisionPlugin : IPlugin
{
    public const string DevTypeGuidText = "921F47BF-3B3D-48a7-A07A-A4C6886DA24E";

    public const string BrandName = "IQinVision";

    public static Dictionary<Guid, string> ModelNames;
    /// <summary>
    /// Runs once, before the type is first used, so ModelNames already holds its single entry when
    /// RegisterDevice reads it.
    /// </summary>
    static IQinVisionPlugin()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(DevTypeGuidText), "IQeye 300 Series");
        foreach (Guid guid in ModelNames.Keys)
            DeviceTypeRegistry.RegisterModel(guid, ModelNames[guid]);
    }

    #region IPlugin Members

    public Guid Id
    {
        // A new Guid is parsed on every call, but always from the same constant text, so the value
        // never changes between calls.
        get { return new Guid("DD438B14-F3F8-43ee-9A37-0A3BA797AD27"); }
    }

    public string Name
    {
        get { return BrandName; }
    }

    public string Vendor
    {
        get { return "Macroscop"; }
    }

    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterDevice(host);
    }
    private void RegisterDevice(IPluginHost devMan)
    {
        DevType_RegInfo devInfo = new DevType_RegInfo();
        // The pattern is case-insensitive and allows optional whitespace and an optional hyphen
        // between the three parts of the brand text.
        devInfo.GetDiscoveryKit = () => new OnvifDiscoveryKit(new Regex(@"IQ\s*-?\s*in\s*-?\s*Vision", RegexOptions.IgnoreCase), null, null, RegexVerificationFlags.None);
        devInfo.DeviceTypeGuid = new Guid(DevTypeGuidText);
        // The lookup throws KeyNotFoundException if the table lacks this GUID; the static
        // constructor adds exactly this key.
        devInfo.DevTypeModelName = ModelNames[devInfo.DeviceTypeGuid];
        devInfo.DevTypeBrandName = BrandName;
        devInfo.Capabilities = DevType_Capabilities.MJPEG;
        devInfo.GetCameraService = new GetCameraServiceDelegate((conParam, subParams) =>
        {
            var camServ = new CameraService(conParam, subParams);
            // Only the first sub-stream's format is checked, and indexing throws if subParams is
            // empty. For a non-MJPEG format the Primary stream class is left as CameraService set
            // it.
            if (subParams[0].StreamFormat == VideoStreamFormats.MJPEG)
            {
                camServ.StreamClasses[ChannelStreamTypes.Primary] = typeof(SnapshotSubStream);
            }

            return camServ;
        });
        devInfo.SetDeviceParameters = new SetDeviceParametersDelegate((conParams, subParams) =>
        {
            if (subParams.StreamFormat == VideoStreamFormats.MJPEG)
                SnapshotSubStream.SetCameraSettings(conParams, subParams);
            // Reports success whatever the format, even when no settings call was made.
            return true;
        });
        devMan.RegisterDevType(devInfo);

        MediaStream_RegInfo reginfo_300 = new MediaStream_RegInfo();
        reginfo_300.DeviceTypeGuid = new Guid(DevTypeGuidText);
        reginfo_300.StreamFormat = VideoStreamFormats.MJPEG;
        reginfo_300.ConnectionType = NetworkConnectionTypes.Http;
        // Only the primary stream type is declared, which matches the service callback setting a
        // class for Primary alone.
        reginfo_300.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Primary;

        // Both arrays have two elements, and every element holds the enum's default value.
        reginfo_300.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        reginfo_300.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

        devMan.RegisterMediaStreamInfo(reginfo_300);
    }
    #endregion
}
