/*
 * Serves the read-only side of the ONVIF analytics device service: it looks up analytics engines,
 * engine controls, engine inputs, an analytic's stream URI and a video analytics configuration.
 * Engine and control tokens are an analytic's GUID in text form. Input tokens are
 * ChannelStreamToken strings. Data comes from the ONVIF-compatible channel list of the
 * OnvifCompatibilityService, and the returned ONVIF objects are built by the injected generator.
 * The list operations re-read the channel list on each call. Every create, set, delete, state and
 * capability operation throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Gardalor.ClientServer.Onvif.ServiceReferences.AnalyticsDevice;
using Gardalor.ClientServer.Onvif.ServiceReferences.Schema;
using ObjectsGenerator = OnvifObjectsGenerator;

#region Class - APIDeclination

internal class AnalyticsDeviceService : IAnalyticsDevicePort
{
    #region Private Members

    /// <summary>
    /// Appended verbatim to a base address to form this service's endpoint.
    /// </summary>
    private const string endpointSuffix = "/onvif/analytics_device";

    /// <summary>
    /// Supplies the ONVIF-compatible channel list for each lookup below, and also builds the RTSP
    /// stream URI returned by GetAnalyticsDeviceStreamUri.
    /// </summary>
    private readonly OnvifCompatibilityService analyticsChannelsDataProvider;

    private readonly ObjectsGenerator onvifObjectsGenerator;

    #endregion

    #region CTOR

    public AnalyticsDeviceService(OnvifCompatibilityService c, ObjectsGenerator d)
    {
        analyticsChannelsDataProvider = c;
        onvifObjectsGenerator         = d;
    }

    #endregion

    #region Public Static Functions

    /// <summary>
    /// Plain string concatenation: base "B" gives "B/onvif/analytics_device", and a base that ends
    /// in "/" produces a doubled slash.
    /// </summary>
    public static string BuildAnalyticsDeviceUrl(string c)
    {
        return $"{c}{AnalyticsDeviceService.endpointSuffix}";
    }

    #endregion

    #region Public Functions

    /// <summary>
    /// Any string that Guid.TryParse rejects, including null or empty, raises ArgumentException
    /// before the generator is called.
    /// </summary>
    public AnalyticsEngineControl GetAnalyticsEngineControl(string configurationToken)
    {
        if (Guid.TryParse(configurationToken, out Guid analyticId) == false)
            throw new
                  ArgumentException($"Unexpected analytic engine control token - {configurationToken}");

        return onvifObjectsGenerator.GenerateAnalyticsEngineControl(analyticId);
    }

    /// <summary>
    /// Builds one control per distinct analytic attached to any channel. The request carries no
    /// filter and is ignored. With no attached analytics the response holds an empty array.
    /// </summary>
    public GetAnalyticsEngineControlsResponse GetAnalyticsEngineControls(GetAnalyticsEngineControlsRequest request)
    {
        var analyticIds = GetAllAnalyticIds();
        var analyticEngineControls =
            analyticIds.Select(
                analyticId => onvifObjectsGenerator.GenerateAnalyticsEngineControl(analyticId)).ToArray();
        return new GetAnalyticsEngineControlsResponse(analyticEngineControls);
    }

    /// <summary>
    /// Uses the same GUID token rule as GetAnalyticsEngineControl, so the control token and the
    /// engine token for one analytic are the same string.
    /// </summary>
    public AnalyticsEngine GetAnalyticsEngine(string configurationToken)
    {
        if (Guid.TryParse(configurationToken, out Guid analyticId) == false)
            throw new ArgumentException($"Unexpected analytic engine token - {configurationToken}");
        return onvifObjectsGenerator.GenerateAnalyticsEngine(analyticId);
    }

    public GetAnalyticsEnginesResponse GetAnalyticsEngines(GetAnalyticsEnginesRequest request)
    {
        var analyticIds = GetAllAnalyticIds();
        var analyticsEngines = analyticIds.Select(
            analyticId => onvifObjectsGenerator.GenerateAnalyticsEngine(analyticId)).ToArray();
        return new GetAnalyticsEnginesResponse(analyticsEngines);
    }

    /// <summary>
    /// The token is parsed into a channel id and stream, and the channel is then found by that id;
    /// First throws InvalidOperationException when no compatible channel has it.
    /// </summary>
    public AnalyticsEngineInput GetAnalyticsEngineInput(string configurationToken)
    {
        var t        = ChannelStreamToken.Parse(configurationToken);
        var analyst  = analyticsChannelsDataProvider.GetOnvifCompatibleSecChannels().First(ch => ch.Id == t.ChannelId);
        return onvifObjectsGenerator.GenerateAnalyticsEngineInput(analyst, t);
    }

    /// <summary>
    /// Yields one input per channel that has at least one attached analytic, keyed by the channel
    /// id and its AnalyseStreamType, so a channel with several analytics still gives only a single
    /// input.
    /// </summary>
    public GetAnalyticsEngineInputsResponse GetAnalyticsEngineInputs(GetAnalyticsEngineInputsRequest request)
    {
        List<AnalyticsEngineInput> c = new List<AnalyticsEngineInput>();

        var channels = analyticsChannelsDataProvider.GetOnvifCompatibleSecChannels().Where(ch => ch.AttachedAnalysts.Count != 0);

        foreach (var channel in channels)
        {
            var analyticsInputInfo = new ChannelStreamToken(channel.Id, channel.AnalyseStreamType);
            var analyticsEngineInput =
                onvifObjectsGenerator.GenerateAnalyticsEngineInput(channel, analyticsInputInfo);
            c.Add(analyticsEngineInput);
        }
        return new GetAnalyticsEngineInputsResponse(c.ToArray());
    }

    /// <summary>
    /// Resolves an analytic's GUID to the channel it is attached to and returns that channel's
    /// analysed-stream URI, addressed to the host the client used.
    /// </summary>
    public GetAnalyticsDeviceStreamUriResponse GetAnalyticsDeviceStreamUri(
        GetAnalyticsDeviceStreamUriRequest request)
    {
        // Only a multicast stream type or UDP transport is rejected. A request with no StreamSetup
        // or no Transport passes, because each null-conditional comparison then evaluates to
        // false.
        if (
            request.StreamSetup?.Stream == StreamType.RTPMulticast ||
            (request.StreamSetup?.Transport?.Protocol == TransportProtocol.UDP))
            throw new ArgumentException("Requested RTSP stream parameters not supported");

        if (
            Guid.TryParse(request.AnalyticsEngineControlToken, out Guid analyticId)==false)
        {
            throw new ArgumentException(
                $"Unexpected analytic engine control token - {request.AnalyticsEngineControlToken}");
        }

        // If the analytic is attached to several channels, only the first in provider order is
        // used; if none, First throws InvalidOperationException.
        var channel = analyticsChannelsDataProvider
                      .GetOnvifCompatibleSecChannels()
                      .First(ch => ch.AttachedAnalysts.Contains(analyticId));

        // Host part of the address this WCF request arrived on, so the URI carries the same host
        // name or IP the client reached; this requires a current OperationContext.
        string currentHostAddress = OperationContext.Current
                                                    .IncomingMessageProperties.Via.Host;

        var analyticsInputInfo
            = new
                ChannelStreamToken(channel.Id, channel.AnalyseStreamType);

        string streamUri =
            analyticsChannelsDataProvider.BuildStreamUri(currentHostAddress, analyticsInputInfo);

        return new GetAnalyticsDeviceStreamUriResponse(streamUri);
    }

    /// <summary>
    /// The token is passed through without the GUID validation the engine lookups apply.
    /// </summary>
    public VideoAnalyticsConfiguration GetVideoAnalyticsConfiguration(string configurationToken)
    {
        return onvifObjectsGenerator.GenerateVideoAnalyticsConfiguration(configurationToken);
    }

    #endregion

    #region Private functions

    /// <summary>
    /// Flattens every channel's AttachedAnalysts and removes duplicates: channels holding [g1, g2]
    /// and [g2] give [g1, g2]. The final ToList materialises the result, so callers enumerate a
    /// snapshot instead of re-querying the provider.
    /// </summary>
    private IEnumerable<Guid> GetAllAnalyticIds()
    {
        IEnumerable<Guid> datas = analyticsChannelsDataProvider.GetOnvifCompatibleSecChannels().ToList()
                                                               .SelectMany(
                                                                   ch => ch.AttachedAnalysts).Distinct();

        return datas.ToList();
    }
    #endregion

    #region Unimplemented public verbs

    /// <summary>
    /// This operation and all below it throw NotSupportedException, so the service offers no
    /// capabilities and nothing can be changed through it.
    /// </summary>
    public Gardalor.ClientServer.Onvif.ServiceReferences.AnalyticsDevice.Capabilities GetServiceCapabilities()
    {
        throw new NotSupportedException();
    }

    public void DeleteAnalyticsEngineControl(string configurationToken)
    {
        throw new NotSupportedException();
    }

    public CreateAnalyticsEngineControlResponse
        CreateAnalyticsEngineControl(CreateAnalyticsEngineControlRequest request)
    {
        throw new NotSupportedException();
    }

    public void SetAnalyticsEngineControl(AnalyticsEngineControl configuration, bool forcePersistence)
    {
        throw new NotSupportedException();
    }

    public void SetVideoAnalyticsConfiguration(VideoAnalyticsConfiguration configuration, bool forcePersistence)
    {
        throw new NotSupportedException();
    }

    public CreateAnalyticsEngineInputsResponse
        CreateAnalyticsEngineInputs(CreateAnalyticsEngineInputsRequest request)
    {
        throw new NotSupportedException();
    }

    public void SetAnalyticsEngineInput(AnalyticsEngineInput configuration, bool forcePersistence)
    {
        throw new NotSupportedException();
    }

    public DeleteAnalyticsEngineInputsResponse
        DeleteAnalyticsEngineInputs(DeleteAnalyticsEngineInputsRequest request)
    {
        throw new NotSupportedException();
    }

    public AnalyticsStateInformation GetAnalyticsState(string analyticsEngineControlToken)
    {
        throw new NotSupportedException();
    }
    #endregion
}
#endregion
