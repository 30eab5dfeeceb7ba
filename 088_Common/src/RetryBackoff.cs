/*
 * Grows search limits after repeated failures: every second failure doubles the pattern object
 * count and the trend length, each only while below its cap. The count starts at 128 when
 * indexator parameters are present, otherwise at objectsNum; the trend length starts at half an
 * hour.
 */
using Gardalor.Archiving.InteractiveSearch;
using System;

class RetryBackoff
{
    private const int DefaultSearchPatternLength = 128;
    private const int MaxSearchPatternLength = 1024;
    private const int InitialPatternsCount = 2;
    private const int PatternsCoefficient = 2;
    private readonly int _maxObjectsCount;
    private readonly TimeSpan _minTrendLength = TimeSpan.FromHours(0.5);
    private readonly TimeSpan _maxTrendLength = TimeSpan.FromHours(8.1);
    private int _currentCounter;
    private int _patternObjectsCount;
    private TimeSpan _trendLength;

    /// <summary>
    /// The cap is checked before doubling, so values can overshoot: the trend length goes 0.5, 1,
    /// 2, 4, 8 and then 16 hours, since 8 is below 8.1.
    /// </summary>
    public void RegisterFailure()
    {
        _currentCounter++;
        if (_currentCounter < InitialPatternsCount)
        {
            return;
        }

        if (_patternObjectsCount < MaxSearchPatternLength)
        {
            _patternObjectsCount *= PatternsCoefficient;
        }

        if (_trendLength < _maxTrendLength)
        {
            _trendLength = TimeSpan.FromTicks(_trendLength.Ticks * PatternsCoefficient);
        }

        _currentCounter = 0;
    }

    /// <summary>
    /// Restores the count and the failure counter but leaves the grown trend length.
    /// </summary>
    public void Reset()
    {
        _currentCounter = 0;
        _patternObjectsCount = _maxObjectsCount;
    }

    public int GetCurrentCount()
    {
        return _patternObjectsCount;
    }

    public TimeSpan GetCurrentDelay()
    {
        return _trendLength;
    }

    public bool CountDiffersFrom(int maxObjectsCount)
    {
        return _patternObjectsCount != maxObjectsCount;
    }

    private static int GetMaxObjectsCount(InteractiveSearchParams searchParams)
    {
        return searchParams.IndexatorParams == null ? searchParams.objectsNum : DefaultSearchPatternLength;
    }

    public RetryBackoff(InteractiveSearchParams searchParams)
    {
        _patternObjectsCount = _maxObjectsCount = GetMaxObjectsCount(searchParams);
        _trendLength = _minTrendLength;
    }
}
