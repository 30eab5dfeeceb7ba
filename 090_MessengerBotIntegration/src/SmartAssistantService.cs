/*
 * Turns an incoming smart-assistant request into a processor object chosen by the request's Type
 * string, giving each processor only the dependencies it needs from those injected into the
 * constructor. The service holds no per-request state; it only stores the providers and passes
 * them along. HandleSmartAssistantRequest creates the processor but does not run it, so the caller
 * must call ProcessRequestAsync on the returned IRequestProcessor. Unknown types are logged and
 * rejected with an exception instead of returning a processor.
 */
using Gardalor.MessengerBotIntegration.DataTransferObject;
using MessengerBotIntegration;
using MessengerBotIntegration.SmartAssistant.RequestParameters;
using MessengerBotIntegration.SmartAssistant.RequestProcessors;
using System;

class SmartAssistantService : Gardalor.IService, ISmartAssistantRequestHandler
{
    /// <summary>
    /// Shared by every face, person and group processor: getfaces, getfacesbyname, getface,
    /// getgroups, getgroup, updatepersongroup, addface and deleteface.
    /// </summary>
    private readonly IFaceClientProvider _faceDataProviderResolver;
    /// <summary>
    /// Used only by the getqueues processor.
    /// </summary>
    private readonly IQueueClientProvider _queueDataProviderResolver;
    /// <summary>
    /// Used only by the notifywhen/facecome subscription processor.
    /// </summary>
    private readonly IMobilePushDeviceProvider _mobilePushDeviceProvider;
    /// <summary>
    /// Used only by the sendpushnotifications processor.
    /// </summary>
    private readonly IMobilePushSender _mobilePushSender;
    /// <summary>
    /// Used by both showwhen/faceseen and getsysteminfo.
    /// </summary>
    private readonly IMultiServerConfigProvider _multiServerConfigProvider;
    /// <summary>
    /// Used only by showwhen/faceseen, together with the frame service below.
    /// </summary>
    private readonly IArchiveServerInfoSource _archiveInfoService;
    /// <summary>
    /// Used only by notifywhen/facecome.
    /// </summary>
    private readonly IFrameEventSink _smartAssistantEventNotificator;
    private readonly IFaceImagePreparingService _framesReceiver;
    /// <summary>
    /// Used by getsysteminfo and getuser.
    /// </summary>
    private readonly Gardalor.Config.IAuthorizator _authorizator;
    /// <summary>
    /// Used only by getarchivefragments, which also takes the servers config reader.
    /// </summary>
    private readonly IVideoServerProvider _videoServerProvider;
    private readonly Gardalor.ConfigProviding.IServersConfigReader _serversConfigReader;

    /// <summary>
    /// Stores each dependency as given, with no null checks, so a null here is not caught at
    /// construction.
    /// </summary>
    public SmartAssistantService(
        IMultiServerConfigProvider multiServerConfigProvider,
        IArchiveServerInfoSource archiveInfoService,
        IFrameEventSink smartAssistantEventNotificator,
        IFaceImagePreparingService framesReceiver,
        IFaceClientProvider faceDataProviderResolver,
        IQueueClientProvider queueDataProviderResolver,
        IMobilePushDeviceProvider mobilePushDeviceProvider,
        IMobilePushSender mobilePushSender,
        Gardalor.Config.IAuthorizator authorizator,
        IVideoServerProvider videoServerProvider,
        Gardalor.ConfigProviding.IServersConfigReader serversConfigReader)
    {
        _multiServerConfigProvider = multiServerConfigProvider;
        _archiveInfoService = archiveInfoService;
        _smartAssistantEventNotificator = smartAssistantEventNotificator;
        _framesReceiver = framesReceiver;
        _faceDataProviderResolver = faceDataProviderResolver;
        _queueDataProviderResolver = queueDataProviderResolver;
        _mobilePushDeviceProvider = mobilePushDeviceProvider;
        _mobilePushSender = mobilePushSender;
        _authorizator = authorizator;
        _videoServerProvider = videoServerProvider;
        _serversConfigReader = serversConfigReader;
    }

