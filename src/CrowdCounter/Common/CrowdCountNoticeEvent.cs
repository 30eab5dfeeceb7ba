using System;
using Gardalor.Analysis;
using Gardalor.RealTimeFrameProviding;

namespace CrowdCounter.Common
{
    /// <summary>
    /// The crowd counter's notice: a zone over its middle limit, under its maximum; its text in the comment (as CrowdCountEvent).
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    [EventSaveable(EventSaveMode.Noise, "Crowd", EventGenerationFrequency.Medium)]
    [DistributeEventOnArchiveServer(true, false)]
    [EventSource("65051ABD-6493-4078-A187-628A1E04FCEF")]
    public class CrowdCountNoticeEvent : RawEvent
    {
        public CrowdCountNoticeEvent(string comment)
        {
            Comment = comment;
        }
    }
}
