namespace Gardalor.ClientServer.WebSockets
{
    /// <summary>
    /// What a message of the server carries for its command; a message carries the value as a 16-bit number.
    /// </summary>
    public enum MessageCode : short
    {
        NoMessage = 0,
        Ack = 1,
        Ok = 2,
        Success = 3,
        Error = 4,
        Response = 5,
        Result = 6,
        CommandResult = 7,
        CommandProcessedSuccessfully = 8,
        DataAndExecutionResult = 9,
        ReceivedMessagesReport = 10,
        VideoChannelFrame = 11,
        SoundChannelFrame = 12,
        ArchiveEnded = 13,
    }
}
