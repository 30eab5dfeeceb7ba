/*
 * Lists six REST scenario action types, numbered implicitly from 0 in declaration order.
 */
namespace ConfigStorage.Rest.Configure.Objects.Channels.Scenarios
{
    internal enum RestScenarioActionType
    {
        ArchiveRecordingOn,
        ArchiveRecordingOff,
        SendingEmail,
        ExecutingCameraOutput,
        AlarmGeneration,
        MobilePushMessage
    }
}
