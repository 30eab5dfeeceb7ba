using System;
using System.Collections.Generic;

namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>Raised as a system event when archive drives could not be loaded; carries the names of those drives.</summary>
    [Serializable]
    [GardalorSerializable]
    public class DetectedProblemsWithFunctioningHddsEvent : RawEvent
    {
        public DetectedProblemsWithFunctioningHddsEvent(List<string> driveNames)
        {
            DriveNames = driveNames;
        }

        public List<string> DriveNames { get; private set; }
    }
}
