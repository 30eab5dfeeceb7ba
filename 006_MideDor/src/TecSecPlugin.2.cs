/*
 * Registers two board models: one is set up by hand with Dynacolor controllers and streams, and
 * the other is handed to UniviewDeviceRegistrar. The static constructor adds both GUID-to-name
 * pairs and registers each in DeviceTypeRegistry. Initialize sets the host's log manager, then
 * registers the E3 board and after it the H4/H5 board. The E3 registration installs a camera
 * service factory plus two media stream descriptions, H264 over TCP and MJPEG over HTTP, with
 * identical stream type sets.
 */
using System;
using System.Collections.Generic;

using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.NetworkPorts;

public class TecSecPlugin : IPlugin
{
    public const string TECSEC_E3_BOARD = "72B9FAE3-8B59-4057-A261-98E5A325C5F8";
    public const string TECSEC_H4_H5_BOARD = "7EEDBCE3-108D-4FDF-92E6-E3468BBF23DF";
    public const string BrandName = "TecSec";

    public static Dictionary<Guid, string> ModelsNames;
    static TecSecPlugin()
    {
        //----------= Добавление доступных моделей =----------
        ModelsNames = new Dictionary<Guid, string>();
        ModelsNames.Add(new Guid(TECSEC_E3_BOARD), "xx-E3");
        // One GUID covers two product names, so both boards are shown under a single model entry.
        ModelsNames.Add(new Guid(TECSEC_H4_H5_BOARD), "xx-H4, xx-H5");

        //Регистрация всех доступных моделей
        foreach (var model in ModelsNames.Keys)
            DeviceTypeRegistry.RegisterModel(model, ModelsNames[model]);
    }

    public Guid Id
    {
        get { return new Guid("C7F09678-1897-4D3B-80FD-34F245593159"); }
    }

    public string Name
    {
        //Возвращает имя плагина, чтобы потом показывать пользователю
        get { return BrandName; }
    }
    public string HardwareVendor => "Macroscop";

    /// <summary>
    /// All registration for the H4/H5 GUID goes through UniviewDeviceRegistrar, with the model name
    /// taken from ModelsNames and null passed as the last argument.
    /// </summary>
    static void RegisterTecSec_UNI24HDB(IPluginHost host)
    {
        Guid devGuid = new Guid(TECSEC_H4_H5_BOARD);
        UniviewDeviceRegistrar.RegisterUniviewCamera(host, devGuid, BrandName, TecSecPlugin.ModelsNames[devGuid], null);
    }

    public void Initialize(IPluginHost host)
    {
        // The log manager is set before either model is registered.
        LogFacade.LogManager = host.GetCamerasLogManager();

        this.RegisterTecSec_xxxv6(host);
        RegisterTecSec_UNI24HDB(host);
    }

    #region IPLUGIN
    private void RegisterTecSec_xxxv6(IPluginHost host)
    {
        DevType_RegInfo devRegInfo = new DevType_RegInfo();
        // Guid parsing ignores case, so this lowercase literal equals TECSEC_E3_BOARD and the
        // ModelsNames lookup on the next line returns "xx-E3".
        devRegInfo.DeviceTypeGuid = new Guid("72b9fae3-8b59-4057-a261-98e5a325c5f8");
        devRegInfo.DevTypeModelName = TecSecPlugin.ModelsNames[devRegInfo.DeviceTypeGuid];
        devRegInfo.DevTypeBrandName = BrandName;

        // Ptz is listed twice, and OR-ing it again does not change the value.
        devRegInfo.Capabilities = DevType_Capabilities.IsCamera
                                | DevType_Capabilities.Ptz
                                | DevType_Capabilities.Ptz
                                | DevType_Capabilities.Discovery;

        devRegInfo.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor>()
        {
            NetworkPortCatalog.DefaultPortDescriptor
        };

        // Each call builds a service whose PTZ controller and alarm source both work from the same
        // connection parameters.
        devRegInfo.GetCameraService = (conParam, subParams) =>
        {
            var serv = new CameraService(conParam, subParams)
            {
                PtzController = new DynacolorPtzControl(conParam),
                AlarmSource = new DynacolorIoController(conParam)
            };

            // IO goes to the Dynacolor IO substream, while motion detection and every video stream
            // type go to DynacolorMotionDetectionStream.
            serv.StreamClasses[ChannelStreamTypes.IO] = typeof(MideDor.DevCon.Dynacolor.IO.Dynacolor_IO_SubStream);
            serv.StreamClasses[ChannelStreamTypes.MdStream] = typeof(DynacolorMotionDetectionStream);
            serv.StreamClasses[ChannelStreamTypes.Mjpeg] = typeof(DynacolorMotionDetectionStream);
            serv.StreamClasses[ChannelStreamTypes.Primary] = typeof(DynacolorMotionDetectionStream);

            // The secondary video types are mapped only when exactly two substream parameter sets
            // are supplied.
            if (subParams.Length == 2)
            {
                serv.StreamClasses[ChannelStreamTypes.MjpegSecondary] = typeof(DynacolorMotionDetectionStream);
                serv.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof(DynacolorMotionDetectionStream);
            }
            return serv;
        };

        host.RegisterDevType(devRegInfo);

        //PRIMARY MAINSTREAM
        MediaStream_RegInfo mainRegInfo;

        // This is the H264 description over plain TCP, covering the same stream types as the HTTP
        // description below.
        mainRegInfo = new MediaStream_RegInfo();
        mainRegInfo.DeviceTypeGuid = new Guid("72b9fae3-8b59-4057-a261-98e5a325c5f8");
        mainRegInfo.StreamFormat = VideoStreamFormats.H264;
        mainRegInfo.ConnectionType = NetworkConnectionTypes.Tcp;
        mainRegInfo.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Mjpeg
                                                        | ChannelStreamTypes.MjpegSecondary
                                                        | ChannelStreamTypes.Primary
                                                        | ChannelStreamTypes.ExtraStream
                                                        | ChannelStreamTypes.MdStream
                                                        | ChannelStreamTypes.IO;

        // Both arrays get two elements without assigning them, so each element holds the default
        // value of DeviceParameters.
        mainRegInfo.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mainRegInfo.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];
        host.RegisterMediaStreamInfo(mainRegInfo);

        //---------------
        MediaStream_RegInfo mainRegInfoHTTP;

        // This description differs from the TCP one only in its MJPEG format and HTTP connection
        // type; the GUID and stream types are the same.
        mainRegInfoHTTP = new MediaStream_RegInfo();
        mainRegInfoHTTP.DeviceTypeGuid = new Guid("72b9fae3-8b59-4057-a261-98e5a325c5f8");
        mainRegInfoHTTP.StreamFormat = VideoStreamFormats.MJPEG;
        mainRegInfoHTTP.ConnectionType = NetworkConnectionTypes.Http;
        mainRegInfoHTTP.Capabilities.SupportedStreamTypes = ChannelStreamTypes.Mjpeg
                                                            | ChannelStreamTypes.MjpegSecondary
                                                            | ChannelStreamTypes.Primary
                                                            | ChannelStreamTypes.ExtraStream
                                                            | ChannelStreamTypes.MdStream
                                                            | ChannelStreamTypes.IO;

        // These arrays are sized like the TCP description's and are also left unassigned.
        mainRegInfoHTTP.Capabilities.SupportedExtraParameters = new DeviceParameters[2];
        mainRegInfoHTTP.Capabilities.SupportedDeviceParameters = new DeviceParameters[2];

        host.RegisterMediaStreamInfo(mainRegInfoHTTP);
    }

    #endregion
}
