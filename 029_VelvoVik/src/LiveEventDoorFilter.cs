/*
 * Decides whether a live event passes the door filter: with object filtering off every event
 * passes; otherwise only events with one of five type codes and a listed door ID pass.
 */
using VelvoVik.EventReceiving.LiveEvent;
using VelvoVik.Settings;

class LiveEventDoorFilter
{
    readonly ZallerenChannelSettings settings;

    public LiveEventDoorFilter(ZallerenChannelSettings settings) {
        this.settings = settings;
    }

    public bool PassesDoorFilter(LiveEventModel liveEvent) {
        // If filter objects are OFF
        if (!settings.IsFilteringByObjects) {
            return true;
        }

        if ((liveEvent.EventType != 46 && 
            liveEvent.EventType != 47 && 
            liveEvent.EventType != 28 &&
            liveEvent.EventType != 140 &&
            liveEvent.EventType != 61)) {
            
            return false;
        }
        
        // The settings' list is read on every call, so later changes to it apply without
        // rebuilding the filter.
        return settings.DoorIdList.Contains(liveEvent.DoorId);
    }
}
