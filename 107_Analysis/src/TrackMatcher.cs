/*
 * Decides whether a candidate frame continues a tracked path. Matches extrapolates the path's last
 * frames to the candidate's time with ComputeWeightedBounds. It then checks the candidate's edges
 * against a tolerance that grows with the elapsed time, and compares colour data through
 * ColorMassDifference. A strong colour match accepts at once; otherwise a looser edge check and a
 * size-ratio check must both pass. prob stays 0 when the time limit or the first edge check
 * rejects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;


public static class TrackMatcher
{

    private const int PredictionFrameCount = 3; // Количество скелетов, используемых при предсказании

    private const float StrongHeightScale = 0.25f; // сильное приближение HS с HMS
    private const float StrongWidthScale = 0.14f; // сильное приближение WD с WMD
    private const float WeakHeightScale = 0.125f; // слабое приближение HS с HMS
    private const float WeakWidthScale = 0.07f; // слабое приближение WD с WMD
    /// <summary>
    /// At the 10000 ms limit this gives a horizontal offset of 12.5, and HeightGrowthPerMs gives a
    /// vertical offset of 6, before both are scaled by p.
    /// </summary>
    private const float WidthGrowthPerMs = 0.00125f; // модификатор размера RSWD в зависимости от протяженности графа (из расчета на 10 сек)
    private const float HeightGrowthPerMs = 0.0006f; // модификатор размера RSHD в зависимости от протяженности графа (из расчета на 10 сек)

    public static bool Matches(Frame pred, List<Frame> cur_path, bool yolo, out double prob)
    {
        // cur_path must not be empty; Last throws on an empty list.
        Frame Prev = cur_path.Last();
        prob = 0d;

        RectangleF PrevRect = Prev.ObjectFrame;

        RectangleF PredRect = pred.ObjectFrame;
        RectangleF PredRectMean;
        float TimeInterval;
        ComputeWeightedBounds(cur_path, pred.TimeStamp, out PredRectMean, out TimeInterval);

        float TimeDelta = (float)(pred.TimeStamp - Prev.TimeStamp).TotalMilliseconds;
        // p scales the offset by how the gap compares with the span of frames used for
        // extrapolation. An equal gap and span give 0.5, and a gap of 0 gives 0, which shrinks
        // every tolerance to 0.
        float p = TimeDelta / (TimeDelta + TimeInterval);


        /// границы скелетов
        if (TimeDelta > 10000f)
        {
            return false;
        }

        float mod = WidthGrowthPerMs * TimeDelta;
        float mod_h = HeightGrowthPerMs * TimeDelta;
        // Both rectangles are the extrapolated one moved, not resized: RSHD moves by +mod·p and
        // RSWD by −mod·p, so each edge range below spans ±mod·p around the extrapolated edge.
        float n_PredRL = +mod * p + PredRectMean.Left;
        float n_PredRR = +mod * p + PredRectMean.Right;
        float n_PredRT = +mod_h * p + PredRectMean.Top;
        float n_PredRB = +mod_h * p + PredRectMean.Bottom;
        float n_PredRL2 = -mod * p + PredRectMean.Left;
        float n_PredRR2 = -mod * p + PredRectMean.Right;
        float n_PredRT2 = -mod_h * p + PredRectMean.Top;
        float n_PredRB2 = -mod_h * p + PredRectMean.Bottom;

        RectangleF RSHD = new RectangleF(n_PredRL, n_PredRT, n_PredRR - n_PredRL, n_PredRB - n_PredRT);
        RectangleF RSWD = new RectangleF(n_PredRL2, n_PredRT2, n_PredRR2 - n_PredRL2, n_PredRB2 - n_PredRT2); 

        // Each edge must lie within ±offset·(1 + 2·scale). The first scale applies to left and
        // right, the second to top and bottom. Example: a 2000 ms gap and 2000 ms span give p 0.5,
        // a horizontal offset of 1.25 and a strong tolerance of 1.25 × 1.5 = 1.875.
        bool prefIn = IsInsideBounds(RSWD, RSHD, PredRect, StrongHeightScale, StrongWidthScale);
        if (!prefIn)
        {
            return false;
        }
        
        /// Проверка цветовых масс
        int Count = 0, NCount = 0;
        double mean = 0d;

        CandidateHolder pred_info = pred.FrameInfo as CandidateHolder;

        for (int i = 0; i < cur_path.Count; ++i)
        {
            CandidateHolder r1_info = cur_path[i].FrameInfo as CandidateHolder;

            if (r1_info != null && pred_info != null && r1_info.IndexatorStreamId != null && pred_info.IndexatorStreamId != null)
            {
                double v = ColorMassDifference(r1_info, pred_info);
                mean += v;
                if (v < Defaults.Search.MaxDifference)
                {
                    ++Count;
                }
                // Counts only frames with color data on both sides.
                ++NCount;
            }
        }

        // Without color data the probability is 0, so the bounds and size checks decide.
        mean = NCount > 0 ? mean / NCount : double.PositiveInfinity;
        // Logistic curve centred on a mean of 0.15, where it gives 0.5. It exceeds 0.99 only when
        // the mean is below about 0.058; a mean of 0.05 gives about 0.993.
        double PredictionProbability = 1.0 / (1.0 + Math.Exp(50 * (mean - 0.15)));
        prob = PredictionProbability;

        if (PredictionProbability > 0.99)
        {
            return true;
        }

        // Same edge test with half the strong scales, so the tolerance is tighter.
        if (!IsInsideBounds(RSWD, RSHD, PredRect, WeakHeightScale, WeakWidthScale))
        {
            return false;
        }
        if (!(AreaDifference(PrevRect, PredRect) < Defaults.Search.MaxDifference))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Accepts x inside [left, right], widened on each side by k times the interval's width.
    /// </summary>
    private static bool InRange(double left, double right, double k, double x)
    {
        double margin = (right - left) * k;
        return (left - margin <= x) && (right + margin >= x);
    }

    /// <summary>
    /// Extrapolates each edge by Lagrange interpolation over the last PredictionFrameCount frames,
    /// or fewer if the path is shorter. Frame i's weight is the product, over the other frames j,
    /// of (t − tj)/(ti − tj). Example: frames at 0 and 100 ms with a target of 200 ms get weights
    /// −1 and 2, so each edge becomes 2·e1 − e0. A single frame gets weight 1 and a result_time of
    /// 0.
    /// </summary>
    public static void ComputeWeightedBounds(List<Frame> cur_path, DateTime time_rect, out RectangleF result_rect, out float result_time)
    {
        float left = 0, top = 0;
        float right = 0, bottom = 0;
        int from_which = Math.Max(0, cur_path.Count - PredictionFrameCount);

        result_time = (float)(cur_path.Last().TimeStamp - cur_path[from_which].TimeStamp).TotalMilliseconds;

        // Only the entries from from_which on are filled and read.
        DateTime[] time_array = new DateTime[cur_path.Count];

        for (int j = cur_path.Count - 1; j >= from_which; j--)
            time_array[j] = cur_path[j].TimeStamp;

        for (int i = cur_path.Count - 1; i >= from_which; i--)
        {
            DateTime time_cur = time_array[i];

            float w = 1.0f;
            for (int j = cur_path.Count - 1; j >= from_which; j--)
                if (i != j)
                {
                    DateTime time_prev = time_array[j];
                    w *= (float)((time_rect - time_prev).TotalMilliseconds / ((time_cur - time_prev).TotalMilliseconds));
                }

            RectangleF cur_rect = cur_path[i].ObjectFrame;
            left += w * cur_rect.Left;
            top += w * cur_rect.Top;
            right += w * cur_rect.Right;
            bottom += w * cur_rect.Bottom;
        }

        result_rect = new RectangleF(left, top, right - left, bottom - top);
    }

    private static bool IsInsideBounds(RectangleF BigRect, RectangleF SmallRect, RectangleF NormalRect, float HS, float WD)
    {
         return InRange(BigRect.Left, SmallRect.Left, HS, NormalRect.Left) &&
                InRange(BigRect.Right, SmallRect.Right, HS, NormalRect.Right) &&
                InRange(BigRect.Top, SmallRect.Top, WD, NormalRect.Top) &&
                InRange(BigRect.Bottom, SmallRect.Bottom, WD, NormalRect.Bottom);
    }

    /// <summary>
    /// Compares the product of the larger width and larger height with the product of the smaller
    /// ones, and returns only 0 or MaxDifference. For example, 10×20 and 12×30 give 360/200 = 1.8,
    /// which is under 2, so the result is 0.
    /// </summary>
    private static float AreaDifference(RectangleF PredRect, RectangleF PrevRect)
    {
        float MAXD = (float)Defaults.Search.MaxDifference;

        float smallW = Math.Min(PredRect.Width, PrevRect.Width);
        float smallH = Math.Min(PredRect.Height, PrevRect.Height);

        // A near-zero width or height counts as a full difference and avoids dividing by zero.
        if ((smallW < 0.001f) || (smallH < 0.001f))
            return MAXD;

        float bigW = Math.Max(PredRect.Width, PrevRect.Width);
        float bigH = Math.Max(PredRect.Height, PrevRect.Height);

        if (bigW * bigH / (smallW * smallH) < 2.0f)
            return 0f;
        return MAXD;
    }

    /// <summary>
    /// Returns the rank that a.CalculateRank writes for search parameters built from b with
    /// StrongSearch set. Matches averages this value over the path frames.
    /// </summary>
    private static double ColorMassDifference(Cluster a, Cluster b)
    {

        Gardalor.Archiving.InteractiveSearch.IndexatorSearchParams search_params = new Gardalor.Archiving.InteractiveSearch.IndexatorSearchParams(b, Defaults.Search.MaxDifference);
		search_params.StrongSearch = true;

		double v = 0.0;
        
		a.CalculateRank(search_params, out v);

        return v;
    }
}
