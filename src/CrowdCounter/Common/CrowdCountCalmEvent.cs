using System;
using Gardalor.Analysis;
using Gardalor.RealTimeFrameProviding;

namespace CrowdCounter.Common
{
    /// <summary>
    /// The crowd counter's all-zones-calm event (no zone over its middle limit); its text in the comment (as CrowdCountEvent).
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    [EventSaveable(EventSaveMode.Noise, "Crowd", EventGenerationFrequency.Medium)]
    [DistributeEventOnArchiveServer(true, false)]
    [EventSource("65051ABD-6493-4078-A187-628A1E04FCEF")]
    public class CrowdCountCalmEvent : RawEvent
    {
        public CrowdCountCalmEvent(string comment)
        {
            Comment = comment;
        }
    }
}
