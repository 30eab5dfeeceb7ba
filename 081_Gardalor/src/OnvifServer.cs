using System;
using System.Collections.Generic;
using System.ServiceModel.Channels;
using Gardalor.ClientServer.Onvif.ServiceReferences.Analytics;
using Gardalor.ClientServer.Onvif.ServiceReferences.AnalyticsDevice;
using Gardalor.ClientServer.Onvif.ServiceReferences.DeviceManagement;
using Gardalor.ClientServer.Onvif.ServiceReferences.Event;
using Gardalor.ClientServer.Onvif.ServiceReferences.Media;
using Gardalor.ClientServer.Onvif.ServiceReferences.Media2;
using Gardalor.ClientServer.Onvif.ServiceReferences.Receiver;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The server's ONVIF side: its channels as an ONVIF device. Each service the device service advertises
/// (ServiceInfoRegistry: device, media, media2, events, analytics, analytics device, receiver) is hosted at its path
/// on the context's HTTP and HTTPS ports (OnvifServiceHostFactory); the event service and its subscriptions speak
/// SOAP 1.2 with WS-Addressing, the others plain SOAP 1.2.
/// </summary>
internal sealed class OnvifServer : IDisposable
{
    private readonly OnvifEventListener _eventListener;
    private readonly List<System.ServiceModel.ServiceHost> _hosts = new List<System.ServiceModel.ServiceHost>();
    private readonly string _httpAddress;
    private readonly string _httpsAddress;
    private readonly string _password;

    public OnvifServer(OnvifServerContext context, IRtChannelsProvider rtChannelsProvider,
        OnvifStreamStatisticsProvider streamStatisticsProvider)
    {
        _httpAddress = $"http://{OnvifConstants.AnyAddress}:{context.HttpPort}";
        _httpsAddress = $"https://{OnvifConstants.AnyAddress}:{context.HttpsPort}";
        _password = context.PlainPassword;
        var compatibilityService = new H265OnvifServer(context.ChannelsConfigReader, rtChannelsProvider,
            context.RtspSettings, context.PlainPassword);
        var objectsGenerator = new OnvifObjectsGenerator(streamStatisticsProvider, compatibilityService);
        _eventListener = new OnvifEventListener(compatibilityService, context.RtChannelsController);

        AddHost(new DeviceManagementService(context.ServerId), typeof(IDevice),
            DeviceManagementService.BuildDeviceServiceUrl, OnvifConstants.Soap12Version);
        AddHost(new OnvifMediaService(context.ChannelsConfigReader, compatibilityService, streamStatisticsProvider, objectsGenerator),
            typeof(IMedia), OnvifMediaService.BuildMediaServiceUrl, OnvifConstants.Soap12Version);
        AddHost(new MediaService(context.ChannelsConfigReader, compatibilityService, streamStatisticsProvider, objectsGenerator),
            typeof(IMedia2), MediaService.BuildMediaServiceUrl, OnvifConstants.Soap12Version);
        var eventService = new EventPortService(_eventListener, context.ChannelsConfigReader, context.PlainPassword,
            context.HttpPort, context.HttpsPort);
        _hosts.Add(OnvifServiceHostFactory.CreateHost(eventService, new[] { typeof(IEventPortType), typeof(INotificationProducer) },
            EventPortService.AppendEventsPath(_httpAddress), EventPortService.AppendEventsPath(_httpsAddress), _password,
            OnvifConstants.Soap12WsAddressing10Version));
        AddHost(new AnalyticsService(), typeof(IRuleEnginePort), AnalyticsService.BuildRuleEngineUrl, OnvifConstants.Soap12Version);
        AddHost(new AnalyticsDeviceService(compatibilityService, objectsGenerator), typeof(IAnalyticsDevicePort),
            AnalyticsDeviceService.BuildAnalyticsDeviceUrl, OnvifConstants.Soap12Version);
        AddHost(new ReceiverPort(compatibilityService, objectsGenerator, context.ChannelsConfigReader), typeof(IReceiverPort),
            ReceiverPort.BuildReceiverUrl, OnvifConstants.Soap12Version);
    }

    /// <summary>
    /// Opens every service; one that cannot open (its port taken) is logged and the others still open.
    /// </summary>
    public void Start()
    {
        foreach (var host in _hosts)
        {
            try
            {
                host.Open();
            }
            catch (Exception ex)
            {
                ServerErrorLog.LogInfoWithException(ex, $"Failed to open ONVIF service {host.Description.Name}");
            }
        }
    }

    public void Dispose()
    {
        foreach (var host in _hosts)
        {
            try
            {
                host.Close();
            }
            catch (Exception)
            {
                host.Abort();
            }
        }

        _eventListener.Dispose();
    }

    private void AddHost(object service, Type contract, Func<string, string> buildUrl, MessageVersion messageVersion)
    {
        _hosts.Add(OnvifServiceHostFactory.CreateHost(service, contract, buildUrl(_httpAddress), buildUrl(_httpsAddress),
            _password, messageVersion));
    }
}
