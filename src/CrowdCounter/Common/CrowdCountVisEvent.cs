/*
 * Defines an event that carries a list of per-zone data and is kept out of scenarios.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Gardalor.Analysis;
using Gardalor.RealTimeFrameProviding;
using CrowdCounter.Common;
using Localization;
using System.Windows;

namespace CrowdCounter.Common
{
	[Serializable]
	[GardalorSerializable]
	[Guid("B706BFE3-AB9E-4082-AB88-92DF8B1A772D")]
	[EventLocalizedName("Plugins.CrowdCounter.CrowdCountCalmEventName")]
	[EventNotUseInScenarios]
	[DistributeEventOnArchiveServer(true, false)]
	[EventSource("65051ABD-6493-4078-A187-628A1E04FCEF")]
    public class CrowdCountVisEvent : RawEvent
    {
		public List<CrowdCountZoneData> Data;

		public CrowdCountVisEvent(string comment)
		{
			Comment = comment;
			// The list starts empty rather than null, so callers can add zones straight away.
			Data = new List<CrowdCountZoneData>();
		}
    }
}
