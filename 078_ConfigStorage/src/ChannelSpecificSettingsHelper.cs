using System;
using Gardalor.Config;

/// <summary>An analyst's settings for one channel, as the channel keeps them (SecChannel.AnalystsSettings).</summary>
internal class ChannelSpecificSettingsHelper
{
    /// <summary>The settings the channel keeps for the analyst, deserialized as the channel's analyser reads them; null when none.</summary>
    public object FindAndDeserializeSettingsInChannel(Guid analystId, SecChannel channel)
    {
        byte[] bytes;
        if (channel.AnalystsSettings == null || !channel.AnalystsSettings.TryGetValue(analystId, out bytes) || bytes == null || bytes.Length == 0)
            return null;
        return BinarySerializer.Deserialize3(bytes);
    }
}
