/*
 * Playback command names as string constants: claim, start, pause, locate and continue.
 */
using Basic.Exceptions;

using System.Net.Sockets;
using Basic.Data;

public class PlaybackCommands
{
    public const string Claim = "Claim";
    public const string Start = "Start";
    public const string Pause = "Pause";
    public const string Locate = "Locate";
    public const string Continue = "Continue";
}
