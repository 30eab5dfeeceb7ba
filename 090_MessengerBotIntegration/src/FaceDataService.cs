/*
 * Builds a face API client from the URLs of a server that has face-recognition channels, and keeps
 * it until the multi-server configuration changes. GetFaceClient creates the client on its first
 * call and returns the cached one after that. The ConfigChanged handler rebuilds it, and if the
 * rebuild fails the error is logged and the previous client stays in use. The current server is
 * chosen if it owns a qualifying channel; otherwise the server of the first qualifying channel in
 * the whole configuration is used.
 */
using System;
using System.Linq;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using MessengerBotIntegration.Exceptions;

internal class FaceDataService : IService, IFaceClientProvider
{
    private readonly IMultiServerConfigProvider _multiServerConfigProvider;
    private readonly ISingleServerConfigReader _singleServerConfigReader;
    private IFacesClient _faceDataProvider;

    public FaceDataService(
        IMultiServerConfigProvider multiServerConfigProvider,
        ISingleServerConfigReader singleServerConfigReader)
    {
        _multiServerConfigProvider = multiServerConfigProvider;
        _singleServerConfigReader = singleServerConfigReader;
        // Subscribing here means every configuration change replaces the cached client with one
        // built from the new configuration.
        _multiServerConfigProvider.ConfigChanged += RefreshFaceDataProvider;
    }

    public IFacesClient GetFaceClient()
    {
        // If GetFaceServerUrls throws on the first call, the field stays null, so the next call
        // tries again instead of returning a cached failure.
        if (_faceDataProvider != null)
        {
            return _faceDataProvider;
        }

        var faceServerUrls = GetFaceServerUrls();
        _faceDataProvider = new SmartAssistantFaceApiClient(faceServerUrls);
        return _faceDataProvider;
    }

    /// <summary>
    /// Exceptions are caught so that a bad configuration cannot throw back into whoever raises
    /// ConfigChanged; on failure _faceDataProvider keeps its earlier value.
    /// </summary>
    private void RefreshFaceDataProvider()
    {
        try
        {
            var faceServerUrls = GetFaceServerUrls();
            _faceDataProvider = new SmartAssistantFaceApiClient(faceServerUrls);
        }
        catch (Exception ex)
        {
            LoggerFactory.LogError(ex, "Ошибка при обновлении faceDataProvider");
        }
    }

    private ServerUrls GetFaceServerUrls()
    {
        var serverId = _singleServerConfigReader.TryGetServerId();
        var multipleConfig = _multiServerConfigProvider.GetFullConfig();
        if (IsServerContainsFaceChannels(multipleConfig, serverId))
        {
            return multipleConfig.GetServer(serverId).GetServerUrls();
        }
        // The fallback scans every channel in configuration order and takes the first one that
        // qualifies.
        var firstChannel = multipleConfig.ChannelsConfig.SecChannels.FirstOrDefault(IsFaceAnalystAttached);
        if (firstChannel == null)
        {
            throw new FaceChannelsNotFoundException("В текущей конфигурации нет камер с включённым распознаванием лиц (7E21F711-88C2-47F8-9737-995E11F78755)");
        }
        return multipleConfig.GetServerByChannel(firstChannel.Id).GetServerUrls();
    }

    private bool IsServerContainsFaceChannels(CommonConfig commonConfig, Guid serverId)
    {
        return commonConfig.GetServerChannels(serverId).Any(IsFaceAnalystAttached);
    }

    private bool IsFaceAnalystAttached(SecChannel secChannel)
    {
        var isChannelAttachedToService =
            secChannel.IsAttachedAnalyst("74C3C7B3-21CC-440D-9AE4-8A041EADC240")
            || secChannel.IsAttachedAnalyst("F5F3730A-715B-402D-A660-EAAE2832A613");
        // A channel qualifies only when at least one of the two analysts is attached and the
        // channel is not disabled.
        return isChannelAttachedToService && !secChannel.IsDisabled;
    }
}
