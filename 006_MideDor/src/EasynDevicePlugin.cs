/*
 * Registers a camera plugin with the host. The static constructor fills ModelNamesByGuid with six
 * series names and registers each one with DeviceTypeRegistry. Initialize then registers device
 * types and media stream descriptions for the F, F1, H and H3 series. Each per-series method
 * builds a DevType_RegInfo whose callbacks the host calls later: GetCameraService picks stream
 * provider types and PTZ controllers from the substream formats, and SetDeviceParameters pushes
 * settings. Each method then adds one or more MediaStream_RegInfo entries keyed by the same series
 * Guid. The streamer aliases declared below all resolve to HttpLivestreamProvider, so the series
 * differ in which stream slots they fill, not in the provider class.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.IpDevices.Registration;
using FSeriesStreamer = HttpLivestreamProvider;
using FSeriesAuxStreamer = HttpLivestreamProvider;
using F1SeriesStreamer = HttpLivestreamProvider;
using HSeriesStreamer = HttpLivestreamProvider;

public class EasynDevicePlugin : IPlugin
{
    /// <summary>
    /// Series Guids are parsed with new Guid wherever they are used, so each must stay a valid Guid
    /// string. The same string always yields equal Guid values, which is what lets ModelNamesByGuid
    /// lookups and the host registrations line up.
    /// </summary>
    public const string FSeriesGuid = "23F3466F-413E-4ec2-8F99-2F452E0A015C";

    public const string F1SeriesGuid = "8693F740-5920-40B7-923A-A7D1C9035D41";

    public const string MSeriesGuid = "DDF5AA65-FC5C-4F14-B76F-6AA310518BDE";
    public const string HSeriesGuid = "553ADEA0-FE62-46cb-9EC2-8A70CB1FD262";
    public const string H2SeriesGuid = "C20730AE-C454-441A-AC9F-B3609E66DAB2";
    public const string H3SeriesGuid = "654042C2-6E8F-4E13-B5CC-3FAE3D823B74";
    public const string BrandName = "Easyn";

    /// <summary>
    /// Filled once by the static constructor and read by every Register method. If a series Guid is
    /// absent, the indexer throws KeyNotFoundException during Initialize. The field is public and
    /// writable, so changes made after type initialization affect later lookups.
    /// </summary>
    public static Dictionary<Guid, string> ModelNamesByGuid;

    /// <summary>
    /// Runs once, before the first instance is created or any static member is used, so
    /// ModelNamesByGuid is populated before Initialize reads it. Dictionary.Add throws on a
    /// repeated Guid, which would surface as a TypeInitializationException.
    /// </summary>
    static EasynDevicePlugin()
    {
        ModelNamesByGuid = new Dictionary<Guid, string>();
        ModelNamesByGuid.Add(new Guid(FSeriesGuid), "F series");
        ModelNamesByGuid.Add(new Guid(F1SeriesGuid), "F1 series");
        ModelNamesByGuid.Add(new Guid(MSeriesGuid), "M series");
        ModelNamesByGuid.Add(new Guid(HSeriesGuid), "H series");
        ModelNamesByGuid.Add(new Guid(H2SeriesGuid), "H2 series");
        ModelNamesByGuid.Add(new Guid(H3SeriesGuid), "H3 series");

        // Registers all six models, including M and H2, which get no device type or stream
        // registration in Initialize.
        foreach (Guid id in ModelNamesByGuid.Keys)
        {
            DeviceTypeRegistry.RegisterModel(id, ModelNamesByGuid[id]);
        }
    }

    public Guid Id
    {
        // A new Guid is built on every read, but from the same literal, so the plugin identity
        // compares equal across calls.
        get { return new Guid("88D9AB06-A213-423f-A2A7-D0C83F8D4DFE"); }
    }

    public string Name
    {
        get { return BrandName; }
    }

    public string VendorName => "Macroscop";

    public void Initialize(IPluginHost host)
    {
        // The host's camera log manager is installed into the static LogFacade before any series
        // is registered, so it is already set when the host later invokes the registered
        // callbacks.
        LogFacade.LogManager =
            host.GetCamerasLogManager();

        RegisterFSeries(host);
        RegisterF1Series(host);
        RegisterHSeries(host);
        RegisterH3Series(host);
    }

    /// <summary>
    /// F1 series: discovery only, with no PTZ, and an H264 primary stream over TCP.
    /// </summary>
    void RegisterF1Series(IPluginHost host)
    {
        // Регистрация поддержки дискавери устроуйств 1 серии
        DevType_RegInfo registor_1 = new DevType_RegInfo();
        // Every series builds its own OnvifDiscoveryKit with the same case-insensitive pattern and
        // the same null, null, 0 arguments. A new kit and a new Regex are created each time the
        // host invokes this factory.
        registor_1.GetDiscoveryKit = () =>
            new OnvifDiscoveryKit(
                new System.Text.RegularExpressions.Regex(
                    "Easy\\s*-?\\s*N",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase),
                null,
                null,
                0);

        registor_1.DeviceTypeGuid = new Guid(F1SeriesGuid);
        // Looks up the Guid assigned just above, so this line must follow the DeviceTypeGuid
        // assignment.
        registor_1.DevTypeModelName = ModelNamesByGuid[registor_1.DeviceTypeGuid];
        registor_1.DevTypeBrandName = BrandName;

        registor_1.Capabilities = DevType_Capabilities.Discovery;
        registor_1.GetCameraService =
            delegate (Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
            {
                CameraService serv = new CameraService(conParam, subParams);
                // subParams must hold at least one element, or indexing throws. Only an H264 first
                // substream gets a Primary provider; for any other format this callback sets no
                // Primary provider.
                if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
                    serv.StreamProviders[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(F1SeriesStreamer);

                return serv;
            };

        registor_1.SetDeviceParameters =
            (Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) =>
            {
                if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
                    F1SeriesStreamer.SetCameraSettings(conParams, subParams);

                // Reports success whatever the format, including when no settings were sent.
                return true;
            };

        host.RegisterDevType(registor_1);

        // Регистрация основных потоков 1 серии
        MediaStream_RegInfo mediaStream_1 = new MediaStream_RegInfo();
        mediaStream_1.DeviceTypeGuid = new Guid(F1SeriesGuid);
        mediaStream_1.StreamFormat = Gardalor.Config.VideoStreamFormats.H264;
        mediaStream_1.ConnectionType = NetworkConnectionTypes.TCP;
        mediaStream_1.Capabilities.SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.Primary;
        mediaStream_1.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mediaStream_1.Capabilities.SupportedDeviceParameters = new DeviceParameters[] {
            DeviceParameters.AF_FullRange, default(DeviceParameters) };
        host.RegisterMediaStreamInfo(mediaStream_1);
    }

    /// <summary>
    /// F series supports PTZ plus discovery. Each created service gets a new FSeriesConnection PTZ
    /// controller and a Mjpeg provider, and an H264 first substream also adds a Primary provider.
    /// </summary>
    void RegisterFSeries(IPluginHost host)
    {
        // Регистрация поддержки дискавери устроуйств F
        DevType_RegInfo registor_1 = new DevType_RegInfo();
        registor_1.GetDiscoveryKit = () =>
            new OnvifDiscoveryKit(
                new System.Text.RegularExpressions.Regex(
                    "Easy\\s*-?\\s*N",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase),
                null,
                null,
                0);

        registor_1.DeviceTypeGuid = new Guid(FSeriesGuid);
        registor_1.DevTypeModelName = ModelNamesByGuid[registor_1.DeviceTypeGuid];
        registor_1.DevTypeBrandName = BrandName;

        registor_1.Capabilities = DevType_Capabilities.PTZ | DevType_Capabilities.Discovery;
        registor_1.GetCameraService =
            delegate (Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
            {
                CameraService serv = new CameraService(conParam, subParams);
                serv.PtzController = new FSeriesConnection(conParam.Address, conParam.Login, conParam.Password, conParam.Id);
                serv.StreamProviders[Gardalor.IpDevices.ChannelStreamTypes.Mjpeg] = typeof(FSeriesAuxStreamer);
                if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
                    serv.StreamProviders[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(FSeriesStreamer);

                return serv;
            };

        registor_1.SetDeviceParameters =
            delegate (Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
            {
                if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
                    FSeriesStreamer.SetCameraSettings(conParams, subParams);

                return true;
            };

        host.RegisterDevType(registor_1);

        // Регистрация главного потока
        MediaStream_RegInfo mediaStream_0 = new MediaStream_RegInfo();
        mediaStream_0.DeviceTypeGuid = new Guid(FSeriesGuid);
        mediaStream_0.StreamFormat = Gardalor.Config.VideoStreamFormats.H264;
        mediaStream_0.ConnectionType = NetworkConnectionTypes.TCP;
        // The single H264 registration advertises both Mjpeg and Primary stream types, matching
        // the two slots GetCameraService can fill.
        mediaStream_0.Capabilities.SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.Mjpeg | Gardalor.IpDevices.ChannelStreamTypes.Primary;
        mediaStream_0.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mediaStream_0.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mediaStream_0);
    }

    /// <summary>
    /// H3 series supports PTZ, discovery and device parameters. Its providers depend on the format
    /// of the first substream and of an optional second one.
    /// </summary>
    void RegisterH3Series(IPluginHost host)
    {
        // Регистрация поддержки дискавери устроуйств H3
        DevType_RegInfo registor_1 = new DevType_RegInfo();
        registor_1.GetDiscoveryKit = () =>
            new OnvifDiscoveryKit(
                new System.Text.RegularExpressions.Regex(
                    "Easy\\s*-?\\s*N",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase),
                null,
                null,
                0);

        registor_1.DeviceTypeGuid = new Guid(H3SeriesGuid);
        registor_1.DevTypeModelName = ModelNamesByGuid[registor_1.DeviceTypeGuid];
        registor_1.DevTypeBrandName = BrandName;

        registor_1.Capabilities = DevType_Capabilities.PTZ | DevType_Capabilities.Discovery | DevType_Capabilities.DeviceParamsSupport;
        registor_1.GetCameraService =
            delegate (Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
            {
                CameraService serv = new CameraService(conParam, subParams);
                // Hi3510PtzController is given no connection id, unlike the F series controller.
                serv.PtzController = new Hi3510PtzController(conParam.Address, conParam.Login, conParam.Password);
                // Example: substreams [MJPEG] fill Primary, ExtraStream and Mjpeg with
                // HttpLivestreamProvider. [H264] fills only Primary, with HttpRtspCamera, and
                // [H264, MJPEG] also sets ExtraStream through the check below. A first substream
                // in any other format leaves Primary unset.
                if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
                {
                    // ForMain MJPEG
                    serv.StreamProviders[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(HttpLivestreamProvider);

                    // ForExtraStream MJPEG
                    serv.StreamProviders[Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(HttpLivestreamProvider);

                    // ForJPEG MJPEG
                    serv.StreamProviders[Gardalor.IpDevices.ChannelStreamTypes.Mjpeg] = typeof(HttpLivestreamProvider);
                }
                else if (subParams[0].StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
                {
                    // ForMain H264
                    serv.StreamProviders[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(HttpRtspCamera);
                }
                // Evaluated after the first-substream branch, so with two MJPEG substreams
                // ExtraStream is assigned the same type twice. A second substream in any other
                // format adds nothing.
                if (subParams.Length == 2 && subParams[1].StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
                {// ForSecond MJPEG
                    serv.StreamProviders[Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(HttpLivestreamProvider);
                }

                return serv;
            };

        registor_1.SetDeviceParameters =
                delegate (Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams)
                {
                    // Settings go to the provider class that matches the substream format:
                    // HttpLivestreamProvider for MJPEG and HttpRtspCamera for H264. Other formats
                    // send nothing and still return true.
                    if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.MJPEG)
                        HttpLivestreamProvider.SetCameraSettings(conParams, subParams);
                    else if (subParams.StreamFormat == Gardalor.Config.VideoStreamFormats.H264)
                        HttpRtspCamera.SetCameraSettings(conParams, subParams);

                    return true;
                };

        host.RegisterDevType(registor_1);

        // Регистрация главного потока H3
        MediaStream_RegInfo mediaStream_1 = new MediaStream_RegInfo();
        mediaStream_1.DeviceTypeGuid = new Guid(H3SeriesGuid);
        // Registered as MJPEG, advertising Primary, ExtraStream and Mjpeg, the three slots that
        // the MJPEG branch of GetCameraService fills.
        mediaStream_1.StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG;
        mediaStream_1.ConnectionType = NetworkConnectionTypes.TCP;
        mediaStream_1.Capabilities.SupportedStreamTypes =
            Gardalor.IpDevices.ChannelStreamTypes.Primary |
            Gardalor.IpDevices.ChannelStreamTypes.ExtraStream |
            Gardalor.IpDevices.ChannelStreamTypes.ExtraStream |
            Gardalor.IpDevices.ChannelStreamTypes.Mjpeg;
        mediaStream_1.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mediaStream_1.Capabilities.SupportedDeviceParameters = new DeviceParameters[] {
            DeviceParameters.AF_OnePush, DeviceParameters.AF_OnePush };
        host.RegisterMediaStreamInfo(mediaStream_1);
    }

    /// <summary>
    /// H series supports discovery and device parameters but not PTZ. No SetDeviceParameters
    /// callback is assigned here.
    /// </summary>
    void RegisterHSeries(IPluginHost host)
    {
        // Регистрация поддержки дискавери устроуйств серии H
        DevType_RegInfo hRegister = new DevType_RegInfo()
        {
            GetDiscoveryKit = () =>
                new OnvifDiscoveryKit(
                    new System.Text.RegularExpressions.Regex(
                        "Easy\\s*-?\\s*N",
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase),
                    null,
                    null,
                    0),
            DeviceTypeGuid = new Guid(HSeriesGuid),
        };

        hRegister.DevTypeModelName = ModelNamesByGuid[hRegister.DeviceTypeGuid];
        hRegister.DevTypeBrandName = BrandName;

        hRegister.Capabilities = DevType_Capabilities.DeviceParamsSupport | DevType_Capabilities.Discovery;
        hRegister.GetCameraService =
            delegate (Gardalor.RealTimeFrameProviding.ConnectionParameters conParam, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
            {
                CameraService serv = new CameraService(conParam, subParams);
                // Primary is set whatever the first substream format. ExtraStream is set only when
                // exactly two substreams are passed: [H264, MJPEG] fills both slots, while [H264]
                // fills Primary only.
                serv.StreamProviders[Gardalor.IpDevices.ChannelStreamTypes.Primary] = typeof(HSeriesStreamer);
                if (subParams.Length == 2)
                    serv.StreamProviders[Gardalor.IpDevices.ChannelStreamTypes.ExtraStream] = typeof(HSeriesStreamer);
                return serv;
            };
        host.RegisterDevType(hRegister);

        // Регистрация main потока H

        // H264
        MediaStream_RegInfo mediaStream_1 = new MediaStream_RegInfo();
        // H series gets two stream registrations under the same Guid, H264 and MJPEG, and both
        // advertise the Primary and ExtraStream types.
        mediaStream_1.DeviceTypeGuid = new Guid(HSeriesGuid);
        mediaStream_1.StreamFormat = Gardalor.Config.VideoStreamFormats.H264;
        mediaStream_1.ConnectionType = NetworkConnectionTypes.TCP;
        mediaStream_1.Capabilities.SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.Primary | Gardalor.IpDevices.ChannelStreamTypes.ExtraStream;
        mediaStream_1.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mediaStream_1.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mediaStream_1);

        // MJPEG
        MediaStream_RegInfo mediaStream_2 = new MediaStream_RegInfo();
        mediaStream_2.DeviceTypeGuid = new Guid(HSeriesGuid);
        mediaStream_2.StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG;
        mediaStream_2.ConnectionType = NetworkConnectionTypes.TCP;
        mediaStream_2.Capabilities.SupportedStreamTypes = Gardalor.IpDevices.ChannelStreamTypes.Primary | Gardalor.IpDevices.ChannelStreamTypes.ExtraStream;
        mediaStream_2.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mediaStream_2.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mediaStream_2);
    }
}
