/*
 * Builds and prepares an ONVIF device connection for derived classes. The constructor turns
 * ConnectionParameters into a host, HTTP port and path, then into a HostConnection, digest
 * credentials, a DeviceClientFactory and an OnvifRequestRetrier through which device calls are
 * retried. InitializeServicePaths sets capabilities and the service paths: it passes a device time
 * to the factory, loads capabilities and registers each advertised service path through
 * serviceFactory.Kdykl0fmlby(). The protected helpers then choose the media2 address and the
 * profiles for the configured channel, each going to the device through the same retrier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Basic.Device.Alarm.DigitalInputs;
using Basic.Enums;
using Basic.Utils.Network;
using MideDor.DevCon.Onvif.Core;
using MideDor.DevCon.Onvif.Exceptions;
using MideDor.OnvifDeviceManagment;
using MideDor.OnvifEvents;
using MideDor.OnvifMedia;

using Gardalor.RealTimeFrameProviding;

namespace CameraStreaming
{
    /// <summary>
    /// capabilities stays null, and IsWsPullPointSupported stays false, until
    /// InitializeServicePaths sets them.
    /// </summary>
    internal abstract class OnvifDeviceConnectionBase
    {
protected readonly DeviceClientFactory serviceFactory;
    protected readonly bool skipPortLookup;
    protected ConnectionParameters connectionParameters;
    protected OnvifRequestRetrier deviceClient;
    protected Capabilities capabilities;
    protected string endpointAddress;
    private readonly HostConnection hostConnection;
    private bool wsPullPointSupported;

protected OnvifDeviceConnectionBase(ConnectionParameters parameters, SubStreamParameters[] subStreams,
            bool flag, bool skipPortLookup)
    {
        connectionParameters = parameters;
        this.skipPortLookup = skipPortLookup;

        var host = StreamHelpers.NetworkAddressHelper.xWMPju4N7nu(connectionParameters.Address,
            AddressPart.Address, connectionParameters.Address);

        var port = GetHttpPort(connectionParameters, skipPortLookup);

        var path = StreamHelpers.NetworkAddressHelper.xWMPju4N7nu(connectionParameters.Address,
            AddressPart.Path, "");

        // With host cam, port 8080 and path onvif this is cam:8080/onvif, the address the retrier
        // is given.
        endpointAddress = $"{host}:{port}/{path}";

        var connection = new HostConnection(host, port,
            StreamHelpers.ConnectionInfoProvider.q1HPhS4C0bd(parameters));
        connection.lBDkWFXRAmh(path);
        // Assigned before the factory is built, because GetHostConnection below reads this field.
        hostConnection = connection;

        var credentials = new OnvifCredentials(StreamHelpers.ConnectionInfoProvider.hiLPhLVf0D2(parameters),
            StreamHelpers.ConnectionInfoProvider.q1HPhS4C0bd(parameters),
                SecurityPasswordType.Digest);

            serviceFactory = new DeviceClientFactory(
                GetHostConnection(),
                credentials);
        deviceClient = new OnvifRequestRetrier(serviceFactory, endpointAddress,
            connectionParameters);
    }

public HostConnection GetHostConnection()
    {
        return hostConnection;
    }

public bool IsWsPullPointSupported()
    {
        return wsPullPointSupported;
    }

private void SetWsPullPointSupported(bool value)
    {
        wsPullPointSupported = value;
    }

public virtual void InitializeServicePaths()
    {
        serviceFactory.whSklByfHgO().IfSkPRv9ZCf(DateTime.UtcNow);

        // If the retried call that passes the factory's l1HklqIkMDZ() value to LWDkPBp87Hh fails,
        // the failure is logged and LWDkPBp87Hh gets UtcNow instead, so initialization goes on.
        if (!deviceClient.InvokeWithRetry(factory =>
        {
            factory.whSklByfHgO().LWDkPBp87Hh(
                factory.l1HklqIkMDZ());
        }))
        {
            StreamHelpers.Logger.DtGlgkx7ijX(
                "Cannot get camera time using ONVIF. Skipping service path requests.");
            serviceFactory.whSklByfHgO().LWDkPBp87Hh(
                DateTime.UtcNow);
        }

        // A failed call or a null result aborts with OnvifException before any service path is
        // set.
        if (!deviceClient.InvokeWithRetry(
                LoadCapabilities) ||
            capabilities == null)
        {
            throw new OnvifException("Failed to get the ONVIF devices");
        }

        // Media is the one service registered without a check; the others below need a non-empty
        // XAddr.
        serviceFactory.Kdykl0fmlby().PLgkWBgquw5(
            GetServicePath(capabilities.Media.XAddr)
        );

        var streamingCapabilities = capabilities.Media.StreamingCapabilities;

        if (streamingCapabilities != null)
        {
            // When neither RTP_TCP nor RTP_RTSP_TCP is both specified and true, the only result is
            // a log line.
            if (!(streamingCapabilities.RTP_TCPSpecified && streamingCapabilities.RTP_TCP) &&
                !(streamingCapabilities.RTP_RTSP_TCPSpecified && streamingCapabilities.RTP_RTSP_TCP))
            {
                StreamHelpers.Logger.DtGlgkx7ijX(
                    "NOT detected support for RTP OVER TCP");
            }
        }

        if (!string.IsNullOrEmpty(capabilities.PTZ?.XAddr))
        {
            serviceFactory.Kdykl0fmlby().KYokWHHIe5t(
                GetServicePath(capabilities.PTZ.XAddr));
        }

        if (!string.IsNullOrEmpty(capabilities.Imaging?.XAddr))
        {
            serviceFactory.Kdykl0fmlby().pgmkWhhbVcZ(
                GetServicePath(capabilities.Imaging.XAddr));
        }

        if (!string.IsNullOrEmpty(capabilities.Events?.XAddr))
        {
            serviceFactory.Kdykl0fmlby().KdlkWjfMuOC(
                GetServicePath(capabilities.Events.XAddr));
            // With no events address the flag keeps its previous value, which is false on a new
            // instance.
            SetWsPullPointSupported(capabilities.Events.WSPullPointSupport);
        }

        // With no Extension block, the recording, search and replay paths stay unset.
        if (capabilities.Extension == null)
        {
            return;
        }

        if (!string.IsNullOrEmpty(capabilities.Extension.Recording?.XAddr))
        {
            serviceFactory.Kdykl0fmlby().x82kWt4quUC(
                GetServicePath(
                    capabilities.Extension.Recording.XAddr));
        }

        if (!string.IsNullOrEmpty(capabilities.Extension.Search?.XAddr))
        {
            serviceFactory.Kdykl0fmlby().uABkWIhB0vG(
                GetServicePath(capabilities.Extension.Search.XAddr));
        }

        if (!string.IsNullOrEmpty(capabilities.Extension.Replay?.XAddr))
        {
            serviceFactory.Kdykl0fmlby().umJkW6NAaHq(
                GetServicePath(capabilities.Extension.Replay.XAddr));
        }
    }

protected void ConfigureMediaServiceAddress()
    {
        Service[] services = new Service[0];
        // The retry result is ignored: on failure services stays an empty array and the media1
        // fallback below runs.
        deviceClient.InvokeWithRetry(
            factory =>
            {
                using (var mediaService = factory.R3Qklv0cDjt(true))
                {
                    services = mediaService.riPaynBmZV8(false);
                }
            });

        // The ?. also covers a null return from riPaynBmZV8; media2 is found only by this exact
        // namespace string.
        var media2Service = services?.FirstOrDefault(service =>
            service.Namespace == "http://www.onvif.org/ver20/media/wsdl");
        if (media2Service == null)
        {
            // Copies the value of URjkWVLB3EH() into the setter that the media2 path would
            // otherwise fill.
            serviceFactory.Kdykl0fmlby().LHCkWRWEKBp(
                serviceFactory.Kdykl0fmlby().URjkWVLB3EH());
            StreamHelpers.Logger.DtGlgkx7ijX(
                "Failed to get media2 service path, use url for media1");
            return;
        }

        var address = media2Service.XAddr;
        serviceFactory.Kdykl0fmlby().LHCkWRWEKBp(
            GetServicePath(address));
    }

protected static int GetHttpPort(ConnectionParameters parameters, bool skipPortLookup)
    {
        // With skipPortLookup, the stored entry for port 80 is used even when it is not externally
        // defined; otherwise u3HPhID0M7A is called with the parameters and 80.
        return skipPortLookup || parameters.ExternalNetworkPortStorage.k2oJp5CJHqo(
                   80).IsExternallyDefined
            ? parameters.ExternalNetworkPortStorage.k2oJp5CJHqo(
                80).PortValue
            : StreamHelpers.ConnectionInfoProvider.u3HPhID0M7A(parameters, 80);
    }

protected IEnumerable<Profile> FilterProfilesByChannel(IEnumerable<Profile> profiles)
    {
        // ChannelNum counts from 1: channel 2 picks the second video source, and a channel past
        // the last source returns an empty list.
        var channelIndex = connectionParameters.ChannelNum - 1;

        // This asks the device, so filtering can throw OnvifException through GetVideoSources.
        var videoSources = GetVideoSources();

        var result = new List<Profile>();

        if (videoSources.Length <= channelIndex)
        {
            return result;
        }

        var sourceToken = videoSources.ElementAt(channelIndex).token;

        foreach (var profile in profiles)
        {
            if (profile?.VideoSourceConfiguration?.SourceToken == sourceToken)
            {
                result.Add(profile);
            }
        }

        return result;
    }

protected VideoSource[] GetVideoSources()
    {
        VideoSource[] videoSources = null;
        if (!deviceClient.InvokeWithRetry(
                factory =>
                {
                    using (var mediaClient = factory.cuVklaoDvDe())
                    {
                        videoSources = mediaClient.TGVa8gvbr3n();
                    }
                }))
        {
            throw new OnvifException("Failed to get video sources from device");
        }

        return videoSources;
    }

private static string GetServicePath(string serviceAddress)
    {
        var address = serviceAddress.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
            ? serviceAddress.Substring("https://".Length)
            : serviceAddress.Substring("http://".Length);

        return StreamHelpers.NetworkAddressHelper.xWMPju4N7nu(address, AddressPart.Path, address);
    }

private void LoadCapabilities(DeviceClientFactory factory)
    {
        using (var deviceManagementClient = factory.R3Qklv0cDjt(true))
        {
            // The category argument is a one-element array holding the enum's default value; each
            // successful attempt replaces capabilities.
            capabilities = deviceManagementClient.PDia1T03fp7(new CapabilityCategory[1]);
        }
    }
    }
}
