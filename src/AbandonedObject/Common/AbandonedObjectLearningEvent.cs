/*
 * A raw event that carries a background type as a string and nothing else. Its attribute keeps it
 * out of scenarios.
 */
namespace AbandonedObject.Common
{
    using System;

    using Gardalor.RealTimeFrameProviding;

    using Guid = System.Guid;

    [Gardalor.RealTimeFrameProviding.EventNotUseInScenarios]
    [System.Runtime.InteropServices.GuidAttribute("BC1C12D2-3DAB-417A-A948-D15C1AF98521")]
    [Serializable]
    [GardalorSerializable]
    public class AbandonedObjectLearningEvent : RawEvent
    {
        public string BkgrType;

        public AbandonedObjectLearningEvent(string bkgrType)
        {
            // The string is stored exactly as passed, with no check.
            this.BkgrType = bkgrType;
        }
    }
}
