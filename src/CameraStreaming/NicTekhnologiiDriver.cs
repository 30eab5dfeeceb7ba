/*
 * Registers two panoramic camera models with the device host. The static constructor fills
 * ModelNames and registers each id with DeviceRegistry2 once. Initialize then registers the
 * high-resolution model before the standard one, and both look their model names up in ModelNames
 * by the same Guids. Each descriptor carries a stream-provider lambda that builds a
 * ConfiguredStream per connection and maps live stream types to handler types. Sub and extra-MJPEG
 * handlers are added only when two sub-stream parameters are supplied. Neither model registers a
 * channel description here.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon;
using DeviceEvents;
using StreamHelpers;
using DeviceId = System.Guid;

namespace CameraStreaming
{
    internal class NicTekhnologiiDriver : DeviceDriverBase
    {
/// <summary>
/// Contains the NIC-Tekhnologii device models' names.
/// Values are stored as a Guid-string_value pairs.
/// </summary>
private static readonly Dictionary<DeviceId, string> ModelNames;

/// <summary>
/// Runs once, before first use of the type, so both models are registered with DeviceRegistry2
/// before Initialize.
/// </summary>
static NicTekhnologiiDriver()
{
    ModelNames = new Dictionary<DeviceId, string>();

    ModelNames.Add(new DeviceId("0B71FF59-3B04-45D3-AB41-AE255CE85CC0"), "360+1° 8Mp, 12Mp");
    ModelNames.Add(new DeviceId("B8D8876F-7E5D-4E36-BF57-071B2C57F65C"), "360+1° 2Mp, 4Mp, 5Mp");

    foreach (var eId in ModelNames.Keys)
        DeviceRegistry2.RegisterModel(eId, ModelNames[eId]);
}

public Guid Id
{
    get
    {
        return new Guid("4011E69C-CD2D-4DDF-A907-524317B8B6FD");
    }
}

public string Name
{
    get
    {
        return "NIC-Tekhnologii";
    }
}

public string Manufacturer
{
    get
    {
        return string.Empty;
    }
}

public void Initialize(DeviceHost container)
{
    RegisterHighResolutionPanoramic(container);
    RegisterStandardPanoramic(container);
}

/// <summary>
/// The standard model is registered without detection rules, network ports or Onvif capability; its
/// capabilities are PTZ, digital inputs and sound output.
/// </summary>
private void RegisterStandardPanoramic(DeviceHost container)
{
    var camera = new DeviceDescriptor()
    {
        DeviceTypeId = new DeviceId("B8D8876F-7E5D-4E36-BF57-071B2C57F65C"),
        ModelName = ModelNames[new DeviceId("B8D8876F-7E5D-4E36-BF57-071B2C57F65C")],
        VendorName = "NIC-Tekhnologii",
        Capabilities = DevType_Capabilities.Ptzs | DevType_Capabilities.DigitalInputs | DevType_Capabilities.OutputSoundSupport,
        CreateStreamProvider =
                                        (conParam, subParams) =>
                                        {
                                            // The collection initializer calls Add on the
                                            // StreamHandlers collection that the new
                                            // ConfiguredStream already holds. It puts three base
                                            // handlers in place: H264 main and extra via
                                            // NicStreamConnection, and MJPEG via
                                            // OnvifStreamConnection.
                                            var connection =
                                                new ConfiguredStream(
                                                    conParam, subParams)
                                            {
                                                StreamHandlers = {
                                                    { ChannelStreamTypes.LivePlaybackH264MainStream, typeof(NicStreamConnection) },
                                                    { ChannelStreamTypes.LivePlaybackH264ExtraStream, typeof(NicStreamConnection) },
                                                    { ChannelStreamTypes.LivePlaybackMJPEGStream, typeof(OnvifStreamConnection) }
                                                }
                                            };
                                            
                                            // With any count other than two, only the three base
                                            // handlers remain; with exactly two, H264 sub and
                                            // MJPEG extra are added, giving five.
                                            if (subParams.Length != 2)
                                                return connection;

                                            connection.StreamHandlers[ChannelStreamTypes.LivePlaybackH264SubStream] =
                                                typeof(NicStreamConnection);
                                            connection.StreamHandlers[ChannelStreamTypes.LivePlaybackMJPEGExtraStream] =
                                                typeof(NicStreamConnection);
                                            return connection;
                                        }
    };
    // The codec is set after the object initializer but before RegisterDevice, so the registered
    // descriptor already carries it.
    camera.OutputSoundCodec = new Gardalor.IpDevices.OutputSoundCodecs.G711UOutputSoundCodec(sampleRate: 80);
    container.RegisterDevice(camera);
}

/// <summary>
/// Unlike the standard model, the high-resolution model gets detection rules, Onvif and XML server
/// support, external time, recorder control and LTv storage.
/// </summary>
private void RegisterHighResolutionPanoramic(DeviceHost container)
{
    var eRegistrationInfo = new DeviceDescriptor
    {
        DeviceTypeId = new DeviceId("0B71FF59-3B04-45D3-AB41-AE255CE85CC0")
    };
    eRegistrationInfo.ModelName = ModelNames[eRegistrationInfo.DeviceTypeId];
    eRegistrationInfo.VendorName = "NIC-Tekhnologii";
    // Each call builds a new rule set carrying just a default credential pair.
    eRegistrationInfo.CreateDetectionRules = () =>
    {
        var eDeviceDetection = new DetectionRuleSet();
        eDeviceDetection.AddCredential(new NetworkCredential("admin", "admin"));
        return eDeviceDetection;
    };
    eRegistrationInfo.Capabilities = DevType_Capabilities.Onvif
                                    | DevType_Capabilities.XmlServer
                                    | DevType_Capabilities.Ptzs | DevType_Capabilities.DigitalInputs |
                                    DevType_Capabilities.OutputSoundSupport | DevType_Capabilities.ExternalTimeSource |
                                    DevType_Capabilities.RecorderControl;
    eRegistrationInfo.StorageType = DeviceStorageType.LTv;

    eRegistrationInfo.OutputSoundCodec = new Gardalor.IpDevices.OutputSoundCodecs.G711UOutputSoundCodec(sampleRate: 80);
    eRegistrationInfo.CreateStreamProvider =
                                    (conParam, subParams) =>
                                    {
                                        // Every handler for this model is NicPanoramicStream. No
                                        // plain MJPEG handler is registered, so only H264 main and
                                        // extra exist unless two sub-stream parameters are passed.
                                        var connection =
                                            new ConfiguredStream(
                                                conParam, subParams)
                                        {
                                            StreamHandlers = {
                                                {
                                                    ChannelStreamTypes.LivePlaybackH264MainStream,
                                                    typeof(NicPanoramicStream)
                                                }
                                                ,
                                                {
                                                    ChannelStreamTypes.LivePlaybackH264ExtraStream,
                                                    typeof(NicPanoramicStream)
                                                }
                                            }
                                        };
                                        // Example: one sub-stream parameter returns two handlers,
                                        // while two parameters add H264 sub and MJPEG extra for a
                                        // total of four.
                                        if (subParams.Length != 2)
                                            return connection;

                                        connection.StreamHandlers[ChannelStreamTypes.LivePlaybackH264SubStream] =
                                            typeof(NicPanoramicStream);
                                        connection.StreamHandlers[ChannelStreamTypes.LivePlaybackMJPEGExtraStream] =
                                            typeof(NicPanoramicStream);

                                        return connection;
                                    };
    container.RegisterDevice(eRegistrationInfo);
}
}
}
