/*
 * Adapters and distance functions for the search structures. The two extractors unwrap an
 * AbstractIndex into either its ObjectIndex pattern or the whole MacroscopIndex, and report a
 * drawn flag alongside. The comparers measure the distance between such objects, integers, doubles
 * and double vectors, and each one exposes a SimilarValue. DrawableObjectComparer builds on
 * ObjectDistanceComparer and turns to the index's own comparison only within a band of fingerprint
 * distances.
 */
using System;
using System.Collections.Generic;
using Gardalor.Analysis.SearchStructures.SearchInterfaces;

public class ObjectExtractor : IIndexExtractor<ObjectIndex>
{
    public ObjectIndex GetSpecificObject(AbstractIndex abstractIndex, out bool isDrawn)
    {
        isDrawn = false;
        // A null argument casts to null and is then rejected by the check below, while an argument
        // of another type makes the cast throw.
        var index = (MacroscopIndex)abstractIndex;
        if (ReferenceEquals(index, null) || index.Pattern == null) return null;
        // isDrawn takes the pattern's IsFlagged value and stays false on each null path.
        isDrawn = index.Pattern.IsFlagged;
        return index.Pattern;
    }
}

public class DrawnObjectExtractor : IIndexExtractor<MacroscopIndex>
{
    public MacroscopIndex GetSpecificObject(AbstractIndex abstractIndex, out bool isDrawn)
    {
        isDrawn = false;
        var index = (MacroscopIndex)abstractIndex;
        // VideoIndex is required as well, because the drawn flag is read from it and the whole
        // index is returned instead of only its pattern.
        if (ReferenceEquals(index, null) || index.Pattern == null || ReferenceEquals(index.VideoIndex, null)) return null;
        isDrawn = index.VideoIndex.IsDrawn;
        return index;
    }
}

public class ObjectDistanceComparer : IObjectComparer<ObjectIndex>
{
    public double SimilarValue { get { return Constants.MostDistance; } }

    public double GetDistance(ObjectIndex comparedObject, ObjectIndex patternObject)
    {
        return comparedObject.ComputeDistance(patternObject, _comparator, default(ComparisonOptions));
    }

    private readonly FeatureVectors _comparator = new FeatureVectors();
}

public class DrawableObjectComparer : IObjectComparer<MacroscopIndex>
{
    public double SimilarValue { get { return _mostDistance; } }

    public double GetDistance(MacroscopIndex comparedObject, MacroscopIndex patternObject)
    {
        var comparedFprint = comparedObject.Pattern;
        var patternFprint = patternObject.Pattern;
        var fingerDistance = _fingerComparer.GetDistance(comparedFprint, patternFprint);
        // The fingerprint distance is final when it is above MostDistance * DistanceCoefficient or
        // below MostDistance. Only values between the two, inclusive, go on to the index
        // comparison.
        if (fingerDistance > MostSimilarFprintFace || fingerDistance < _mostDistance)
            return fingerDistance;
        var faceDistance = comparedObject.CompareIndexes(patternObject);
        // A face distance above the threshold is dropped in favour of the fingerprint distance, so
        // the face result wins only when it is at most the threshold.
        if (faceDistance > MostSimilarFprintFace)
            return fingerDistance;
        return faceDistance;
    }

    private static readonly double _mostDistance = Constants.MostDistance;
    private static readonly double MostSimilarFprintFace = Constants.MostDistance * Constants.DistanceCoefficient;
    private readonly ObjectDistanceComparer _fingerComparer = new ObjectDistanceComparer();
}

public class IntDistanceComparer : IObjectComparer<int>
{
    public double SimilarValue { get { return 10; } }

    public double GetDistance(int object1, int object2)
    {
        return Math.Abs(object1 - object2);
    }
}

public class DoubleDistanceComparer : IObjectComparer<double>
{
    public double SimilarValue { get { return Constants.MostDistance; } }
    public double GetDistance(double object1, double object2)
    {
        return Math.Abs(object1 - object2);
    }
}

public class VectorDistanceComparer : IObjectComparer<List<double>>
{
    public double SimilarValue { get { return Constants.MostDistance; } }
    public double GetDistance(List<double> vector1, List<double> vector2)
    {
        // Null vectors or vectors of different lengths give double.MaxValue, and two empty lists
        // give 0.
        if (vector1 == null || vector2 == null || vector1.Count != vector2.Count)
            return double.MaxValue;
        double abs = 0;
        // Euclidean distance: for (0, 0) and (3, 4) the squared differences sum to 25, so the
        // result is 5.
        for (int i = 0; i < vector1.Count; ++i)
        {
            var val = vector1[i] - vector2[i];
            val *= val;
            abs += val;
        }
        return Math.Sqrt(abs);
    }
}
