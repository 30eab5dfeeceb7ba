/*
 * Gives four event levels the codes 1 to 4, from Information up to Alarm, and tags each with a
 * dotted key string in its Description attribute.
 */
using System.ComponentModel;

namespace VelvoVik
{
    internal enum ServerEventType
    {
        [Description("Plugins.Integration.Zalleren.EventTypeCodes.Information")]
        Information = 1,
        [Description("Plugins.Integration.Zalleren.EventTypeCodes.Warning")]
        Warning = 2,
        [Description("Plugins.Integration.Zalleren.EventTypeCodes.Error")]
        Error = 3,
        [Description("Plugins.Integration.Zalleren.EventTypeCodes.Alarm")]
        Alarm = 4,
    }
}
