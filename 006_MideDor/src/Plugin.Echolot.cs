/*
 * Registers one multi-channel server device type whose only media is JPEG over TCP, served by
 * EcholotSubStream. The static constructor builds the model name table, registers each model with
 * DeviceTypeRegistry and creates the audio port descriptor before any instance exists. Initialize
 * first points LogFacade at the host's camera log manager and then registers the device type and
 * its single media stream format, so the log manager is already set when registration runs.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Basic;
using System.Net.Sockets;
using Gardalor.IpDevices.Discovery;
using Basic.Device.Discovery.Verificators.RegularExpression;
using System.IO;
using Newtonsoft.Json;
using Microsoft.CSharp;
using System.CodeDom.Compiler;
using System.CodeDom;
using Basic.Exceptions;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.NetworkPorts;
using Gardalor.IpDevices.Registration;

public class EcholotPlugin : IPlugin
{

    public const string EcholotSeriesGuid = "BF4BB1CB-1E0B-46A7-BE2B-802200BA2694";
    public const string BrandName = "Echolot";

    public static Dictionary<Guid, string> DeviceModelNames;

    /// <summary>
    /// Built once in the static constructor and put in the port list of the registration; both of
    /// its port numbers are 24576.
    /// </summary>
    private static readonly ExternalNetworkPortDescriptor AudioPortDescriptor;

    static EcholotPlugin()
    {
        DeviceModelNames = new Dictionary<Guid, string>();
        AudioPortDescriptor =
            new ExternalNetworkPortDescriptor
            (
                24576,
                24576,
                "EcholotAudioPortName",
                "EcholotAudioPortComment",
                NetworkPortType.Tcp,
                ProtocolType.Tcp
            );

        DeviceModelNames.Add(new Guid(EcholotSeriesGuid), "8,16,24,32-channel server");
        foreach (var guid in DeviceModelNames.Keys)
        {
            DeviceTypeRegistry.RegisterModel(guid, EcholotPlugin.DeviceModelNames[guid]);
        }
    }

    public Guid Id
    {
        get { return new Guid("53FE465A-CDBC-46D3-87D4-9BF0FA301684"); }
    }

    public string Name
    {
        get { return EcholotPlugin.BrandName; }
    }

    public string VendorName
    {
        get { return "Macroscop"; }
    }

    public void Initialize(IPluginHost host)
    {
        LogFacade.LogManager
            = host.GetCamerasLogManager();
        this.RegisterEcholotSeries(host);
    }

    private void RegisterEcholotSeries(IPluginHost host)
    {
        var regInfo = new DevType_RegInfo
        {
            DeviceTypeGuid = new Guid(EcholotPlugin.EcholotSeriesGuid),
        };

        regInfo.DevTypeModelName = EcholotPlugin.DeviceModelNames[regInfo.DeviceTypeGuid];
        regInfo.DevTypeBrandName = EcholotPlugin.BrandName;

        // The device type declares multiple channels and substreams, but not the credential or
        // media connection check capabilities.
        regInfo.Capabilities =
              DevType_Capabilities.DevType_DoHaveMultipleChannels
            | DevType_Capabilities.SupportsSubStream
            | DevType_Capabilities.HasMediaStreams;

        regInfo.ExternalNetworkPortDescriptors =
            new List<ExternalNetworkPortDescriptor>()
            {
                EcholotPlugin.AudioPortDescriptor
            };

        // Only subParams[0] is checked: an empty array throws IndexOutOfRangeException, and when
        // the first substream is not JPEG the service comes back with no stream mapping at all.
        regInfo.GetCameraService =
            (conParam, subParams) =>
            {
                var cmpClass = new CameraService(conParam, subParams);
                if (subParams[0].StreamFormat == VideoStreamFormats.JPEG)
                {
                    cmpClass.StreamTypeMap[ChannelStreamTypes.Primary] =
                        typeof(EcholotSubStream);
                    cmpClass.StreamTypeMap[ChannelStreamTypes.Extra2Stream] =
                        typeof(EcholotSubStream);
                }
                return cmpClass;
            };

        host.RegisterDevType(regInfo);

        // Media Stream registration:
        // MJPEG
        var jpegInfo = new MediaStream_RegInfo
        {
            DeviceTypeGuid = new Guid(EcholotPlugin.EcholotSeriesGuid),
            StreamFormat = VideoStreamFormats.JPEG,
            ConnectionType = NetworkConnectionTypes.Tcp,
        };
        // Primary and Extra2Stream are the two types GetCameraService maps to EcholotSubStream.
        jpegInfo.Capabilities.SupportedStreamTypes =
            ChannelStreamTypes.Primary | ChannelStreamTypes.Extra2Stream;
        host.RegisterMediaStreamInfo(jpegInfo);
    }
}
