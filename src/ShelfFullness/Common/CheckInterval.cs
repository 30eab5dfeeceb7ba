/*
 * Lists the zone check intervals from 5 to 60 seconds, each with a Description text key; members
 * take the implicit values 0 to 4, so reordering them changes their numbers.
 */
using System.ComponentModel;

namespace ShelfFullness.Common
{
    public enum CheckInterval
    {
        [Description("Plugins.ShelfFullness.CheckInterval5Sec")]
        CheckInterval5Sec,
        [Description("Plugins.ShelfFullness.CheckInterval10Sec")]
        CheckInterval10Sec,
        [Description("Plugins.ShelfFullness.CheckInterval15Sec")]
        CheckInterval15Sec,
        [Description("Plugins.ShelfFullness.CheckInterval30Sec")]
        CheckInterval30Sec,
        [Description("Plugins.ShelfFullness.CheckInterval60Sec")]
        CheckInterval60Sec
    }
}
