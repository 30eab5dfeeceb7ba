/*
 * Declares the enumerations shared by the abandoned-object code: object tracking states,
 * background update methods, scene quality, detection sensitivity and performance mode. Members
 * take implicit values from 0 in declaration order. Inserting a member therefore shifts the values
 * of the members after it, including SceneQuality values that were already serialized.
 */
namespace AbandonedObject.Common
{
    using System;
    using System.ComponentModel;

    using Guid = System.Guid;

    public enum AbandonedObjectState
    {
        /// <summary>
        /// Deleting is the first member, so it is the default value, and an unset field of this
        /// type reads as Deleting.
        /// </summary>
        Deleting,
        Checking,
        Warning,
        Alert,
        // A warning the viewer dismissed (100's visualiser): its later alert is not shown again.
        Untracked
    }

    public enum BackgroundUpdateMethod
    {
        Dependent,
        Independent
    }

    [Serializable]
    [GardalorSerializable]
    public enum SceneQuality
    {
        /// <summary>
        /// Each Description holds a dotted key string rather than display text.
        /// </summary>
        [Description("Plugins.AbandonedObject.SceneQualityLow")]
        Low, 

        [Description("Plugins.AbandonedObject.SceneQualityMedium")]
        Medium, 

        [Description("Plugins.AbandonedObject.SceneQualityHigh")]
        High, 
        
        [Description("Plugins.AbandonedObject.SceneQualityOriginal")]
        Original
    }

    public enum DetectionSensitivity
    {
        [Description("Plugins.AbandonedObject.SensitivityMin")]
        Minimum, 

        [Description("Plugins.AbandonedObject.SensitivityLow")]
        Low, 

        [Description("Plugins.AbandonedObject.SensitivityMedium")]
        Medium, 

        [Description("Plugins.AbandonedObject.SensitivityHigh")]
        High, 

        [Description("Plugins.AbandonedObject.SensitivityMax")]
        Maximum
    }
    public enum PerfMode
    {
        [Description("Plugins.AbandonedObject.PerfModeHiRel")]
        HighReliability, 

        [Description("Plugins.AbandonedObject.PerfModeHiPerf")]
        HighPerformance
    }
}
