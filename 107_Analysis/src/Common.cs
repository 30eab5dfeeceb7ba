/*
 * Geometry and scoring helpers for linking one motion track to the next. Axes are numbered 0 to 3
 * counter-clockwise from +X, and movement between two points is snapped to a horizontal, vertical
 * or diagonal unit vector. ComputeTrackAffinity scores alignment through ComputeAxisDirection,
 * ClassifyPairRelation and LerpValue. It merges that score with a Gaussian time weight by a
 * probabilistic OR. ComputeTrackSimilarity separately multiplies an appearance match by a
 * direction-agreement factor.
 */
using System;
using System.Windows;

public static class DirectionMath
{
    private static double Square(double a)
    {
        return a * a;
    }

    // Получает единичный вектор оси координат по её номеру.
    public static Vector GetAxisVector(int number)
    {
        // Any number outside 0 to 3 falls through to the throw below.
        switch (number)
        {
            case 0:
                return new Vector(1, 0);
            case 1:
                return new Vector(0, 1);
            case 2:
                return new Vector(-1, 0);
            case 3:
                return new Vector(0, -1);
        }

        throw new Exception("Неверный номер координатной оси" + number);
    }

    // Определяет координатную четверть, которой принадлежит вектор.
    // Первая четверть соответствует диапозону углов от 0 до 90 градусов.
    // Вторая четверть - от 90 до 180.
    // Третья четверть - от 180 до -90.
    // Четвертая четверть - от -90 до 0.
    public static int GetQuadrant(Vector a)
    {
        // Each quadrant owns the axis at its start. (2,0) gives 0, (0,2) gives 1, (-2,0) gives 2,
        // (0,-2) gives 3, and the zero vector falls through to 3.
        if (a.X > 0 && a.Y >= 0)
            return 0;
        if (a.X <= 0 && a.Y > 0)
            return 1;
        if (a.X < 0 && a.Y <= 0)
            return 2;
        return 3;
    }

    // Определяет номер оси координат, совпадающей с направлением вектора.
    public static int DetermineAxis(Vector a)
    {
        int quater = GetQuadrant(a);
        // Within a quadrant the larger component decides: (3,1) gives 0, (1,3) gives 1, (-3,-1)
        // gives 2, (3,-1) gives 0. Exact diagonals go to the next axis counter-clockwise, so (1,1)
        // gives 1, and the zero vector reaches case 3 and gives 0.
        switch (quater)
        {
            case 0:
                if (a.X > a.Y) return 0; else return 1;
            case 1:
                if (a.Y > Math.Abs(a.X)) return 1; else return 2;
            case 2:
                if (a.X < a.Y) return 2; else return 3;
            case 3:
                if (Math.Abs(a.Y) > a.X) return 3; else return 0;
        }

        throw new Exception("Неверный номер координатной четверти " + quater);
    }

    public static float ComputeTimeWeight(TimeSpan t, TimeSpan detectionTime, TimeSpan confidenceTime)
    {
        double ms = t.TotalMilliseconds;
        double mu = detectionTime.TotalMilliseconds;
        double sigma = confidenceTime.TotalMilliseconds;
        // This is an unnormalized Gaussian of the gap, equal to 1 when the gap equals
        // detectionTime, with confidenceTime as the spread. With a 1000 ms centre and 500 ms
        // spread, a 1500 ms gap gives exp(-0.5), about 0.61.
        return (float)Math.Exp(-0.5 * Square(ms - mu) / Square(sigma));
    }

    public static float ComputeAlignmentScore(Vector a, Vector b, float min)
    {
        // For unit vectors with min 0.2, parallel gives 0.6, perpendicular 0.2 and opposite -0.2,
        // so the result is not confined to the range from min to 1.
        return (float)(min + 0.5 * (1 - min) * Vector.Multiply(a, b));
    }

