/*
 * Flags a moved camera by comparing the current background grayscale with an older background kept
 * in a short history. CalcDiff scores the fraction of strongly changed pixels, and IsTampered
 * compares that score with MovementThreshold. The history advances only on calls where the
 * background mask's foreground ratio exceeds ForegroundRatioThreshold.
 */
using System;
using System.Collections.Generic;
using Gardalor.Analysis;

internal class CameraMovementDetector : TamperingDetectorBase
{
    #region Consts

    const byte PixelDifferenceThreshold = 20;
    const float MovementThreshold = 0.8f;
    const int HistoryLength = 10;
    const float ForegroundRatioThreshold = 0.5f;

    #endregion

    #region Fields
    
    readonly List<byte[]> _history;

    #endregion

    public CameraMovementDetector()
    {
        _history = new List<byte[]>();

    }


    #region Classes for using in feature vector

    public class CameraMovementResult : DetectionResult
    {
        public float Score;
        public float MovementFraction;
    };

    #endregion

    #region Methods

    protected override DetectionResult CreateResult(byte[] grayMap, BackgroundImage backgroundImage)
    {
        byte[] backgroundGrayMap = GetBackgroundGrayscale(backgroundImage);
        float backgroundBlurFactor = TamperingDetectorBase.ComputeForegroundRatio(GetBackgroundMask(backgroundImage));
        // At a ratio of 0.5 or below, the reference is the same array, so the score is 0 and no
        // movement is reported.
        byte[] en = backgroundBlurFactor > ForegroundRatioThreshold
            ? GetHistoryBg(backgroundGrayMap)
            : backgroundGrayMap;
        float diff = CalcDiff(backgroundGrayMap, en, PixelCount);

        // MovementFraction stores the foreground ratio, not the fraction of changed pixels.
        return new CameraMovementResult {Score = diff, MovementFraction = backgroundBlurFactor};
    }

    protected override bool IsTampered(DetectionResult r)
    {
        bool isTampered = false;
        CameraMovementResult res = (CameraMovementResult)r;
        if (res != null)
        {
            isTampered = res.Score > MovementThreshold;
        }
        return isTampered;
    }

    protected override Tampering.TamperingType ToTamperingType(bool isTampering)
    {
        if (!isTampering)
            return Tampering.TamperingType.None;
        return Tampering.TamperingType.MovedCamera;
    }

    private float CalcDiff(byte[] im1, byte[] im2, int size)
    {
        int decreased = 0;
        for (int i = 0; i < size; i++)
        {
            if (System.Math.Abs(im1[i] - im2[i]) > PixelDifferenceThreshold)
                decreased++;
        }
        // Example: if 85 of 100 pixels differ by more than 20, the score is 0.85, which is above
        // 0.8. A size of 0 gives NaN, which fails the threshold comparison.
        return (float)decreased / size;
    }

    private byte[] GetHistoryBg(byte[] grayMap)
    {
        int n = _history.Count;
        if (n == HistoryLength &&  n > 0)
        {
            // When the list already holds HistoryLength entries, the oldest is dropped before
            // adding, so at most 10 are kept and the returned entry was added nine pushes earlier.
            _history.RemoveAt(0);
        }
        _history.Add(grayMap);
        // Until the list is full, this returns the first array ever added, including the one just
        // added on the first push.
        return _history[0];
    }

    protected bool IsAboveMovementThreshold(TamperingDetectorBase.DetectionResult k)
    {
        bool aboveThreshold = false;
        // Uses as, so a null argument or a non-CameraMovementResult argument yields false.
        CameraMovementDetector.CameraMovementResult one = k as CameraMovementDetector.CameraMovementResult;
        if (one != null)
        {
            aboveThreshold = one.Score > MovementThreshold;
        }
        return aboveThreshold;
    }
    #endregion
}
