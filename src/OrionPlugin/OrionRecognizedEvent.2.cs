/*
 * Event record raised for each Orion log row. Its thirteen integer fields hold the row's event
 * code and parameters. The attributes mark each field as saved, usable in scenarios and exposed
 * over the HTTP API. GetDescription turns the fields into localized text. Its Guid equals
 * OrionPluginDefinition.Id.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.Events;
using Gardalor.RealTimeFrameProviding;
using Localization;
using Localization.Strings;

namespace OrionPlugin
{
  [EventSaveable(EventSaveMode.ToSqlDatabaseWithSpecifiedTableName, "orionproevents", EventGenerationFrequency.Low)]
  [EventTreePath("EventTree.Server", "EventTree.ServerEvents")]
  [EventLocalizedName("OrionPlugin.Event")]
  [EventIsUsedInHttpApiAttribute]
  [GardalorSerializable]
  [Guid("17EE3457-8FC2-4C0F-B133-EF11D0C4F38C")]
  [Serializable]
  public class OrionRecognizedEvent : RawEvent
  {
    /// <summary>
    /// The first attribute argument numbers the fields 0 to 12 in declaration order, which differs
    /// from the constructor's parameter order. ID's descriptive name comes from OrionEventIDs.
    /// </summary>
    [EventFieldSaveableOrScenariesUsable(0, true, true)]
    [EventFieldIsUsedInHttpApiAttribute]
    [EventEnumDescriptionForIntField(typeof(OrionEventIDs))]
    [EventFieldLocalizedName("OrionPlugin.ID")]
    public int ID;

    [EventFieldSaveableOrScenariesUsable(1, true, true)]
    [EventFieldLocalizedName("OrionPlugin.Zone")]
    [EventFieldIsUsedInHttpApiAttribute]
    public int Zone;

    [EventFieldSaveableOrScenariesUsable(2, true, true)]
    [EventFieldLocalizedName("OrionPlugin.Par1")]
    [EventFieldIsUsedInHttpApiAttribute]
    public int Par1;

    [EventFieldSaveableOrScenariesUsable(3, true, true)]
    [EventFieldLocalizedName("OrionPlugin.IDComp")]
    [EventFieldIsUsedInHttpApiAttribute]
    public int IDComp;

    [EventFieldSaveableOrScenariesUsable(4, true, true)]
    [EventFieldLocalizedName("OrionPlugin.DoorIndex")]
    [EventFieldIsUsedInHttpApiAttribute]
    public int DoorIndex;

    [EventFieldSaveableOrScenariesUsable(5, true, true)]
    [EventFieldLocalizedName("OrionPlugin.RazdIndex")]
    [EventFieldIsUsedInHttpApiAttribute]
    public int RazdIndex;

    [EventFieldSaveableOrScenariesUsable(6, true, true)]
    [EventFieldLocalizedName("OrionPlugin.HozOrgan")]
    [EventFieldIsUsedInHttpApiAttribute]
    public int HozOrgan;

    [EventFieldSaveableOrScenariesUsable(7, true, true)]
    [EventFieldLocalizedName("OrionPlugin.HozGuest")]
    [EventFieldIsUsedInHttpApiAttribute]
    public int HozGuest;

    [EventFieldSaveableOrScenariesUsable(8, true, true)]
    [EventFieldLocalizedName("OrionPlugin.Par2")]
    [EventFieldIsUsedInHttpApiAttribute]
    public int Par2;

    [EventFieldSaveableOrScenariesUsable(9, true, true)]
    [EventFieldLocalizedName("OrionPlugin.Par3")]
    [EventFieldIsUsedInHttpApiAttribute]
    public int Par3;

    [EventFieldSaveableOrScenariesUsable(10, true, true)]
    [EventFieldLocalizedName("OrionPlugin.Par4")]
    [EventFieldIsUsedInHttpApiAttribute]
    public int Par4;

    [EventFieldSaveableOrScenariesUsable(11, true, true)]
    [EventFieldLocalizedName("OrionPlugin.Mode")]
    [EventFieldIsUsedInHttpApiAttribute]
    public int Mode;

    [EventFieldSaveableOrScenariesUsable(12, true, true)]
    [EventFieldLocalizedName("OrionPlugin.ReaderIndex")]
    [EventFieldIsUsedInHttpApiAttribute]
    public int ReaderIndex;

    /// <summary>
    /// Parameters are positional integers of one type, so swapped arguments still compile.
    /// GenerateOrionEvent passes them in this order: zone, idcomp, par1 to par4, door, razd,
    /// hozorgan, hozguest, mode, reader.
    /// </summary>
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

    /// <summary>
    /// Builds a first line from the localized template with ID, adds a parenthesized name when one
    /// exists, then adds a second line of label:value pairs for the other twelve fields. An ID of 5
    /// with a known name, for example, gives the template text, the name in parentheses, a newline,
    /// then "Zone:…, IDComp:…, …".
    /// </summary>
    public override EventTextDescription GetDescription(IToStringConverter converter)
    {
      // Для хранения значения перечисления применяется атрибут EventEnumDescriptionForIntField
      EnumDescriptionWithIntValue enumDescription = EnumDescriptionUtils.GetEnumDescriptionFromIntValue(typeof(OrionEventIDs), ID, converter.GetLocalizationManager());

      string description = string.Format(UnifiedLog.EventDescriptions.OrionRecognizedDescription, ID);
      // An ID with an empty description shows only the number.
      if (enumDescription.Description != string.Empty)
      {
        // Formats the whole EnumDescriptionWithIntValue through its string conversion rather than
        // its Description property.
        description += string.Format(" ({0})", enumDescription);
      }
      description += System.Environment.NewLine;
      // Pairs appear in this fixed order, separated by ", ", with no trailing separator after
      // ReaderIndex.
      description += $"{Strings.OrionPlugin.Zone}:{Zone}, " +
                     $"{Strings.OrionPlugin.IDComp}:{IDComp}, " +
                     $"{Strings.OrionPlugin.Par1}:{Par1}, " +
                     $"{Strings.OrionPlugin.Par2}:{Par2}, " +
                     $"{Strings.OrionPlugin.Par3}:{Par3}, " +
                     $"{Strings.OrionPlugin.Par4}:{Par4}, " +
                     $"{Strings.OrionPlugin.DoorIndex}:{DoorIndex}, " +
                     $"{Strings.OrionPlugin.RazdIndex}:{RazdIndex}, " +
                     $"{Strings.OrionPlugin.HozOrgan}:{HozOrgan}, " +
                     $"{Strings.OrionPlugin.HozGuest}:{HozGuest}, " + 
                     $"{Strings.OrionPlugin.Mode}:{Mode}, " + 
                     $"{Strings.OrionPlugin.ReaderIndex}:{ReaderIndex}";
      return new EventTextDescription(description);
    }
  }
}
