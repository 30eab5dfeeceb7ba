/*
 * Holds per-object mask refinement handlers and the per-row arithmetic used to split a figure
 * vertically. The constructor fills three refiner slots with a no-op and then puts the head
 * handler in slot 0. The head handler resizes the per-row buffers, takes a top band of the
 * object's response rectangle and refines it with _optimizeCell. It then replaces the human
 * description with one built on the result. _findOptimalDivider scores candidate split rows with
 * two _countLikelihood terms plus a penalty for distance from the expected row, and keeps the
 * lowest score.
 */
using System;
using System.Windows;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.ObjectIndexing;


public partial class ContourOptimizer
{
    private const int _ObjectDivision = 2; //Делить ли объект на части
    private const int _HeadDescription = 1;
    private const int _NullDescription = 0;
    private const int _HumanDescription = 3;

    private const float _ObjectHeadTop = 0.0f;
    private const float _ObjectHeadBottom = 0.0f;
    private const float _ObjectTorsoBottom = 0.0f;

    private const float _ObjectHumanHeadTop = 0.46875f;
    private const float _ObjectHumanHeadBottom = 0.390625f;
    private const float _ObjectHumanTorsoBottom = 0.625f;

    private const float _ObjectHumanHeadTopDeviation = 0.8f;
    private const float _FrameSizeCoeff = 15f;
    /// <summary>
    /// Caps the exponent of the deviation penalty in _findOptimalDivider, so the penalty never
    /// exceeds e^20 - 1.
    /// </summary>
    private const float _DevCoeff = 20f;

    private int _height = 0;
    private int _stride = 0;

    /// <summary>
    /// Three values per row for _hFrom and _sFrom and one per row for _hFromCumSum; all three are
    /// sized by _createDescription.
    /// </summary>
    private long[] _hFrom = null;
    private long[] _sFrom = null;
    private long[] _hFromCumSum = null;

    public MaskRefinementHandler[] refiners;

    #region Symmetric Part Segmentation methods

    private readonly long[] _hTo = new long[3];
    private readonly long[] _sTo = new long[3];
    private readonly long[] _hToCumSum = new long[3];
    private readonly long[] _sToCumSum = new long[3];

    public ContourOptimizer()
    {
        refiners = new MaskRefinementHandler[3];

        for (int i = 0; i < 3; i++)
            refiners[i] = new MaskRefinementHandler(_nullIndexator);

        // Slot 0 is overwritten after the loop, so only the first refiner does work and slots 1
        // and 2 stay no-ops.
        refiners[0] = new MaskRefinementHandler(_headIndexator);
    }

    private void _headIndexator(
        ImageData image,
        short[,] mask,
        short objectMaskIndex,
        MotionObject mo)
    {
        // Buffers are reallocated only when frame height or stride changes, so frames of the same
        // size reuse them.
        _createDescription(image.Size.Height, image.Stride);

        var r = mo.Response;
        // Objects with an empty response or a non-human description keep their current
        // description.
        if (r.IsEmpty)
            return;

        var d = mo.ObjectDescription as HumanDescription;
        if (d == null)
            return;

        // The band runs from the top of the response down to 0.46875 of its height; for a height
        // of 64, marginTop is 0 and marginBottom is 30.
        int marginTop = (int)Math.Round(0f * r.Height);
        int marginBottom = (int)Math.Round(0.46875f * r.Height);
        var ml = new GridCell(r, marginTop, marginBottom);

        _optimizeCell(image, mask, objectMaskIndex, ref ml);

        // The new description takes the refined cell and keeps the old user-drawn flag, mixture
        // flag and classifier weight.
        mo.ObjectDescription = new HumanDescription(ml,
            d.IsDrawnByUser(), d.IsObtainedByMixtureDistribution(), d.ClassifierWeight);
    }

    private void _nullIndexator(ImageData image, short[,] mask, short objectMaskIndex, MotionObject mo)
    {
    }

