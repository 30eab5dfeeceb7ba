/*
 * Lists the events that can trigger a REST scenario, from motion and camera connection changes to
 * camera inputs, user alarms, detected faces and long queues.
 */
namespace ConfigStorage.Rest.Configure.Objects.Channels.Scenarios
{
  internal enum RestScenarioEventType
  {
    MotionFact = 0,
    MotionBegin = 1,
    MotionEnd = 2,
    CameraLostConnection = 3,
    CameraEstablishConnection = 4,
    CameraNoConnection = 5,
    CameraInput = 6,
    UserAlarm = 7,
    FaceDetected = 8,
    LargeNumberOfPeopleInQueue = 9,
  }
}
