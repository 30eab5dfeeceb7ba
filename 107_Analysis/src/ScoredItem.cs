using Gardalor;

// ReSharper disable once CheckNamespace
public struct ScoredItem
{
    /// <summary>
    /// Pairs a tracked object with the score it was given.
    /// </summary>
    public LayerStack Item;
    public double Score;
}
