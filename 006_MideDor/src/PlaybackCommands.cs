using Basic.Exceptions;
using Basic.Compatiblity.Stream;

using Basic.Disposing;
using Basic.Utils.Structure;
using Basic.Net;
using System.Net.Sockets;
using Basic.Data;
using Basic.Terms;

/// <summary>
/// Command names sent to the device during playback.
/// </summary>
public class PlaybackCommands
{
    public const string Claim = "Claim";
    public const string Start = "Start";
    public const string Pause = "Pause";
    public const string Locate = "Locate";
    public const string Continue = "Continue";
}
