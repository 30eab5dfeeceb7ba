/*
 * Registers one H.264 camera type with the plugin host. A static constructor fills a one-entry
 * model table and registers it with the device type registry. Initialize then builds the device
 * type record from that table and hands the record, plus a media stream description, to the host.
 * The camera service factory on the record maps each channel stream kind to a stream class: the
 * detection substream serves input, event and motion streams, and the default substream serves
 * video.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.iTech.Models.iTech_IPe_PTZ.Detection;
// This type is a Caldabex 6xxx (its registration's names, the 34567 detection port): its drivers are the built
// Caldabex Alert type's (CaldabexAlertPlugin).
using H264VideoReceiverStreamingProtocol = DefaultSubStream;
using iTech_IPe_PTZ_DetectionSubStream = MideDor.DevCon.Caldabex.Models.Caldabex_6xxx.Detection.Caldabex_6xxx_DetectionSubStream;

/// <summary>
/// Плагин для объявления поддерживаемого типа устройств (ip камер)
/// </summary>
public class ElexPlugin : IPlugin
{
    #region Константы

    /// <summary>
    /// Parsed with new Guid in the static constructor and twice in RegisterDevTypes. Each parse
    /// yields an equal value, so the dictionary lookup in RegisterDevTypes finds the entry added
    /// from this string.
    /// </summary>
    public const string DeviceTypeId = "EB0E620B-9749-4FF9-9BE2-5EC3750294E3";


    /// <summary>
    /// Производитель камеры
    /// </summary>
    public const string BrandName_Elex = "Elex";       

  
    #endregion

    #region Статические Поля

    /// <summary>
    /// Словарь поддерживаемых типов камер
    /// </summary>
    public static Dictionary<Guid, string> ModelNames;

    /// <summary>
    /// Both port number arguments carry the same value. The descriptor is listed after the catalog
    /// default port on the device type record, whose capabilities include ExternalNetworkPorts.
    /// </summary>
    public static ExternalNetworkPortDescriptor CaldabexDetectionPort = new ExternalNetworkPortDescriptor(34567, 34567, "Caldabex6xxxDetectionPortName", "Caldabex6xxxDetection", NetworkPortType.ListenTcp, ProtocolType.Tcp);




    #endregion

    #region Открыть/Закрыть

    /// <summary>
    /// Runs once before any static or instance member of the class is first used, so ModelNames is
    /// filled before Initialize reads it. A duplicate key added here would throw ArgumentException
    /// and fail type initialization.
    /// </summary>
    static ElexPlugin()
    {
        ModelNames = new Dictionary<Guid, string>();
        ModelNames.Add(new Guid(DeviceTypeId), "IP-series");

        foreach (var guid in ModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid, ModelNames[guid]);
        }
    }

    #endregion

    #region Интерфейс IPlugin

    /// <summary>
    /// A new Guid is built on every read, but all reads compare equal because the string is fixed.
    /// </summary>
    public Guid Id { get { return new Guid("3E193FB9-F26D-44DC-AEC0-870001241308"); } }

    public string Name { get { return BrandName_Elex; } }

    public string TargetSystemName { get { return "Macroscop"; } }

    /// <summary>
    /// Waiter for plugin initialize
    /// </summary>
    public void Initialize(IPluginHost host)
    {
        RegisterDevTypes(host);
    }

    #endregion   

    #region Методы

    /// <summary>
    /// Работа со словарём поддерживаемых функций
    /// </summary>
    /// <param name="host"></param>
    private void RegisterDevTypes(IPluginHost host)
    {
        #region Caldabex6xxx EB0E620B-9749-4FF9-9BE2-5EC3750294E3
        DevType_RegInfo h264_caldabex = new DevType_RegInfo();
        h264_caldabex.DeviceTypeGuid = new Guid(DeviceTypeId);

        // The indexer throws KeyNotFoundException for an absent key. The static constructor adds
        // exactly this Guid, so the lookup returns the single model name.
        h264_caldabex.DevTypeModelName = ModelNames[h264_caldabex.DeviceTypeGuid];
        h264_caldabex.DevTypeBrandName = BrandName_Elex;
       

        h264_caldabex.Capabilities =                         
                                  DevType_Capabilities.Ptz |
                                  DevType_Capabilities.PresetsSupport |
                                  DevType_Capabilities.Archive |
                                  DevType_Capabilities.DigitalInputs |
                                  DevType_Capabilities.ExternalNetworkPorts;





        h264_caldabex.SupportedOutputSoundCodec = new G711AOutputSoundCodec(320);
        h264_caldabex.ExternalNetworkPortDescriptors = new List<ExternalNetworkPortDescriptor> { NetworkPortCatalog.DefaultPortDescriptor, CaldabexDetectionPort };

        // The host calls this factory with the connection settings and substream parameters.
        // subParams must not be null, since its Length is read below.
        h264_caldabex.GetCameraService = delegate(ConnectionParameters conParam, SubStreamParameters[] subParams)
                                          {
                                              var cs = new CameraService(conParam, subParams);

                                              // Input, event and motion detection streams all map
                                              // to the same detection substream class.
                                              cs.StreamClasses[ChannelStreamTypes.IO] = typeof(iTech_IPe_PTZ_DetectionSubStream);
                                              cs.StreamClasses[ChannelStreamTypes.Event] = typeof(iTech_IPe_PTZ_DetectionSubStream);
                                              cs.StreamClasses[ChannelStreamTypes.MdStream] = typeof(iTech_IPe_PTZ_DetectionSubStream);



                                              cs.StreamClasses[ChannelStreamTypes.Primary] = typeof(H264VideoReceiverStreamingProtocol);
                                              cs.StreamClasses[ChannelStreamTypes.PrimarySecondary] = typeof(H264VideoReceiverStreamingProtocol);
                                              // Extra streams are mapped only for exactly two
                                              // substream parameters. With one, only Primary and
                                              // PrimarySecondary are set; with three or more, the
                                              // extra entries are also left unset.
                                              if (subParams.Length == 2)
                                              {
                                                  cs.StreamClasses[ChannelStreamTypes.ExtraStream] = typeof (H264VideoReceiverStreamingProtocol);
                                                  cs.StreamClasses[ChannelStreamTypes.ExtraArchiveStream] = typeof (H264VideoReceiverStreamingProtocol);

                                              }


                                              return cs;
       
                                          };

        host.RegisterDevType(h264_caldabex);



        MediaStream_RegInfo h264_caldabex_0 = new MediaStream_RegInfo();
        h264_caldabex_0.DeviceTypeGuid = new Guid(DeviceTypeId);

        h264_caldabex_0.StreamFormat = VideoStreamFormats.H264;
        // Describes H.264 video for this device type over a passive listening control connection,
        // listing the stream kinds that the factory above maps.
        h264_caldabex_0.ConnectionType = NetworkConnectionTypes.ControlListenPassive;
        h264_caldabex_0.Capabilities.SupportedStreamTypes = ChannelStreamTypes.ExtraStream | ChannelStreamTypes.Primary | ChannelStreamTypes.PrimarySecondary | ChannelStreamTypes.Event | ChannelStreamTypes.MdStream | ChannelStreamTypes.IO;
        host.RegisterMediaStreamInfo(h264_caldabex_0);
        #endregion

    }
    #endregion
}
