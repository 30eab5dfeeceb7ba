/*
 * Five detection quality levels in ascending order, from Minimum (0) to Maximum (4). Each
 * Description holds a resource key for its display text.
 */
using System.ComponentModel;

namespace PlateRecognition.Client.Common
{
    public enum DetectionQuality
    {
        [Description("AutoVPRSPlugin.WindowPluginSettings.QualityMin")]
        Minimum,
        [Description("AutoVPRSPlugin.WindowPluginSettings.QualityLow")]
        Low,
        [Description("AutoVPRSPlugin.WindowPluginSettings.QualityMedium")]
        Medium,
        [Description("AutoVPRSPlugin.WindowPluginSettings.QualityHigh")]
        High,
        [Description("AutoVPRSPlugin.WindowPluginSettings.QualityMax")]
        Maximum
    }
}
