/*
 * Registers the virtual camera with the host. The static constructor puts one device type GUID and
 * model name into ModelNames and registers each entry with DeviceTypeRegistry. Initialize then
 * hands the host's camera log manager to Logger and calls RegisterDevices. That method describes
 * the device type, supplies a factory that builds a per-camera service wired to the PTZ control,
 * the archive provider and the stream classes, and registers a media stream profile for each of
 * five video formats. Static initialization finishes before any instance member runs, so
 * ModelNames is already filled when RegisterDevices reads it.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;

public class VirtualCameraPlugin : Gardalor.IPlugin
{
    /// <summary>
    /// The same GUID text keys ModelNames, the device type record and every media stream record,
    /// which is what ties the profiles to this device type.
    /// </summary>
    public const string DeviceTypeGuidText = "85C2C08D-7D65-7302-7882-78D18720701A";
    public const string DeviceName = "Virtual Camera";

    /// <summary>
    /// This dictionary is public and writable. RegisterDevices looks up the entry for
    /// DeviceTypeGuidText, so it throws KeyNotFoundException if that entry has been removed.
    /// </summary>
    public static Dictionary<Guid, string> ModelNames = new Dictionary<Guid, string>();

    // Порты
    public static readonly Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor DataPortDescriptor = new Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor(
           VirtualCameraStream.DefaultPort,
           VirtualCameraStream.DefaultPort,
           "WapaDataPortName",
           "WapaDataPortComment",
           Gardalor.IpDevices.NetworkPorts.NetworkPortType.Receive,
           ProtocolType.Tcp);

    static VirtualCameraPlugin()
    {
        // Only one model is added, so the loop below registers a single model.
        ModelNames.Add(new Guid(DeviceTypeGuidText),

                                     "LtvGorizont Virtual Ip Camera");

        // Регистрация моделей.

        foreach (Guid modelGuid in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(modelGuid, ModelNames[modelGuid]);
        }
    }

    public Guid Id
    {
        // A new Guid is built on each read, but from a fixed string, so the value stays the same;
        // it differs from the device type GUID.
        get { return new Guid("65539F4C-507C-5807-5BF9-5287D1D8A7DE"); }
    }

    public string Name
    {
        get { return DeviceName; }
    }

    /// <summary>
    /// Наподобие получить по бренду
    /// </summary>
    public string BrandName
    {
        get { return "LtvGorizont"; }
    }

    /// <summary>
    /// Регистрация устройств
    /// Команды вызывать в каждом отдельном классе
    /// </summary>
    public void Initialize(Gardalor.IPluginHost host)
    {
        // The logger is set before any device type is registered.
        Logger._qDhxBEZufIzGvAkRX1Wi6Dsg6nF = host.GetCamerasLogManager();

        RegisterDevices(host);
    }

    private void RegisterDevices(Gardalor.IPluginHost host)
    {
        Gardalor.IpDevices.Registration.DevType_RegInfo devTypeInfo = new Gardalor.IpDevices.Registration.DevType_RegInfo();
        devTypeInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        // The model name comes from ModelNames, while the brand field takes DeviceName.
        devTypeInfo.DevTypeModelName = ModelNames[devTypeInfo.DeviceTypeGuid];
        devTypeInfo.DevTypeBrandName = DeviceName;
        // Declares serial number and time zone support and an integrated archive. The archive flag
        // matches the IntegratedDeviceStorage type below and the archive provider and archive
        // stream that the factory installs.
        devTypeInfo.Capabilities = Gardalor.IpDevices.Registration.DevType_Capabilities.CanGetSerialNumbers
                           | Gardalor.IpDevices.Registration.DevType_Capabilities.CanGetTimeZone
                           | Gardalor.IpDevices.Registration.DevType_Capabilities.HasIntegratedArchive;

        devTypeInfo.StorageType = DeviceStorageType.IntegratedDeviceStorage; //Оборудование имеет встроенную архивную подсистему.
        // The only external port is the data port descriptor. Its port numbers were read from
        // VirtualCameraStream.DefaultPort when this class was initialized, so a later change to
        // DefaultPort does not reach it.
        devTypeInfo.ExternalNetworkPortDescriptors = new List<Gardalor.IpDevices.NetworkPorts.ExternalNetworkPortDescriptor>() { DataPortDescriptor };
        // Called for each camera with its connection and substream parameters. The archive
        // provider and the archive stream both read subParams[0], so at least one substream is
        // expected.
        devTypeInfo.GetCameraService = (conParam, subParams) =>
        {
            // The service receives the PTZ control and the archive provider through initializer
            // fields. The dictionary filled below maps each channel stream type to a stream class
            // type.
            _2gG8zobUGGRNiesmKjf0O5aHROc service = new _2gG8zobUGGRNiesmKjf0O5aHROc(conParam, subParams)
            {
                _BqtEycgaaM3Ct0StaxI1JZXlJ9m = new VirtualCameraPtzControl(conParam),
                _uYUUq6SIDkabtZ9iAvO8NpqgL8b = new VirtualCameraArchiveProvider(conParam, subParams)
            };

            // Archive maps to VirtualCameraArchiveStream, sensors and alarms reuse the Web2IpCam
            // detection and alarm substreams, and both main streams use VirtualCameraStream.
            service._ZbCxd51cq3S7CY2CtiIDX2nQSCL[Gardalor.IpDevices.ChannelStreamTypes.Archive] = typeof(VirtualCameraArchiveStream);
            service._ZbCxd51cq3S7CY2CtiIDX2nQSCL[Gardalor.IpDevices.ChannelStreamTypes.Sensors] = typeof(MideDor.DevCon.Web2IpCam.Detection.Web2IpCam_DetectionSubStream);
            service._ZbCxd51cq3S7CY2CtiIDX2nQSCL[Gardalor.IpDevices.ChannelStreamTypes.Alarms] = typeof(MideDor.DevCon.Web2IpCam.IO.Web2IpCam_AlarmSubStream);
            service._ZbCxd51cq3S7CY2CtiIDX2nQSCL[Gardalor.IpDevices.ChannelStreamTypes.PrimaryMain] = typeof(VirtualCameraStream);
            service._ZbCxd51cq3S7CY2CtiIDX2nQSCL[Gardalor.IpDevices.ChannelStreamTypes.SecondaryMain] = typeof(VirtualCameraStream);
            // Alternative streams are mapped only when exactly two substreams are configured. With
            // any other count, only the main, archive, sensor and alarm entries exist.
            if (subParams.Length == 2)
            {
                service._ZbCxd51cq3S7CY2CtiIDX2nQSCL[Gardalor.IpDevices.ChannelStreamTypes.PrimaryAlternative] = typeof(VirtualCameraStream);
                service._ZbCxd51cq3S7CY2CtiIDX2nQSCL[Gardalor.IpDevices.ChannelStreamTypes.SecondaryAlternative] = typeof(VirtualCameraStream);
            }
            return service;
        };
        // Accepts any parameters and reports success without applying anything.
        devTypeInfo.SetDeviceParameters = (conParams, subParams) => { return true; };
        host.RegisterDevType(devTypeInfo);

        // ЗАГЛУШКА j-peg: регистрация профилей потоков совместимых с моделью
        Gardalor.IpDevices.Registration.MediaStream_RegInfo mjpegInfo = new Gardalor.IpDevices.Registration.MediaStream_RegInfo();
        // Each profile repeats the device type GUID, a format and the IP connection type. It also
        // lists the stream types for that format: the same six for MJPEG, H264, HEVC and MPEG4.
        mjpegInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        mjpegInfo.StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG;
        mjpegInfo.ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.IP;
        mjpegInfo.Capabilities.SupportedStreamTypes =
            Gardalor.IpDevices.ChannelStreamTypes.PrimaryMain
            | Gardalor.IpDevices.ChannelStreamTypes.SecondaryMain
            | Gardalor.IpDevices.ChannelStreamTypes.PrimaryAlternative
            | Gardalor.IpDevices.ChannelStreamTypes.SecondaryAlternative
            | Gardalor.IpDevices.ChannelStreamTypes.Sensors
            | Gardalor.IpDevices.ChannelStreamTypes.Alarms;
        Gardalor.IpDevices.Registration.MediaStream_RegInfo mjpegStreamInfo = mjpegInfo;
        host.RegisterMediaStreamInfo(mjpegStreamInfo);

        Gardalor.IpDevices.Registration.MediaStream_RegInfo h264Info = new Gardalor.IpDevices.Registration.MediaStream_RegInfo();
        h264Info.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        h264Info.StreamFormat = Gardalor.Config.VideoStreamFormats.H264;
        h264Info.ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.IP;
        h264Info.Capabilities.SupportedStreamTypes =
            Gardalor.IpDevices.ChannelStreamTypes.PrimaryMain
            | Gardalor.IpDevices.ChannelStreamTypes.SecondaryMain
            | Gardalor.IpDevices.ChannelStreamTypes.PrimaryAlternative
            | Gardalor.IpDevices.ChannelStreamTypes.SecondaryAlternative
            | Gardalor.IpDevices.ChannelStreamTypes.Sensors
            | Gardalor.IpDevices.ChannelStreamTypes.Alarms;
        Gardalor.IpDevices.Registration.MediaStream_RegInfo h264StreamInfo = h264Info;
        host.RegisterMediaStreamInfo(h264StreamInfo);

        Gardalor.IpDevices.Registration.MediaStream_RegInfo hevcInfo = new Gardalor.IpDevices.Registration.MediaStream_RegInfo();
        hevcInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        hevcInfo.StreamFormat = Gardalor.Config.VideoStreamFormats.HEVC;
        hevcInfo.ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.IP;
        hevcInfo.Capabilities.SupportedStreamTypes =
            Gardalor.IpDevices.ChannelStreamTypes.PrimaryMain
            | Gardalor.IpDevices.ChannelStreamTypes.SecondaryMain
            | Gardalor.IpDevices.ChannelStreamTypes.PrimaryAlternative
            | Gardalor.IpDevices.ChannelStreamTypes.SecondaryAlternative
            | Gardalor.IpDevices.ChannelStreamTypes.Sensors
            | Gardalor.IpDevices.ChannelStreamTypes.Alarms;
        Gardalor.IpDevices.Registration.MediaStream_RegInfo hevcStreamInfo = hevcInfo;
        // HEVC and MxPEG go through MediaStreamRegistrar.RegisterIfKnownFormat, while MJPEG, H264
        // and MPEG4 are passed straight to the host.
        MediaStreamRegistrar.RegisterIfKnownFormat(host, hevcStreamInfo);

        Gardalor.IpDevices.Registration.MediaStream_RegInfo mpeg4Info = new Gardalor.IpDevices.Registration.MediaStream_RegInfo();
        mpeg4Info.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        mpeg4Info.StreamFormat = Gardalor.Config.VideoStreamFormats.MPEG4;
        mpeg4Info.ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.IP;
        mpeg4Info.Capabilities.SupportedStreamTypes =
            Gardalor.IpDevices.ChannelStreamTypes.PrimaryMain
            | Gardalor.IpDevices.ChannelStreamTypes.SecondaryMain
            | Gardalor.IpDevices.ChannelStreamTypes.PrimaryAlternative
            | Gardalor.IpDevices.ChannelStreamTypes.SecondaryAlternative
            | Gardalor.IpDevices.ChannelStreamTypes.Sensors
            | Gardalor.IpDevices.ChannelStreamTypes.Alarms;
        Gardalor.IpDevices.Registration.MediaStream_RegInfo mpeg4StreamInfo = mpeg4Info;
        host.RegisterMediaStreamInfo(mpeg4StreamInfo);

        // ЗАГЛУШКА mx-peg: регистрация профилей потоков совместимых с моделью
        Gardalor.IpDevices.Registration.MediaStream_RegInfo mxpegInfo = new Gardalor.IpDevices.Registration.MediaStream_RegInfo();
        mxpegInfo.DeviceTypeGuid = new Guid(DeviceTypeGuidText);
        mxpegInfo.StreamFormat = Gardalor.Config.VideoStreamFormats.MxPEG;
        mxpegInfo.ConnectionType = Gardalor.IpDevices.Registration.NetworkConnectionTypes.IP;
        // Leaves out both alternative stream types that the other four formats list.
        mxpegInfo.Capabilities.SupportedStreamTypes =
            Gardalor.IpDevices.ChannelStreamTypes.PrimaryMain
            | Gardalor.IpDevices.ChannelStreamTypes.SecondaryMain
            | Gardalor.IpDevices.ChannelStreamTypes.Sensors
            | Gardalor.IpDevices.ChannelStreamTypes.Alarms;
        Gardalor.IpDevices.Registration.MediaStream_RegInfo mxpegStreamInfo = mxpegInfo;
        MediaStreamRegistrar.RegisterIfKnownFormat(host, mxpegStreamInfo);
    }
}
