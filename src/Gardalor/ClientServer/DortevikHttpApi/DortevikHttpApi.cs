/// <summary>
/// String constants for the channels, status, config and description keys used in API responses.
/// </summary>
internal static class ResponseKeys
{
    public const string ChannelsKey = "channels";
    public const string StatusKey = "status";
    public const string ConfigKey = "config";
    public const string DescriptionKey = "description";
}

namespace Gardalor.ClientServer.DortevikHttpApi {
    /// <summary>
    /// Serialized as working and signal_lost through its EnumMember values.
    /// </summary>
    public enum ChannelStatus {
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="working")]
        Working,
        
        [System.Runtime.Serialization.EnumMemberAttribute(Value="signal_lost")]
        SignalLost,
    }
}
