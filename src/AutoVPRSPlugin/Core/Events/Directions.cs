/*
 * Travel directions as signed values: In is 1, Out is -1 and Unknown is 0, each with a
 * localization key.
 */
using System.ComponentModel;

namespace AutoVPRSPlugin.Core.Events
{
    public enum Directions
    {
        [Description("AutoVPRSPlugin.Enums.In")]
        In = 1,

        [Description("AutoVPRSPlugin.Enums.Out")]
        Out = -1,

        [Description("AutoVPRSPlugin.Enums.Unknown")]
        Unknown = 0,
    }
}
