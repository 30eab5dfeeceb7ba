/*
 * Gives names and Description keys to four event sub-type codes; the numbers are explicit and not
 * consecutive, so each must keep its exact value.
 */
using System.ComponentModel;
namespace VelvoVik
{
    internal enum ZallerenEventSubType
    {
        [Description("Plugins.Integration.Zalleren.EventSubTypes.Opened")]
        Opened = 35,
        [Description("Plugins.Integration.Zalleren.EventSubTypes.Closed")]
        Closed = 36,
        [Description("Plugins.Integration.Zalleren.EventSubTypes.WithNetworkInstruction")]
        WithNetworkInstruction = 61,
        [Description("Plugins.Integration.Zalleren.EventSubTypes.WithDoorEntrySystem")]
        WithDoorEntrySystem = 64,
    }
}
