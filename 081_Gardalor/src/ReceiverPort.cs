/*
 * Serves the read side of the ONVIF receiver service: it lists one receiver per enabled,
 * distributable stream of each ONVIF-compatible channel, and rebuilds a single receiver from its
 * token. Channels come from OnvifCompatibilityService, and enabled stream types come from a
 * settings provider that the constructor builds from the channel config reader. Receiver objects
 * are produced by the generator, which is given the request's host. Tokens are ChannelStreamToken
 * strings. Creation, configuration, mode, state and capability operations throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Gardalor.ClientServer.Onvif.ServiceReferences.Receiver;
using Receiver = Gardalor.ClientServer.Onvif.ServiceReferences.Receiver;
using ObjectsGenerator = OnvifObjectsGenerator;

#region Class - APIDeclination

internal class ReceiverPort : IReceiverPort
{
    #region Private Members

    private const string endpointSuffix = "/onvif/receiver";

    private readonly OnvifCompatibilityService channelStreamProvider;
    private readonly ObjectsGenerator onvifObjectsGenerator;
    /// <summary>
    /// Created in the constructor from the config reader rather than injected, and used only to
    /// list each channel's enabled stream types.
    /// </summary>
    private readonly Gardalor.Config.CameraStreams.ICameraStreamSettingsProvider _cameraStreamSettingsProvider;

    #endregion

    #region CTOR

    public ReceiverPort(
        OnvifCompatibilityService rtspSpecificInfoProvider,
        ObjectsGenerator onvifObjectsGenerator,
        Gardalor.Config.IChannelsConfigReader channelsConfigReader)
    {
        channelStreamProvider = rtspSpecificInfoProvider;
        this.onvifObjectsGenerator = onvifObjectsGenerator;
        _cameraStreamSettingsProvider = new Gardalor.Config.CameraStreams.CameraStreamSettingsProvider(channelsConfigReader);
    }

    #endregion

    #region Public Static Functions

    public static string BuildReceiverUrl(string c)
    {
        return $"{c}{ReceiverPort.endpointSuffix}";
    }

    #endregion

    #region Public Functions

    /// <summary>
    /// Loops over channels and then their enabled stream types. A stream whose format the provider
    /// cannot distribute is skipped, so a channel can contribute zero, one or several receivers.
    /// </summary>
    public GetReceiversResponse GetReceivers(GetReceiversRequest request)
    {
        // Host of the address this request arrived on, handed to the generator for each receiver;
        // this requires a current WCF OperationContext.
        string currentHostAddress = OperationContext.Current.IncomingMessageProperties.Via.Host;
        var receivers = new List<Receiver.Receiver>();
        foreach (Gardalor.Config.SecChannel channel in channelStreamProvider.GetOnvifCompatibleSecChannels())
        {
            foreach (var streamType in _cameraStreamSettingsProvider.GetEnabledStreamTypes(channel.Id))
            {
                // Settings are looked up by the enabled stream type, but the token below takes its
                // stream type from these parameters.
                Gardalor.RealTimeFrameProviding.SubStreamParameters parameters = channel.StreamsSettings[streamType].Parameters;

                if (channelStreamProvider.IsVideoStreamFormatDistributionSupported(
                        parameters.StreamFormat) == false) continue;

                ChannelStreamToken analyticsInputInfo
                    = new ChannelStreamToken(channel.Id, parameters.StreamType);

                Receiver.Receiver receiver
                    = onvifObjectsGenerator.GenerateReceiver(currentHostAddress, analyticsInputInfo);
                receivers.Add(receiver);
            }
        }

        var r = new GetReceiversResponse(receivers.ToArray());
        return r;
    }

    /// <summary>
    /// Parses the token and builds the receiver directly; unlike GetReceivers, it does not check
    /// that the stream is enabled or that its format is distributable.
    /// </summary>
    public Receiver.Receiver GetReceiver(string receiverToken)
    {
        string currentHostAddress = OperationContext.Current.IncomingMessageProperties.Via.Host;
        var analyticsInputInfo = ChannelStreamToken.Parse(receiverToken);
        return onvifObjectsGenerator.GenerateReceiver(currentHostAddress, analyticsInputInfo);
    }
    #endregion

    #region Unimplemented public verbs

    /// <summary>
    /// This and the remaining operations throw NotSupportedException, so receivers cannot be
    /// created, configured, deleted, switched in mode or queried for state.
    /// </summary>
    public Receiver.Capabilities GetServiceCapabilities()
    {
        throw new NotSupportedException();
    }

    public Receiver.Receiver CreateReceiver(ReceiverConfiguration configuration)
    {
        throw new NotSupportedException();
    }

    public void DeleteReceiver(string receiverToken)
    {
        throw new NotSupportedException();
    }

    public void ConfigureReceiver(string receiverToken, ReceiverConfiguration configuration)
    {
        throw new NotSupportedException();
    }

    public void SetReceiverMode(string receiverToken, ReceiverMode mode)
    {
        throw new NotSupportedException();
    }

    public ReceiverStateInformation GetReceiverState(string receiverToken)
    {
        throw new NotSupportedException();
    }
    #endregion
}
#endregion
