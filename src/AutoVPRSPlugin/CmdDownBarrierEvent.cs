/*
 * Event requesting that a barrier close, carrying who sent it and whether it was generated
 * automatically. The flag picks the localized log description.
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
	[Guid("90E32FEA-F091-467C-AC2E-9767A2F257E8")]
	[EventLocalizedName("AutoVPRSPlugin.Messages.BarrierNeedClosed")]
	[EventIsUsedInHttpApi]
	[EventSaveable(EventSaveMode.Always, "cmdDownBarrier", EventGenerationFrequency.Normal)]
	public class CmdDownBarrierEvent : CmdBarrierEvent
	{
		/// <summary>
		/// When true, GetDescription returns the automatic-close description; otherwise it returns
		/// the manual one.
		/// </summary>
		[EventFieldIsUsedInHttpApi]
		[EventFieldSaveableOrScenariesUsable(0, true, true)]
		public bool IsGeneratedAutomatic;

		/// <summary>
		/// The sender is stored as a char array, not a string; the parameterless constructor makes
		/// it empty rather than null.
		/// </summary>
		[EventFieldIsUsedInHttpApi]
		[EventFieldSaveableOrScenariesUsable(1, true)]
		public char[] senderName;

		/// <summary>
		/// Defaults to an empty sender and a manual command.
		/// </summary>
		public CmdDownBarrierEvent()
		{
			senderName = string.Empty.ToCharArray();
			IsGeneratedAutomatic = false;
		}

		/// <summary>
		/// senderName must not be null, because ToCharArray is called on it directly.
		/// </summary>
		public CmdDownBarrierEvent(string senderName, bool isGeneratedAutomatic)
		{
			this.senderName = senderName.ToCharArray();
			IsGeneratedAutomatic = isGeneratedAutomatic;
		}

		public override EventTextDescription GetDescription(IToStringConverter converter)
		{
			return new EventTextDescription( IsGeneratedAutomatic
				? Strings.UnifiedLog.EventDescriptions.CmdDownBarrierAutomaticDescription
				: Strings.UnifiedLog.EventDescriptions.CmdDownBarrierManualDescription);
		}
	}
}
