/*
 * Resolves the extra decoding info for a channel, preferring the value already carried in the
 * subscriber's decoding params and otherwise reading it from the channel configuration through the
 * injected reader.
 */
using System;
using Gardalor;
using Gardalor.Config;
using Gardalor.DecodingProviding;

// ReSharper disable once CheckNamespace
//класс инкапсулизирует работы по получению декодящих параметров потока
internal class AdditionalDecodingInfoProvider
{
    private readonly IChannelsConfigReader _channelsConfigReader;

    public AdditionalDecodingInfoProvider(IChannelsConfigReader channelsConfigReader)
    {
        if (channelsConfigReader == null)
            throw new ArgumentNullException("channelsConfigReader");
        _channelsConfigReader = channelsConfigReader;
    }

    /// <summary>
    /// Returns false, with result possibly null, when the params carry nothing and no config
    /// exists, the channel has no entry, or its definition yields null.
    /// </summary>
    public bool TryGetAdditionalDecodingInfo(Guid channelId, DecodingSubscriberParams decodingInfo, out AdditionalDecodingInfo result)
    {
        result = decodingInfo.AdditionalDecodingInfo;
        if (result != null)
            return true;
        if (!_channelsConfigReader.ConfigExists)
            return false;

        var channelConfig = _channelsConfigReader.FindChannelConfig(channelId);
        if (channelConfig == null)
            return false;

        result = channelConfig.ChDef.GetAdditionalDecodingInfo();
        return result != null;
    }
}
