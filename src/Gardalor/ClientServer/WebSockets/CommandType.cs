namespace Gardalor.ClientServer.WebSockets
{
    /// <summary>
    /// The commands of the web-socket protocol; a message carries the value as a 16-bit number.
    /// </summary>
    public enum CommandType : short
    {
        None = 0,
        Auth = 1,
        Load = 2,
        KeepAlive = 3,
        SubscribeEvents = 4,
        UnsubscribeEvents = 5,
        StartMediaStream = 6,
        StopMediaStreams = 7,
        ReceivedMessagesReport = 8,
        GetStreamsStatistics = 9,
        TryAddClientConnection = 10,
        ForceAddClientConnections = 11,
        RemoveClientsConnections = 12,
        CreateVideoAnalyticsServerCamera = 13,
        ExecutePluginCommand = 14,
        DebugResources = 15,
        MessengerRequest = 16,
    }
}
