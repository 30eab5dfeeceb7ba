/*
 * Codes tracking-metadata event kinds as 1 to 12: presence in a field, entering and leaving it,
 * line crossing, loitering, route following, condition change, similarity search, occupancy, idle
 * or removed objects, and crowds. Every member except None carries a localization key in its
 * Description, and each key ends with the member's own name.
 */
using Basic.Device.Analysts.Core;



using System.Runtime.CompilerServices;


using System.Runtime.Versioning;

using System.ComponentModel;

namespace Basic.Device.Analysts.TrackingMetadata
{
  public enum TrackingEventType
  {
    None = 0,
    /// <summary>
    /// Values are sequential rather than flags, so one value names exactly one event kind, and a
    /// new member would take 13.
    /// </summary>
    [Description("Plugins.Cameras.Analysts.TrackingEventType.ObjectInField")]
    ObjectInField = 1,
    [Description("Plugins.Cameras.Analysts.TrackingEventType.CrossingLine")]
    CrossingLine = 2,
    [Description("Plugins.Cameras.Analysts.TrackingEventType.Loitering")]
    Loitering = 3,
    [Description("Plugins.Cameras.Analysts.TrackingEventType.ConditionChange")]
    ConditionChange = 4,
    [Description("Plugins.Cameras.Analysts.TrackingEventType.FollowingRoute")]
    FollowingRoute = 5,
    [Description("Plugins.Cameras.Analysts.TrackingEventType.EnteringField")]
    EnteringField = 6,
    [Description("Plugins.Cameras.Analysts.TrackingEventType.LeavingField")]
    LeavingField = 7,
    [Description("Plugins.Cameras.Analysts.TrackingEventType.SimilaritySearch")]
    SimilaritySearch = 8,
    [Description("Plugins.Cameras.Analysts.TrackingEventType.Occupancy")]
    Occupancy = 9,
    [Description("Plugins.Cameras.Analysts.TrackingEventType.IdleObject")]
    IdleObject = 10,
    [Description("Plugins.Cameras.Analysts.TrackingEventType.RemovedObject")]
    RemovedObject = 11,
    [Description("Plugins.Cameras.Analysts.TrackingEventType.CrowdDetection")]
    CrowdDetection = 12
  }
}