    public static Vector ComputeAxisDirection(Point a, Point b)
    {
        // Normalizing a zero difference gives NaN components. The point-based
        // ComputeAlignmentScore returns early when the points coincide.
        Vector unitVector = b - a;
        unitVector.Normalize();

        // Предыдущий расчёт определяет направление перемещения объекта в локальной
        // координатной четверти. Далее по величине координат векторов
        // определяется ориентированная координатная ось.
        if (Math.Abs(unitVector.X) < ModelConstants.DefaultWeight)
        {
            // X is tested first, so a vector with both components under the threshold becomes
            // vertical.
            unitVector = new Vector(0, unitVector.Y);
        }
        else if (Math.Abs(unitVector.Y) < ModelConstants.DefaultWeight)
        {
            unitVector = new Vector(unitVector.X, 0);
        }
        else
        {
            // With both components significant only their signs remain: (0.8, -0.6) becomes (1,
            // -1), which the final Normalize turns into about (0.707, -0.707).
            unitVector = new Vector(Math.Sign(unitVector.X), Math.Sign(unitVector.Y));
        }
        unitVector.Normalize();
        return unitVector;
    }

    public static bool IsDiagonal(Vector a)
    {
        // True for diagonals of either sign, e.g. (0.707, 0.707) and (0.707, -0.707).
        return Math.Abs(Math.Abs(a.X) - Math.Abs(a.Y)) < 0.01;
    }

    public static bool IsNearUnit(double a)
    {
        // Passes for both +1 and -1, so the collinear flag covers parallel and anti-parallel
        // pairs, and isOpposite tells them apart.
        return Math.Abs(1 - Math.Abs(a)) < 0.01;
    }

    public static bool IsNearZero(double a)
    {
        return Math.Abs(a) < 0.01;
    }

    public static bool IsNegative(double a)
    {
        return a < 0;
    }

    public static float LerpValue(float left1, float right1, float _in, float left2, float right2)
    {
        float leftDelta = right1 - left1, rightDelta = right2 - left2;
        // Maps linearly from [left1, right1] onto [left2, right2] without clamping; equal left1
        // and right1 divide by zero.
        return left2 + (_in - left1) / leftDelta * rightDelta;
    }

    public static float ComputeAlignmentScore(Point start, Point end, Vector first, Vector second, float min)
    {
        // Coinciding points give no axis to compare against, so the lowest score is returned
        // directly.
        if (start == end)
        {
            return min;
        }
        Vector axis = ComputeAxisDirection(start, end);
        return ComputeAlignmentScore(first, second, axis, min);
    }

    /// <summary>
    /// Ranks two directions against the movement axis with a code from 1 to 5, and the caller
    /// inverts it, so smaller codes score higher. The 0.01 tolerances test dot products directly,
    /// so they act as angle tests only for unit-length vectors.
    /// </summary>
    public static int ClassifyPairRelation(Vector first, Vector second, Vector axis)
    {
        double firstSecond = Vector.Multiply(first, second);
        double firstAxis = Vector.Multiply(first, axis);
        double secondAxis = Vector.Multiply(second, axis);
        bool isCollinear = IsNearUnit(firstSecond);
        bool isOpposite = IsNegative(firstSecond);
        bool isOrthogonal = IsNearZero(firstSecond);
        bool firstAgainstAxis = IsNegative(firstAxis);
        bool secondAgainstAxis = IsNegative(secondAxis);

        // On a diagonal axis the codes range from 2 to 5; code 1 is reachable only on horizontal
        // or vertical axes.
        if (IsDiagonal(axis))
        {
            if (firstAgainstAxis)
            {
                if (isCollinear && isOpposite) return 3;
                if (isCollinear && !isOpposite) return 5;
                return 4;
            }
            if (isOrthogonal && !secondAgainstAxis) return 2;
            if (isOrthogonal && secondAgainstAxis) return 4;
            return 3;
        }

        // A first vector perpendicular to the axis is judged only against the second:
        // anti-parallel gives 3, parallel 5, anything else 4.
        if (IsNearZero(firstAxis))
        {
            if (isCollinear)
            {
                if (isOpposite) return 3;
                return 5;
            }
            return 4;
        }

        if (isOrthogonal) return 4;
        // Code 1 needs both vectors on the axis side and a non-orthogonal pair. First (1,0) and
        // second (1,0) on axis (1,0) give 1, while second (-1,0) gives 5.
        if (!firstAgainstAxis && !secondAgainstAxis) return 1;
        return 5;
    }

