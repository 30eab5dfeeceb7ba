/*
 * Registers one camera model with the host. The static constructor fills ModelNames and records
 * each entry in DeviceTypeRegistry, then Initialize points LogFacade at the host's camera log
 * manager and calls RegisterJassunModel. That method registers one DevType_RegInfo with a
 * discovery-kit factory, capabilities, the default port and a camera-service factory, followed by
 * two TCP media-stream records under the same GUID. Every step finds the model through
 * JassunModelGuid, so the GUID string, the dictionary key and the registered records must stay in
 * step.
 */
using System;
using System.Collections.Generic;

using System.Text.RegularExpressions;
using Basic.Device.Discovery.Verificators.RegularExpression;
using System.Net;
using Gardalor.IpDevices.Registration;

public class JassunPlugin : Gardalor.IPlugin
{
    #region Fields

    public const string JassunModelGuid = "9E66BE22-586B-4B30-A478-C5C66823A30A";
    public const string BrandName = "Jassun";

    /// <summary>
    /// Filled once by the static constructor and read by RegisterJassunModel; a missing key there
    /// throws KeyNotFoundException.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames = null;

    #endregion // Fields

    /// <summary>
    /// Runs before the class is first used, so ModelNames is ready before Initialize; Add throws
    /// ArgumentException on a repeated GUID.
    /// </summary>
    static JassunPlugin()
    {

        ModelNames = new Dictionary<Guid, string>();

        ModelNames.Add(new Guid(JassunModelGuid), "JSI-C,D,DV,DPV,XV-200,300IR");

        foreach (var item in ModelNames.Keys)
        {
            DeviceTypeRegistry.
                RegisterModel
                (item, ModelNames[item]);
        }
    }

    #region Properties

    public Guid Id
    {
        get
        {
            return new Guid("{7CDB087E-4F55-4237-9E8F-9B0C3109982F}");
        }
    }

    public string Name
    {
        get
        {
            return BrandName;
        }
    }

    public string Vendor
    {
        get
        {
            return "Macroscop";
        }
    }

    #endregion // Properties

    #region Methods

    public void Initialize(Gardalor.IPluginHost host)
    {
        // Set before registering so that later logging goes through the host's log manager.
        LogFacade.LogManager = host.GetCamerasLogManager();
        RegisterJassunModel(host);
    }

    void RegisterJassunModel(Gardalor.IPluginHost host)
    {
        var regInfo = new Gardalor.IpDevices.Registration.DevType_RegInfo();
        // Each call builds a fresh kit: the first regex finds the brand name ignoring case; the
        // second needs JSI, optional whitespace, a hyphen and one more character, so "jsi - 300IR"
        // matches and "JSI300" does not.
        regInfo.GetDiscoveryKit = delegate()
        {

            return new OnvifDiscoveryKit(
                new Regex(BrandName, RegexOptions.IgnoreCase),
                new Regex(@"JSI\s*-.+", RegexOptions.IgnoreCase),
                new NetworkCredential("admin", "admin"),
                RegexVerificationFlags.None);
        };

        regInfo.DeviceTypeGuid = new Guid(JassunModelGuid);
        regInfo.DevTypeModelName = ModelNames[regInfo.DeviceTypeGuid];

        regInfo.DevTypeBrandName = BrandName;

        regInfo.Capabilities =
          Gardalor.IpDevices.Registration.DevType_Capabilities.HttpAddressable |
          Gardalor.IpDevices.Registration.DevType_Capabilities.MotionDetection |
          Gardalor.IpDevices.Registration.DevType_Capabilities.LocalChannelNumbersQueryable |
          Gardalor.IpDevices.Registration.DevType_Capabilities.OutputSound;

        regInfo.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>()
          { NetworkPortCatalog.DefaultPortDescriptor};

        // Primary and PrimaryStream are always mapped; the two extra types are added only for
        // exactly two substream sets. A null subParams throws on Length.
        regInfo.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
        {
            var service = new CameraService(conParam, subParams);
            service.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(VidigiRtspStreamProvider);
            service.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.PrimarySecondary] = typeof(VidigiRtspStreamProvider);
            if (subParams.Length == 2)
            {
                service.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(VidigiRtspStreamProvider);
                service.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.ExtraArchiveStream] = typeof(VidigiRtspStreamProvider);
            }
            return service;
        };

        regInfo.SetDeviceParameters = null;

        host.RegisterDevType(regInfo);

        // This nested initializer sets SupportedStreamTypes on the object the constructor made, so
        // Capabilities must not be null.
        Gardalor.IpDevices.Registration.MediaStream_RegInfo msRegInfo = new Gardalor.IpDevices.Registration.MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(JassunModelGuid),
            StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG,
            ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Tcp,
            Capabilities = { SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.All },
        };

        host.RegisterMediaStreamInfo(msRegInfo);

        // A second record under the same GUID, so the type offers MJPEG and MPEG4 over TCP.
        msRegInfo = new Gardalor.IpDevices.Registration.MediaStream_RegInfo()
        {
            DeviceTypeGuid = new Guid(JassunModelGuid),
            StreamFormat = Gardalor.Config.VideoStreamFormats.MPEG4,
            ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.Tcp,
            Capabilities = { SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.All },
        };

        host.RegisterMediaStreamInfo(msRegInfo);
    }
    #endregion // Methods
}
