using System;

namespace CrowdCounter.Common
{
    [Serializable]
    [GardalorSerializable]
    public enum CrowdCounterMode
    {
        Nothing = 0,
        Crowd = 1,
        Queue = 2,
        Object = 3,
        DEBUG = 4,
        // The client's name for the mode it saves (the analyst's settings window saves Object).
        Traffic = Object,
    }
}
