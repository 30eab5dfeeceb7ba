/*
 * Defines a crowd-count event with no fields of its own beyond the comment it is built with; its
 * attributes save it in noise mode and keep it out of scenarios.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.Analysis;
using Gardalor.RealTimeFrameProviding;
using CrowdCounter.Common;
using Localization;

namespace CrowdCounter.Common
{
    [Serializable]
    [EventSaveable(EventSaveMode.Noise, "Crowd", EventGenerationFrequency.Medium)]
    [EventNotUseInScenarios]
    [DistributeEventOnArchiveServer(true, false)]
    [EventSource("65051ABD-6493-4078-A187-628A1E04FCEF")]
    [EventLocalizedName("Plugins.CrowdCounter.CrowdCountEventName")]
    [GardalorSerializable]
    [Guid("2B549FEB-E42C-4B51-822D-66A8872ED193")]
    public class CrowdCountEvent : RawEvent
    {
        public CrowdCountEvent(string comment)
        {
            Comment = comment;
        }
    }
}
