/*
 * Result enums for each safety check, with explicit values where 0 is Undefined, so an unset field
 * means no result yet. ViolationType carries the localization keys shown in alert descriptions.
 */
using System;
using System.ComponentModel;
using CommonTools.Algorithms.Tracking;

namespace HardHatDetection.Common
{
    [Serializable]
    [GardalorSerializable]
    public enum ClothesColorResultType
    {
        Undefined = 0,
        MatchColor = 1,
        NoMatchColor = 2
    }

    [Serializable]
    [GardalorSerializable]
    public enum HeadDetectionResultType
    {
        Undefined = 0,
        HumanNoHead = 1,
        HumanWrongHead = 2,
        HumanInHardHat = 3,
        HumanWithoutHardHat = 4
    }

    [Serializable]
    [GardalorSerializable]
    public enum SafetyVestResultType
    {
        Undefined = 0,
        WithVest = 1,
        WithoutVest = 2
    }

    /// <summary>
    /// The implicit values 0, 1 and 2 are saved as ints in alert events, so reordering the members
    /// changes what stored events mean.
    /// </summary>
    public enum ViolationType
    {
        [Description("Plugins.HardHatDetection.NoHardhat")]
        NoHardHat,
        [Description("Plugins.HardHatDetection.NoSafetyVest")]
        NoSafetyVest,
        [Description("Plugins.HardHatDetection.WorkwearMissing")]
        UniformColorMismatch
    }
}