    //Выполняется перед сегментацией всех объектов
    private void _createDescription(int height, int stride) // assert height > 0; _stride > 0
    {
        if (_stride == stride && _height == height)
            return;

        _hFrom = new long[height * 3];
        _sFrom = new long[height * 3];
        _hFromCumSum = new long[height];
        _stride = stride;
        _height = height;
    }

    private static unsafe long _countLikelihood(long* hFrom, long* hTo, long* sFrom, long* sTo, long nFrom,
        long nTo)
    {
        // The pointed triples are read as running totals at two positions, so each difference is a
        // range sum. The result is the summed s differences minus the squared h differences
        // divided by rowCount, using integer division. Example: h differences 2, 2, 2 with
        // rowCount 4 and s differences summing to 10 give 10 - 12/4 = 7.
        long rowCount = nTo - nFrom;

        // An empty range contributes 0 and avoids a division by zero.
        if (rowCount == 0)
            return 0;

        long d1 = hTo[2] - hFrom[2];
        long s = sTo[2] - sFrom[2];
        long p = -d1 * d1;

        d1 = hTo[1] - hFrom[1];
        s += sTo[1] - sFrom[1];
        p -= d1 * d1;

        d1 = hTo[0] - hFrom[0];
        s += sTo[0] - sFrom[0];

        return (p - d1 * d1) / rowCount + s;
    }

    // Разделяет фигуру по вертикали на две таким образом, чтобы разность их цветовых гитограмм была max 
    private static unsafe int _findOptimalDivider(long* hFrom, long* sFrom, long* hFromCumSum,
        int first /*начало региона поиска*/, int res, int div, int last, int expected, float fHc)
    {
        // Out-of-order bounds return the expected row unchanged.
        if (div <= first || div >= last || last >= res)
            return expected;

        // Totals at row res close the lower part and totals at row first open the upper part, so a
        // split is scored as upper range plus lower range.
        long* ep_p = hFrom + res * 3;
        long* s_p = sFrom + res * 3;
        long n = hFromCumSum[res];

        long* htop = hFrom + first * 3;
        long* stop = sFrom + first * 3;
        long tcum = hFromCumSum[first];

        int stepRow = div + 1;

        long* t_row = hFrom + stepRow * 3;
        long* s_row = sFrom + stepRow * 3;

        // Hist
        long* cum_row = hFromCumSum + stepRow;

        double pval = _countLikelihood(htop, t_row, stop, s_row, tcum, *cum_row) +
                      _countLikelihood(ep_p, t_row, s_row, s_p, *cum_row, n);

        // The penalty is e^min(|row - expected| / fHc, 20) - 1, which is zero at the expected row;
        // with fHc 4 and a distance of 8 it adds e^2 - 1, about 6.39.
        pval += Math.Exp(Math.Min(Math.Abs(div - expected) / fHc, _DevCoeff)) - 1;

        div++;
        cum_row++;
        s_row += 3;

        for (int step_row = div; step_row < last; step_row++)
        {
            double nlh = _countLikelihood(htop, t_row, stop, s_row, tcum, *cum_row) +
                         _countLikelihood(ep_p, t_row, s_row, s_p, *cum_row, n);

            nlh += Math.Exp(Math.Min(Math.Abs(step_row - expected) / fHc, _DevCoeff)) - 1;

            // Only a strictly lower score moves the divider, so ties keep the earlier row.
            if (nlh < pval)
            {
                stepRow = step_row;
                pval = nlh;
            }

            t_row += 3;
            s_row += 3;
            cum_row++;
        }

        // If no loop candidate beats the first score, the result is the row just after div.
        return stepRow;
    }

    #endregion

    /// <summary>
    /// Signature shared by every refiner slot: the frame, the mask array, the mask index to refine
    /// and the object whose description may be replaced.
    /// </summary>
    public delegate void MaskRefinementHandler(ImageData image, short[,] mask, short objectMaskIndex, MotionObject mo);
}
