/*
 * Defines the two barrier commands, lower and raise, as savable events sharing the abstract
 * CmdBarrierEvent base. Each event carries the sender name as a char array and a flag telling
 * whether it was generated automatically. GetDescription picks the automatic or manual localized
 * text from that flag. The attributes register each type under its own Guid and save key with the
 * event, HTTP API and event-tree infrastructure.
 */
using Gardalor.RealTimeFrameProviding;
using Localization;
using System;
using System.Runtime.InteropServices;

namespace AutoVPRSPlugin
{
    [Serializable]
    [GardalorSerializable]
    public abstract class CmdBarrierEvent : RawEvent { }

    [Serializable]
    [GardalorSerializable]
    [EventSaveable(EventSaveMode.Index | EventSaveMode.Save, "cmdDownBarrier", EventGenerationFrequency.Low)]
    [EventIsUsedInHttpApi]
    [EventLocalizedName("AutoVPRSPlugin.Messages.BarrierNeedClosed")]
    [EventTreePath("EventTree.Analysers", "EventTree.AutoVPRSPlugin")]
    [Guid("90E32FEA-F091-467C-AC2E-9767A2F257E8")]
    [EventSource("B102C212-4E53-3BA0-83A3-E761274BCBA9")]
    [EventSource("5E779E1C-6AC9-4561-A004-1F4B11760B31")]
    public class CmdDownBarrierEvent : CmdBarrierEvent
    {
        /// <summary>
        /// The parameterless form starts with an empty sender name and a manual flag, so
        /// GetDescription returns the manual text.
        /// </summary>
        public CmdDownBarrierEvent() : base()
        {
            senderName = String.Empty.ToCharArray();
            IsGeneratedAutomatic = false;
        }

        public CmdDownBarrierEvent(string senderName, bool isGeneratedAutomatic)
        {
            // senderName must not be null here, since ToCharArray is called on it directly.
            this.senderName = senderName.ToCharArray();
            IsGeneratedAutomatic = isGeneratedAutomatic;
        }

        [EventFieldIsUsedInHttpApi]
        [EventFieldSaveableOrScenariesUsable(0, true, true)]
        public bool IsGeneratedAutomatic;

        [EventFieldSaveableOrScenariesUsable(1, true)]
        [EventFieldIsUsedInHttpApi]
        public char[] senderName;

        public override Gardalor.Events.EventTextDescription GetDescription(IToStringConverter converter)
        {
            // true selects the automatic description and false the manual one. The sender name is
            // not included in the text.
            string message = IsGeneratedAutomatic ? Strings.UnifiedLog.EventDescriptions.CmdDownBarrierAutomaticDescription : Strings.UnifiedLog.EventDescriptions.CmdDownBarrierManualDescription;
            return new Gardalor.Events.EventTextDescription(message);
        }
    }

    [Serializable]
    [GardalorSerializable]
    [EventSaveable(EventSaveMode.Index | EventSaveMode.Save, "cmdUpBarrier", EventGenerationFrequency.Low)]
    [EventIsUsedInHttpApi]
    [EventLocalizedName("AutoVPRSPlugin.Messages.BarrierNeedOpened")]
    [EventTreePath("EventTree.Analysers", "EventTree.AutoVPRSPlugin")]
    [Guid("99FFF35A-0902-4AB3-A6CF-74CEA73DFFD6")]
    [EventSource("B102C212-4E53-3BA0-83A3-E761274BCBA9")]
    [EventSource("5E779E1C-6AC9-4561-A004-1F4B11760B31")]
    public class CmdUpBarrierEvent : CmdBarrierEvent
    {
        /// <summary>
        /// Same defaults as CmdDownBarrierEvent: an empty sender name and the manual flag.
        /// </summary>
        public CmdUpBarrierEvent() : base()
        {
            senderName = String.Empty.ToCharArray();
            IsGeneratedAutomatic = false;
        }

        public CmdUpBarrierEvent(string senderName, bool isGeneratedAutomatic)
        {
            // As in CmdDownBarrierEvent, senderName must not be null because ToCharArray is called
            // on it directly.
            this.senderName = senderName.ToCharArray();
            IsGeneratedAutomatic = isGeneratedAutomatic;
        }

        [EventFieldSaveableOrScenariesUsable(0, true, true)]
        [EventFieldIsUsedInHttpApi]
        public bool IsGeneratedAutomatic;
        [EventFieldIsUsedInHttpApi]
        [EventFieldSaveableOrScenariesUsable(1, true)]
        public char[] senderName;

        public override Gardalor.Events.EventTextDescription GetDescription(IToStringConverter converter)
        {
            string message = IsGeneratedAutomatic ? Strings.UnifiedLog.EventDescriptions.CmdUpBarrierAutomaticDescription : Strings.UnifiedLog.EventDescriptions.CmdUpBarrierManualDescription;
            return new Gardalor.Events.EventTextDescription(message);
        }
    }
}