    public IRequestProcessor HandleSmartAssistantRequest(
        SmartAssistantRequest smartAssistantRequest,
        ISmartAssistantClient smartAssistantClient)
    {
        // Checked first because the switch below reads the request's Type immediately.
        if (smartAssistantRequest == null)
        {
            throw new ArgumentNullException(nameof(smartAssistantRequest));
        }

        // Matching ignores case because Type is lowered with the invariant culture, so "GetFaces"
        // and "GETFACES" both reach "getfaces". Any new case label must therefore be written in
        // lowercase. Types containing a slash, such as "showwhen/faceseen", are matched as whole
        // strings and are not split.
        switch (smartAssistantRequest.Type.ToLowerInvariant())
        {
            case "getfaces":
                return new GetPersonsRequestProcessor(_faceDataProviderResolver, smartAssistantRequest, smartAssistantClient);
            case "getfacesbyname":
                return new GetPersonsByNameRequestProcessor(_faceDataProviderResolver, smartAssistantRequest, smartAssistantClient);
            case "getface":
                return new GetPersonRequestProcessor(_faceDataProviderResolver, smartAssistantRequest, smartAssistantClient);
            case "getgroups":
                return new GetGroupsRequestProcessor(_faceDataProviderResolver, smartAssistantRequest, smartAssistantClient);
            case "getqueues":
                return new GetQueuesRequestProcessor(_queueDataProviderResolver, smartAssistantRequest, smartAssistantClient);
            case "getgroup":
                return new GetGroupRequestProcessor(_faceDataProviderResolver, smartAssistantRequest, smartAssistantClient);
            case "updatepersongroup":
                return new UpdatePersonGroupsRequestProcessor(_faceDataProviderResolver, smartAssistantRequest, smartAssistantClient);
            case "addface":
                return new AddPersonToDbRequestProcessor(_faceDataProviderResolver, smartAssistantRequest, smartAssistantClient);
            case "deleteface":
                return new DeletePersonFromDbRequestProcessor(_faceDataProviderResolver, smartAssistantRequest, smartAssistantClient);
            // Unlike the face processors, which take the provider first, this processor takes the
            // client first, followed by the config, archive and frame services.
            case "showwhen/faceseen":
                return new ShowWhenPersonSeenRequestProcessor(
                    smartAssistantClient,
                    smartAssistantRequest,
                    _multiServerConfigProvider,
                    _archiveInfoService,
                    _framesReceiver);
            case "notifywhen/facecome":
                return new SubscribeOnPersonNotificationRequestProcessor(smartAssistantClient, smartAssistantRequest, _smartAssistantEventNotificator, _mobilePushDeviceProvider);
            case "getsysteminfo":
                return new SystemDiagnocticInfoRequestProcessor(smartAssistantClient, smartAssistantRequest, _multiServerConfigProvider, _authorizator);
            // The only processor that gets no client connection; it receives just the push sender
            // and the request.
            case "sendpushnotifications":
                return new SendPushNotificationsRequestProcessor(_mobilePushSender, smartAssistantRequest);
            case "getuser":
                return new GetUserRequestProcessor(smartAssistantClient, smartAssistantRequest, _authorizator);
            case "getarchivefragments":
                return new GetArchiveFragmentsRequestProcessor(
                    smartAssistantClient,
                    smartAssistantRequest,
                    _videoServerProvider,
                    _serversConfigReader);
            // The log and the exception both use the original, unlowered Type, so the reported
            // value shows the casing the caller sent.
            default:
                SmartAssistantLoggers.ServiceLogger.LogError($"Unknown request type {smartAssistantRequest.Type}");
                throw new ArgumentOutOfRangeException($"Unknown request type {smartAssistantRequest.Type}");
        }
    }
}
