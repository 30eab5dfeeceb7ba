/*
 * Lists the emptiness thresholds 20, 40, 60 and 80, which ZoneSettingsConverter maps to those
 * percents; each Description holds a text key.
 */
using System.ComponentModel;

namespace ShelfFullness.Common
{
    public enum Threshold
    {
        [Description("Plugins.ShelfFullness.Threshold20")]
        Threshold20,
        [Description("Plugins.ShelfFullness.Threshold40")]
        Threshold40,
        [Description("Plugins.ShelfFullness.Threshold60")]
        Threshold60,
        [Description("Plugins.ShelfFullness.Threshold80")]
        Threshold80
    }
}
