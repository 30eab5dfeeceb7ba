using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;

/// <summary>
/// The channel and server members the smart assistant's classes call under their own names: the analysts attached to a
/// channel (<see cref="SecChannel.AttachedAnalysts"/>) and a server's addresses in the configured network protocol.
/// </summary>
internal static class SmartAssistantConfigExtensions
{
    public static bool IsAttachedAnalyst(this SecChannel channel, Guid analystId)
    {
        return channel.AttachedAnalysts != null && channel.AttachedAnalysts.Contains(analystId);
    }

    public static bool IsAttachedAnalyst(this SecChannel channel, string analystId)
    {
        return channel.IsAttachedAnalyst(Guid.Parse(analystId));
    }

    /// <summary>The analyst plug-ins attached to the channel of that id (the channel itself).</summary>
    public static IEnumerable<Guid> GetAvailableAnalystPlugins(this SecChannel channel, Guid channelId)
    {
        return channel.Id == channelId && channel.AttachedAnalysts != null ? channel.AttachedAnalysts : Enumerable.Empty<Guid>();
    }

    public static ServerUrls GetServerUrls(this SecServer server)
    {
        return server.GetServerUrls(NetworkProtocolProvider.GetNetworkProtocol());
    }

    /// <summary>Runs the action, with the exit code, when the run's terminator releases the application.</summary>
    public static void AddCleanupAction(this IAppTerminator appTerminator, Action<int> action)
    {
        var terminator = appTerminator as ApplicationTerminator;
        if (terminator == null)
            return;
        var previous = terminator.BeforeRelease;
        terminator.Initialize(code =>
        {
            action(code);
            previous?.Invoke(code);
        });
    }
}

/// <summary>
/// The commands of this server the smart assistant is told of when it connects: the archive fragments request.
/// </summary>
internal static class SupportedCommands
{
    public static string[] GetArchiveFragmentCommands()
    {
        return new[] { "getarchivefragments" };
    }
}