    public static float ComputeAlignmentScore(Vector first, Vector second, Vector axis, float min)
    {
        float score = 1f / ClassifyPairRelation(first, second, axis);
        // Codes 1 to 5 become 1, 0.5, 0.33, 0.25 and 0.2, and the lerp maps 0.2 to min and 1 to 1.
        // With min 0.4, code 2 scores 0.4 + 0.375 * 0.6 = 0.625.
        score = LerpValue(0.2f, 1f, score, min, 1f);
        return score;
    }

    public static float CombineProbabilities(float a, float b)
    {
        // Probabilistic OR of two independent chances: 0.5 and 0.4 give 0.7.
        return a + b - a * b;
    }

    public static float CombineWeightedProbabilities(float a, float b, float weightA, float weightB)
    {
        // With both weights equal to 1 this equals CombineProbabilities.
        return weightA * a + weightB * b - weightA * weightB * a * b;
    }

    public static double ComputeTrackSimilarity(MotionTrack first, MotionTrack second)
    {
        double similarity = 0;
        FeatureVectors features = new FeatureVectors();
        MacroscopIndex firstIndex = (MacroscopIndex)first.TargetIndex;
        MacroscopIndex secondIndex = (MacroscopIndex)second.TargetIndex;
        // A track without an index or pattern cannot be compared and scores 0.
        if (firstIndex == null || secondIndex == null || firstIndex.Pattern == null || secondIndex.Pattern == null)
        {
            return 0;
        }

        // This is the appearance gate: a distance under the threshold sets 0.9, otherwise
        // similarity stays 0 and no direction factor can raise it. The features object is only
        // passed through to ComputeDistance.
        if (firstIndex.Pattern.ComputeDistance(secondIndex.Pattern, features, default(ComparisonOptions)) < Constants.PatternSimilarityThreshold)
        {
            similarity = 0.9;
        }

        // Scales the 0.9: the same direction type keeps 0.9, adjacent gives 0.45, opposite 0.18,
        // and any other pairing gives 0. Adjacency is tested before opposition.
        if (first.EndDirection.Type == second.StartDirection.Type)
        {
            similarity *= 1;
        }
        else if (PlanDirection.AreAdjacentDirections(first.EndDirection.Type, second.StartDirection.Type))
        {
            similarity *= 0.5;
        }
        else if (PlanDirection.AreOppositeDirections(first.EndDirection.Type, second.StartDirection.Type))
        {
            similarity *= 0.2;
        }
        else
        {
            similarity = 0;
        }
        return similarity;
    }

    public static float ComputeTrackAffinity(MotionTrack first, MotionTrack second, TimeSpan detectionTime, TimeSpan confidenceTime)
    {
        // The gap runs from the first track's end to the second's start, so overlapping tracks get
        // a negative gap weighted by the same Gaussian.
        float timeWeight = ComputeTimeWeight(second.StartTime - first.EndTime, detectionTime, confidenceTime);
        float alignment = ComputeAlignmentScore(first.EndPoint, second.StartPoint, first.EndDirection.Direction, second.StartDirection.Direction, ModelConstants.MinAlignmentScore);
        // Either good timing or good alignment lifts the result: time 0.6 and alignment 0.5
        // combine to 0.8.
        return CombineProbabilities(timeWeight, alignment);
    }
}

public class RatioCalculator
{
    public static double ComputeRatio(double a, double b, double c, double d)
    {
        // If d + a is zero the double division yields infinity or NaN instead of throwing. For
        // example, a=1, b=3, c=2, d=1 gives 2 * 2 / 2 = 2.
        return (b - a) * c / (d + a);
    }
}
