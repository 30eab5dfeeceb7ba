/*
 * Holds clustering tuning values as public fields, with defaults set in the parameterless
 * constructor; nothing here checks their ranges or reads them.
 */
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

public class ClusterSettings
{
    public ClusterSettings()
    {
        HueWindowSize = 20;
        ValueWindowSize = 20;
        // Derived once at construction (22 by default), so a later change to ValueWindowSize does
        // not update it.
        ValueWindowLimit = ValueWindowSize + 2;
        MinChannelLevel = 0.1;
        DecayRatio = 0.5;
        EnableHueSplit = false;
        MergeThreshold = 0.9;
        UseExtendedMerge = false;
        UseColorMerge = true;
        SplitByValue = true;
    }

    public int HueWindowSize;

    public int ValueWindowSize;

    public int ValueWindowLimit;

    public double DecayRatio;

    public double MinChannelLevel;

    public bool EnableHueSplit;

    public double MergeThreshold;

    public bool UseExtendedMerge;

    public bool UseColorMerge;

    public bool SplitByValue;
}
