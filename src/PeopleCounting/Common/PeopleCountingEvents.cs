/*
 * Declares two sealed zone events that differ only in Guid, save key and localized texts. Each
 * carries a zone name and is saved, exposed in the HTTP API and filed under the analysers tree.
 * Each builds its text description by inserting the zone name into a localized message. Both name
 * the same event source Guid.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.Events;
using Gardalor.RealTimeFrameProviding;

namespace PeopleCounting.Common
{
  [Serializable]
  [Guid("2D2D7761-8001-40D5-924E-9868F57D8AE7")]
  [EventLocalizedName("Plugins.PeopleCounting.ZoneAlertEventName")]
  [EventSaveable(EventSaveMode.Saved, "PcZoneExceeded", EventGenerationFrequency.Instantaneous)]
  [EventIsUsedInHttpApiAttribute]
  [EventSource("3FD6A594-8795-44F9-B1E1-8D53112E518C")]
  [EventTreePath(new string[] { "EventTree.Analysers" })]
  [GardalorSerializable]
  public sealed class PeopleCountingZoneAlertEvent : RawEvent
  {
    // The field label comes from a key under Plugins.CrowdCounter, not Plugins.PeopleCounting; the
    // second event uses the same key.
    [EventFieldSaveableOrScenariesUsable(0)]
    [EventFieldLocalizedName("Plugins.CrowdCounter.ZoneNameParamName")]
    [EventFieldIsUsedInHttpApi]
    public string ZoneName;

    public PeopleCountingZoneAlertEvent(string zoneName)
    {
      ZoneName = zoneName;
    }

    public override EventTextDescription GetDescription(IToStringConverter converter)
    {
      // ZoneName is passed as argument 0 to the localized format string; a null name yields empty
      // text at that spot.
      var description = string.Format(Localization.Strings.Plugins.PeopleCounting.ZoneAlertMessage, ZoneName);
      return new EventTextDescription(description);
    }
  }

  [Serializable]
  [Guid("64BE3942-0611-401E-8BAC-177C3504969E")]
  [EventLocalizedName("Plugins.PeopleCounting.ZoneAlertPassedEventName")]
  [EventSaveable(EventSaveMode.Saved, "PcZoneExcessPassed", EventGenerationFrequency.Instantaneous)]
  [EventIsUsedInHttpApiAttribute]
  [EventSource("3FD6A594-8795-44F9-B1E1-8D53112E518C")]
  [EventTreePath(new string[] { "EventTree.Analysers" })]
  [GardalorSerializable]
  public sealed class PeopleCountingZoneAlertPassedEvent : RawEvent
  {
    [EventFieldSaveableOrScenariesUsable(0)]
    [EventFieldLocalizedName("Plugins.CrowdCounter.ZoneNameParamName")]
    [EventFieldIsUsedInHttpApi]
    public string ZoneName;

    public PeopleCountingZoneAlertPassedEvent(string zoneName)
    {
      ZoneName = zoneName;
    }

    public override EventTextDescription GetDescription(IToStringConverter converter)
    {
      var description = string.Format(Localization.Strings.Plugins.PeopleCounting.ZoneAlertPassedMessage, ZoneName);
      return new EventTextDescription(description);
    }
  }
}
