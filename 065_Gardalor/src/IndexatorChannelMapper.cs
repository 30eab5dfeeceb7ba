/*
 * Supplies frame-context settings for the client: the time display format, and which
 * indexator-enabled channels belong to each server. The map is rebuilt from the runtime
 * configuration on every call.
 */
using Gardalor.ClientServer.ClientLib;
using System;
using System.Collections.Generic;
using System.Linq;

public class IndexatorChannelMapper: FrameContext
{
    public string TimeFormat()
    {
        if (FeatureFlags.ShowMilliseconds)
        {
            return "HH:mm:ss.fff";
        }
        // "T" is the standard long-time pattern, used when milliseconds are not shown.
        return "T";
    }
    public Dictionary<Guid, List<Guid>> ServerChannelMap()
    {
        return BuildServerChannelMap();
    }
    private Dictionary<Guid, List<Guid>> BuildServerChannelMap()
    {
        Dictionary<Guid, Gardalor.Config.ChannelBindings> bindings = RuntimeContext.Config.ChannelsBindings;
        List<Guid> indexatorChannelIds = (from secChannel in RuntimeContext.Config.ChannelsConfig.SecChannels
                        where secChannel.IsIndexatorEnabled
                        select secChannel.Id).ToList<Guid>();
        Dictionary<Guid, List<Guid>> serverChannels = new Dictionary<Guid, List<Guid>>();
        foreach (KeyValuePair<Guid, Gardalor.Config.ChannelBindings> keyValuePair in bindings)
        {
            Guid guid = keyValuePair.Key;
            Gardalor.Config.ChannelBindings value = keyValuePair.Value;
            // Bound channels without the indexator enabled are left out, so a server whose
            // channels all lack it gets no entry.
            if (indexatorChannelIds.Contains(guid))
            {
                if (!serverChannels.ContainsKey(value.ServerId))
                {
                    serverChannels.Add(value.ServerId, new List<Guid>());
                }
                serverChannels[value.ServerId].Add(guid);
            }
        }
        return serverChannels;
    }
}
