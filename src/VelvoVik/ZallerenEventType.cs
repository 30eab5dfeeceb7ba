/*
 * Gives names and Description keys to five door-related event type codes, each pinned to an
 * explicit number.
 */
using System.ComponentModel;
namespace VelvoVik
{
    internal enum ZallerenEventType
    {
        [Description("Plugins.Integration.Zalleren.EventTypes.DoorOpenedViaAction")]
        DoorOpenedViaAction = 28,
        [Description("Plugins.Integration.Zalleren.EventTypes.DoorOpened")]
        DoorOpened = 46,
        [Description("Plugins.Integration.Zalleren.EventTypes.DoorClosed")]
        DoorClosed = 47,
        /// <summary>
        /// This 61 is unrelated to WithNetworkInstruction = 61 in ZallerenEventSubType; the two
        /// enums are separate, so the same number means different things in each.
        /// </summary>
        [Description("Plugins.Integration.Zalleren.EventTypes.DoorNotOpened")]
        DoorNotOpened = 61,
        [Description("Plugins.Integration.Zalleren.EventTypes.DoorUnlocked")]
        DoorUnlocked = 140,
    }
}
