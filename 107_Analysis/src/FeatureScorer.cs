/*
 * Abstract base for scorers; each subclass computes an integer score.
 */
using Gardalor.Analysis;

public abstract class FeatureScorer

{
    protected FeatureScorer()
    {
    }

    public abstract int Score();
}
