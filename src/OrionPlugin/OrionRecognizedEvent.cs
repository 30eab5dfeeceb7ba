/*
 * Defines the event raised for each new database row: thirteen integer fields copied from the row,
 * a constructor taking them by name, and a readable description built from localized labels.
 * Attributes on the class and on every field give the host its metadata, including a localized
 * name and a distinct index per field.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.Events;
using Gardalor.RealTimeFrameProviding;
using Localization;
using Strings = Localization.Strings;
using OrionPlugin;

namespace OrionPlugin
{
    /// <summary>
    /// Every field except ID holds -1 when the source column was NULL or not an integer, since
    /// GenerateOrionEvent parses those leniently.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    [EventTreePath(new[] { @"EventTree.Integrations" })]
    [EventSaveable(EventSaveMode.Saveable, "orionproevents", EventGenerationFrequency.High)]
    [EventLocalizedName("OrionPlugin.Event")]
    [EventIsUsedInHttpApi]
    [Guid("17EE3457-8FC2-4C0F-B133-EF11D0C4F38C")]
    public class OrionRecognizedEvent : RawEvent
    {
        #region Field

        // Field indices run 0 to 12 with no repeats and follow declaration order, not names: Par1
        // is 2 but Par2 is 8. ID is also described through the OrionEventIDs enum.
        [EventFieldSaveableOrScenariesUsable(0, true, true)]
        [EventFieldIsUsedInHttpApi]
        [EventFieldLocalizedName("OrionPlugin.ID")]
        [EventEnumDescriptionForIntField(typeof(OrionEventIDs))]
        public int ID;

        [EventFieldSaveableOrScenariesUsable(1, true, true)]
        [EventFieldIsUsedInHttpApi]
        [EventFieldLocalizedName("OrionPlugin.Zone")]
        public int Zone;

        [EventFieldSaveableOrScenariesUsable(2, true, true)]
        [EventFieldIsUsedInHttpApi]
        [EventFieldLocalizedName("OrionPlugin.Par1")]
        public int Par1;

        [EventFieldSaveableOrScenariesUsable(3, true, true)]
        [EventFieldIsUsedInHttpApi]
        [EventFieldLocalizedName("OrionPlugin.IDComp")]
        public int IDComp;

        [EventFieldSaveableOrScenariesUsable(4, true, true)]
        [EventFieldIsUsedInHttpApi]
        [EventFieldLocalizedName("OrionPlugin.DoorIndex")]
        public int DoorIndex;

        [EventFieldSaveableOrScenariesUsable(5, true, true)]
        [EventFieldIsUsedInHttpApi]
        [EventFieldLocalizedName("OrionPlugin.RazdIndex")]
        public int RazdIndex;

        [EventFieldSaveableOrScenariesUsable(6, true, true)]
        [EventFieldIsUsedInHttpApi]
        [EventFieldLocalizedName("OrionPlugin.HozOrgan")]
        public int HozOrgan;

        [EventFieldSaveableOrScenariesUsable(7, true, true)]
        [EventFieldIsUsedInHttpApi]
        [EventFieldLocalizedName("OrionPlugin.HozGuest")]
        public int HozGuest;

        [EventFieldSaveableOrScenariesUsable(8, true, true)]
        [EventFieldIsUsedInHttpApi]
        [EventFieldLocalizedName("OrionPlugin.Par2")]
        public int Par2;

        [EventFieldSaveableOrScenariesUsable(9, true, true)]
        [EventFieldIsUsedInHttpApi]
        [EventFieldLocalizedName("OrionPlugin.Par3")]
        public int Par3;

        [EventFieldSaveableOrScenariesUsable(10, true, true)]
        [EventFieldIsUsedInHttpApi]
        [EventFieldLocalizedName("OrionPlugin.Par4")]
        public int Par4;

        [EventFieldSaveableOrScenariesUsable(11, true, true)]
        [EventFieldIsUsedInHttpApi]
        [EventFieldLocalizedName("OrionPlugin.Mode")]
        public int Mode;

        [EventFieldSaveableOrScenariesUsable(12, true, true)]
        [EventFieldIsUsedInHttpApi]
        [EventFieldLocalizedName("OrionPlugin.ReaderIndex")]
        public int ReaderIndex;
        #endregion

     // Parameter order differs from field order across thirteen ints in a row; GenerateOrionEvent
     // passes named arguments, which keeps values from landing in the wrong field.
     public OrionRecognizedEvent(int id, int zone, int idcomp, int par1, int par2, int par3, int par4, int doorindex, int razdindex, int hozorgan, int hozguest, int mode, int readerindex)
        {
           ID = id;
           Zone = zone;
           IDComp = idcomp;
           DoorIndex = doorindex;
           RazdIndex = razdindex;
           HozOrgan = hozorgan;
           HozGuest = hozguest;
           Par1 = par1;
           Par2 = par2;
           Par3 = par3;
           Par4 = par4;
           Mode = mode;
           ReaderIndex = readerindex;
        }

        // The text is the localized header with the ID, then " (name)" only when OrionEventIDs
        // gives a non-empty description for that ID. A line break and twelve "label:value" pairs
        // separated by ", " follow, with none after the last. Example: Zone 3 and ReaderIndex 7
        // give "<Zone>:3, ... <ReaderIndex>:7".
        public override EventTextDescription GetDescription(IToStringConverter converter)
        {
            var eventIdName =
                EnumDescriptionUtils.GetEnumDescriptionFromIntValue(
                    typeof (OrionEventIDs), ID, Localization.LocalizationManager.Instance);

            // The localized format receives the ID as its only argument.
            var descrText = String.Format(Strings.UnifiedLog.EventDescriptions.OrionRecognizedDescription, ID);
            if (eventIdName.Description != String.Empty)
                descrText += String.Format(" ({0})", eventIdName);
            descrText += Environment.NewLine;
            descrText += String.Format("{0}:{1}, ", Strings.OrionPlugin.Zone, Zone) +
                         String.Format("{0}:{1}, ", Strings.OrionPlugin.IDComp, IDComp) +
                         String.Format("{0}:{1}, ", Strings.OrionPlugin.Par1, Par1) +
                         String.Format("{0}:{1}, ", Strings.OrionPlugin.Par2, Par2) +
                         String.Format("{0}:{1}, ", Strings.OrionPlugin.Par3, Par3) +
                         String.Format("{0}:{1}, ", Strings.OrionPlugin.Par4, Par4) +
                         String.Format("{0}:{1}, ", Strings.OrionPlugin.DoorIndex, DoorIndex) +
                         String.Format("{0}:{1}, ", Strings.OrionPlugin.RazdIndex, RazdIndex) +
                         String.Format("{0}:{1}, ", Strings.OrionPlugin.HozOrgan, HozOrgan) +
                         String.Format("{0}:{1}, ", Strings.OrionPlugin.HozGuest, HozGuest) +
                         String.Format("{0}:{1}, ", Strings.OrionPlugin.Mode, Mode) +
                         String.Format("{0}:{1}", Strings.OrionPlugin.ReaderIndex, ReaderIndex);
            return new EventTextDescription(descrText);
        }
    }
}
