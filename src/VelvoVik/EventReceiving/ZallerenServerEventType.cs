/*
 * Numbers the server event kinds 1, 2 and 3: live, roll call and door.
 */
namespace VelvoVik.EventReceiving
{
    public enum ZallerenServerEventType
    {
        LiveEvent = 1,
        RollCallEvent,
        DoorEvent        
    }
}
