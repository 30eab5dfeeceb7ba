/*
 * Lists the actions a REST scenario can perform, numbered from 0 to 5.
 */
namespace ConfigStorage.Rest.Configure.Objects.Channels.Scenarios
{
  internal enum RestScenarioActionType
  {
    ArchiveRecordingOn = 0,
    ArchiveRecordingOff = 1,
    SendingEmail = 2,
    ExecutingCameraOutput = 3,
    AlarmGeneration = 4,
    MobilePushMessage = 5,
  }
}
