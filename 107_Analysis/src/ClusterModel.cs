/*
 * Holds cluster centroids and weights as arrays, together with a dimension and a count.
 */
using Gardalor;
using Gardalor.Analysis;

public struct ClusterModel
{
    public double[] Centroids;
    public double[] Weights;
    public int Dimension;
    public int Count;
}

// ReSharper restore once CheckNamespace
