using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Gardalor.Action_;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

/// <summary>What a channel made over REST starts with: its name and the scenario actions its events raise by default.</summary>
internal class ChannelSetupHelper
{
    private readonly ChannelsConfig _channelsConfig;

    public ChannelSetupHelper(ChannelsConfig channelsConfig)
    {
        _channelsConfig = channelsConfig;
    }

    /// <summary>"Camera" with the number the channel takes among the configuration's channels.</summary>
    public string GenerateChannelName()
    {
        return string.Format("Camera {0}", _channelsConfig.SecChannelsCount + 1);
    }

    /// <summary>
    /// An alarm for each event type of the server's catalog that raises one by default
    /// (EventGeneratesAlarmByDefault) and may be used in scenarios; an event the channel handles already is kept.
    /// </summary>
    public void FillDefaultActionsForSecChannel(SecChannel channel)
    {
        foreach (var description in EventCatalog.GetServerConfig().EventDescriptions.Values)
        {
            var type = description.EventType;
            if (channel.EventHandlers.ContainsKey(description.GUID)
                || type.GetCustomAttribute<EventNotUseInScenariosAttribute>() != null
                || type.GetCustomAttribute<EventGeneratesAlarmByDefaultAttribute>() == null)
                continue;
            var action = new ScenarioAction { OwnerChannelId = channel.Id, Action = new GenerateAlarmAction() };
            action.ChannelIdList.Add(channel.Id);
            channel.EventHandlers.Add(description.GUID, new List<ScenarioAction> { action });
        }
    }
}

/// <summary>The bounds the REST archive settings keep a channel's recording in (values chosen: no file names them).</summary>
internal static class RecordingLimits
{
    public const int MinPreMotionRecSecs = 0;
    public const int MaxPreMotionRecSecs = 60;
    public const int MinPostMotionRecSecs = 0;
    public const int MaxPostMotionRecSecs = 60;
    public const int MinRecordFps = 1;
}

/// <summary>The ids a channel's analytics server binding takes besides a server's.</summary>
internal static class VideoAnalyticsServerIds
{
    /// <summary>The channel is analysed by the remote video analytics service (an id of its own, chosen).</summary>
    public static readonly Guid CVideoAnalyticsServerTemplateId = new Guid("5a0c3f9e-7b1d-4c52-9e8a-2d6f4b1c0e73");
}

/// <summary>What the media streams a device type registers carry, as the REST motion settings check them.</summary>
internal static class GardalorStreamClassCapabilities
{
    /// <summary>The device's own motion detection (its motion stream).</summary>
    public const Gardalor.IpDevices.ChannelStreamTypes CAMERA_MD = Gardalor.IpDevices.ChannelStreamTypes.MdStream;
}

/// <summary>The constants the REST motion settings keep a channel's values within.</summary>
internal static class LogicConstants
{
    public static class TimeoutDefaults
    {
        /// <summary>The least analysis rate, frames a second (081's ServiceDefaults.TimeoutDefaults).</summary>
        public static int DefaultCount
        {
            get { return ServiceDefaults.TimeoutDefaults.DefaultCount; }
        }
    }
}
