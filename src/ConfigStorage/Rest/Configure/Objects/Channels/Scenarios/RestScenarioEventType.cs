/*
 * Lists ten REST scenario event types; the values are implicit from 0, so inserting a member
 * shifts every later number.
 */
namespace ConfigStorage.Rest.Configure.Objects.Channels.Scenarios
{
    internal enum RestScenarioEventType
    {
        MotionFact,
        MotionBegin, 
        MotionEnd,
        CameraLostConnection,
        CameraEstablishConnection,
        CameraNoConnection,
        CameraInput,
        UserAlarm,
        FaceDetected,
        LargeNumberOfPeopleInQueue
    }
}
