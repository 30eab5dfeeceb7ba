using System.Linq;
using Gardalor.Config;

/// <summary>
/// Keeps the scheduled analytics tasks of a configuration in step with its channels.
/// </summary>
internal static class AnalyticScheduledTasksSettingsCleaner
{
    /// <summary>
    /// Takes the channels the configuration no longer has out of every task.
    /// </summary>
    public static void RemoveMissingChannelsFromTasks(CommonConfig config)
    {
        foreach (var task in config.AnalyticScheduledTasks)
            task.ChannelIds.RemoveAll(channelId => config.ChannelsConfig.GetChannel(channelId) == null);
    }

    /// <summary>
    /// Takes out the tasks that name a channel the configuration no longer has (one cut down for a user).
    /// </summary>
    public static void RemoveTasksWithForbiddenChannels(CommonConfig config)
    {
        config.AnalyticScheduledTasks.RemoveAll(task => task.ChannelIds.Any(channelId => config.ChannelsConfig.GetChannel(channelId) == null));
    }
}
