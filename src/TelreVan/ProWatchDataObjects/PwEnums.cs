/*
 * Defines integer codes for card statuses, transaction results and event source categories, with
 * Description attributes holding text keys. Every member's number is set explicitly. Those numbers
 * must match values arriving in data such as the subscribe status, so renumbering a member changes
 * how incoming values map.
 */
using System.ComponentModel;

namespace TelreVan.ProWatchDataObjects
{
    internal enum PwCardStatus
    {
        /// <summary>
        /// Active through CustomCardStatus run in order from 0 to 9, and each carries a Description
        /// key.
        /// </summary>
        [Description("Plugins.Integration.HoneywellProWatch.Events.CardStatuses.Active")]
        Active = 0,
        [Description("Plugins.Integration.HoneywellProWatch.Events.CardStatuses.Disabled")]
        Disabled = 1,
        [Description("Plugins.Integration.HoneywellProWatch.Events.CardStatuses.Lost")]
        Lost = 2,
        [Description("Plugins.Integration.HoneywellProWatch.Events.CardStatuses.Stolen")]
        Stolen = 3,
        [Description("Plugins.Integration.HoneywellProWatch.Events.CardStatuses.Terminated")]
        Terminated = 4,
        [Description("Plugins.Integration.HoneywellProWatch.Events.CardStatuses.Unaccounted")]
        Unaccounted = 5,
        [Description("Plugins.Integration.HoneywellProWatch.Events.CardStatuses.Void")]
        Void = 6,
        [Description("Plugins.Integration.HoneywellProWatch.Events.CardStatuses.Expired")]
        Expired = 7,
        [Description("Plugins.Integration.HoneywellProWatch.Events.CardStatuses.AutoDisable")]
        AutoDisable = 8,
        [Description("Plugins.Integration.HoneywellProWatch.Events.CardStatuses.CustomCardStatus")]
        CustomCardStatus = 9,
        /// <summary>
        /// None has no Description attribute. Its value lies far outside 0 to 9, so it does not
        /// collide with the listed statuses.
        /// </summary>
        None = 753
    }

    /// <summary>
    /// HubEventClient treats any value other than Success as a refused subscribe, including Fail or
    /// an unlisted number.
    /// </summary>
    internal enum PwTransStatus
    {
        Success = 0,
        Fail = 1,
    }

    /// <summary>
    /// The values are sparse: numbers such as 2, 6, 7 and 12 to 17 have no member. Casting one of
    /// them yields an unnamed value that matches no case. None is 0 and carries no Description.
    /// </summary>
    internal enum PwCategory
    {
        None = 0,
        [Description("Plugins.Integration.HoneywellProWatch.Events.Sources.System")]
        System = 1,
        [Description("Plugins.Integration.HoneywellProWatch.Events.Sources.Channel")]
        Channel = 3,
        [Description("Plugins.Integration.HoneywellProWatch.Events.Sources.Panel")]
        Panel = 4,
        [Description("Plugins.Integration.HoneywellProWatch.Events.Sources.Subpanel")]
        Subpanel = 5,
        [Description("Plugins.Integration.HoneywellProWatch.Events.Sources.Reader")]
        Reader = 8,
        [Description("Plugins.Integration.HoneywellProWatch.Events.Sources.InputPoint")]
        InputPoint = 9,
        [Description("Plugins.Integration.HoneywellProWatch.Events.Sources.OutputPoint")]
        OutputPoint = 10,
        [Description("Plugins.Integration.HoneywellProWatch.Events.Sources.AlarmTypes")]
        AlarmTypes = 11,
        [Description("Plugins.Integration.HoneywellProWatch.Events.Sources.Workstations")]
        Workstations = 18,
        [Description("Plugins.Integration.HoneywellProWatch.Events.Sources.GalaxyZone")]
        GalaxyZone = 134,
        [Description("Plugins.Integration.HoneywellProWatch.Events.Sources.IntrusionZoneList")]
        IntrusionZoneList = 135,
        [Description("Plugins.Integration.HoneywellProWatch.Events.Sources.IntrusionGroup")]
        IntrusionGroup = 136,
        [Description("Plugins.Integration.HoneywellProWatch.Events.Sources.Portal")]
        Portal = 137,
        [Description("Plugins.Integration.HoneywellProWatch.Events.Sources.RemoteIO")]
        RemoteIO = 146,
        [Description("Plugins.Integration.HoneywellProWatch.Events.Sources.Keypad")]
        Keypad = 148,
    }
}
