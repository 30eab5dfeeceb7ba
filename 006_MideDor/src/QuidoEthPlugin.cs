/*
 * Registers the Papouch Quido-ETH as a device type driven by external events rather than by a
 * video source. Besides the model registry and log manager setup that the other plugins also do,
 * it supplies a discovery kit built on one device finder. Its CameraService factory attaches a
 * digital output controller and routes both IO and Primary streams to the Quido alarm sub-stream
 * class. A single TCP media stream entry with JPEG format is registered afterwards.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.IpDevices.Registration;
using Basic.Utils.Threading;

public class QuidoEthPlugin : Gardalor.IPlugin
{
    public const string QuidoEthGuid = "0A505E36-4A90-4807-8AEF-5988A5C34B0E";

    public const string BRAND_NAME = "Papouch";

    public static Dictionary<Guid, string> ModelNamesByGuid = new Dictionary<Guid, string>()
    {
        { new Guid(QuidoEthGuid), "Quido-ETH"}
    };

    static QuidoEthPlugin()
    {
        foreach (Guid key in ModelNamesByGuid.Keys)
        {
            DeviceTypeRegistry.RegisterModel(key, ModelNamesByGuid[key]);
        }
    }

    public Guid Id { get { return new Guid("D33822ED-4CAA-4317-8EFF-939750A323B8"); } }
    public string Name { get { return BRAND_NAME; } }

    public string ProviderName { get { return "Macroscop"; } }

    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager = host.GetCamerasLogManager();

        RegisterDevices(host);
    }

    private void RegisterDevices(IPluginHost b)
    {
        DevType_RegInfo d = new DevType_RegInfo();
        d.DeviceTypeGuid = new Guid(QuidoEthGuid);
        d.DevTypeModelName = ModelNamesByGuid[d.DeviceTypeGuid];
        d.DevTypeBrandName = BRAND_NAME;
        // No PTZ or sound flags are set, unlike the camera plugins.
        d.Capabilities =
            DevType_Capabilities.RESERVED              | // reserved bit
            DevType_Capabilities.SupportsExternalEvents; // device is controlled with external events

        // Each call returns a fresh kit around a new finder; the null credential is cast so the
        // compiler can choose which overload to call.
        d.GetDiscoveryKit = delegate
        {
            return new SingleFinderDiscoveryKit(new QuidoEthDeviceFinder(), (System.Net.NetworkCredential)null);
        };


        d.GetCameraService = delegate(Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
        {
            CameraService pc = new CameraService(conParam, subParams);

            // The output controller receives the same connection parameters as the service itself.
            pc.DigitalOutputsController = new QuidoDigitalIoProvider(conParam);
            pc.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.IO] = typeof(MideDor.DevCon.Quido.DigitalInputs.Quido_ETH_AlarmSubStream);
            // Primary is mapped as well as IO, matching the two stream types declared in the media
            // entry below.
            pc.StreamClasses[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(MideDor.DevCon.Quido.DigitalInputs.Quido_ETH_AlarmSubStream);

            return pc;
        };

        b.RegisterDevType(d);


        MediaStream_RegInfo m = new MediaStream_RegInfo();
        m.DeviceTypeGuid = new Guid(QuidoEthGuid);
        m.StreamFormat = Gardalor.Config.VideoStreamFormats.JPEG;
        m.ConnectionType = NetworkConnectionTypes.TCP;
        // These are exactly the two kinds mapped by the factory; any other stream kind has no
        // class assigned.
        m.Capabilities.SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.IO | Gardalor.IpDevices.ChannelStreamTypes.Primary;
        m.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        m.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

        b.RegisterMediaStreamInfo(m);
    }
}
