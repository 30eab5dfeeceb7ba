/*
 * Event requesting that a barrier open, carrying the sender name and an automatic-or-manual flag.
 * The flag chooses which localized description is logged.
 */
using System;
using System.Runtime.InteropServices;
using AutoVPRSPlugin.Core;
using AutoVPRSPlugin.Core.Events;
using Localization;
using Strings = Localization.Strings;
using Gardalor.Events;
using Gardalor.RealTimeFrameProviding;

namespace AutoVPRSPlugin
{
	[Serializable]
	[GardalorSerializable]
	[EventSource("B102C212-4E53-3BA0-83A3-E761274BCBA9")]
	[EventSource("5E779E1C-6AC9-4561-A004-1F4B11760B31")]
	[EventTreePath("EventTree.Analysers", "EventTree.AutoVPRSPlugin")]
	[Guid("99FFF35A-0902-4AB3-A6CF-74CEA73DFFD6")]
	[EventLocalizedName("AutoVPRSPlugin.Messages.BarrierNeedOpened")]
	[EventIsUsedInHttpApi]
	[EventSaveable(EventSaveMode.Always, "cmdUpBarrier", EventGenerationFrequency.Normal)]
	public class CmdUpBarrierEvent : CmdBarrierEvent
	{
		/// <summary>
		/// Selects between the automatic-open and manual-open descriptions in GetDescription.
		/// </summary>
		[EventFieldSaveableOrScenariesUsable(0, true, true)]
		[EventFieldIsUsedInHttpApi]
		public bool IsGeneratedAutomatic;

		/// <summary>
		/// Kept as a char array; the parameterless constructor stores an empty array so it is never
		/// null there.
		/// </summary>
		[EventFieldIsUsedInHttpApi]
		[EventFieldSaveableOrScenariesUsable(1, true)]
		public char[] senderName;

		public CmdUpBarrierEvent()
		{
			senderName = string.Empty.ToCharArray();
			IsGeneratedAutomatic = false;
		}

		/// <summary>
		/// senderName must be non-null, since ToCharArray is invoked without a null check.
		/// </summary>
		public CmdUpBarrierEvent(string senderName, bool isGeneratedAutomatic)
		{
			this.senderName = senderName.ToCharArray();
			IsGeneratedAutomatic = isGeneratedAutomatic;
		}

		public override EventTextDescription GetDescription(IToStringConverter converter)
		{
			return new EventTextDescription(IsGeneratedAutomatic 
				? Strings.UnifiedLog.EventDescriptions.CmdUpBarrierAutomaticDescription
				: Strings.UnifiedLog.EventDescriptions.CmdUpBarrierManualDescription);
		}
	}
}
