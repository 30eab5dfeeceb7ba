/*
 * Pairs a classifier cascade region with its numeric score.
 */
using Gardalor.Analysis.ObjectIndexing;

public struct ScoredRegion
{
    public ClassifierCascade Region;

    public double Score;
}
