/*
 * Holds tuning values for colour clustering: histogram bin counts, split, share and merge
 * thresholds, and feature switches, all given defaults in the constructor.
 */
using Gardalor.Analysis;

public class ColorClusterSettings
{	public int HueBins;
	public int ValueBins;
	public int ExtendedValueBins;
	public double SplitThreshold;
	public double MinShare;
	public bool EnableExtraSplit;
	public double MergeRatio;

	public bool IncludeGrayscale, EnableHueSplit, EnableMerging;
	public ColorClusterSettings()
    {
        HueBins = 20;
        ValueBins = 20;
        // Derived once from ValueBins when constructed: 20 + 2 = 22.
        ExtendedValueBins = ValueBins + 2;
        MinShare = 0.1;
        SplitThreshold = 0.5;
        EnableExtraSplit = false;
        MergeRatio = 0.9;
        IncludeGrayscale = false;
        EnableHueSplit = true;
        EnableMerging = true;

    }
}
