/*
 * Decides whether a live event passes the channel's object filter. With filtering off every event
 * passes; otherwise only certain event types pass, and only when the event's identifier is in the
 * configured door list.
 */
using VelvoVik.EventReceiving.LiveEvent;
using VelvoVik.Settings;

class Matches
{
    private readonly ZallerenChannelSettings _settings;

    public Matches(ZallerenChannelSettings settings)
    {
        _settings = settings;
    }

    public bool IsAllowed(LiveEventModel liveEvent)
    {
        if (!_settings.IsFilteringByObjects)
            return true;
        // The negated chain is true when the type equals GO_REQUEST, DOOR_BLOCKED, ACCESS_GRANTED
        // or DOOR_IN_; FUSE_3 is also accepted.
        var isDoorEvent = !(liveEvent.EventType != _uEjFBLDlBOnxOvP9vRIRBVbMUiA.GO_REQUEST &&
                liveEvent.EventType != _uEjFBLDlBOnxOvP9vRIRBVbMUiA.DOOR_BLOCKED &&
                liveEvent.EventType != _uEjFBLDlBOnxOvP9vRIRBVbMUiA
                    .ACCESS_GRANTED && liveEvent.EventType != _uEjFBLDlBOnxOvP9vRIRBVbMUiA.DOOR_IN_) ||
                liveEvent.EventType == _uEjFBLDlBOnxOvP9vRIRBVbMUiA.FUSE_3;
        if (!isDoorEvent)
            return false;
        // An event of an accepted type is still rejected when its identifier is not in the list.
        var isSelectedDoor = _settings.DoorIdList.Contains(liveEvent._qibig0IJl4fQLl99jMG5cigO9Qc);
        return isSelectedDoor;
    }
}
