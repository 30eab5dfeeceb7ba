/*
 * Holds people-counting chart data as parallel lists: timestamps plus In, Out and Inside series,
 * each kept both with string keys and with DateTime keys. It is a plain container with no logic
 * linking the lists, so callers keep them aligned.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Содержит ряды данных подсчета посетителей для отображения на графике
/// </summary>
internal class PeopleCountingSeries
{
    #region Fields
    private List<DateTime> _timestamps;
    /// <summary>
    /// String-keyed series pair a label with a count; each DT variant pairs a DateTime with the
    /// count.
    /// </summary>
    private List<KeyValuePair<string, Int32>> _inSeries;
    private List<KeyValuePair<DateTime, Int32>> _inSeriesDT;
    private List<KeyValuePair<string, Int32>> _outSeries;
    private List<KeyValuePair<DateTime, Int32>> _outSeriesDT;
    private List<KeyValuePair<string, Int32>> _insideSeries;
    private List<KeyValuePair<DateTime, Int32>> _insideSeriesDT;
    #endregion 
    #region Properties
    /// <summary>
    /// Every setter stores the given list reference as is, replacing the list made in the
    /// constructor.
    /// </summary>
    public List<DateTime> Timestamps
    {
        get
        {
            return _timestamps;

        }
        set { _timestamps = value; }
    }
    public List<KeyValuePair<string, Int32>> InSeries
    {
        get
        {
            return _inSeries;

        }
        set { _inSeries = value; }
    }
    public List<KeyValuePair<DateTime, Int32>> InSeriesDT
    {
        get
        {
            return _inSeriesDT;

        }
        set { _inSeriesDT = value; }
    }
    public List<KeyValuePair<string, Int32>> OutSeries
    {
        get
        {
            return _outSeries;

        }
        set { _outSeries = value; }
    }
    public List<KeyValuePair<DateTime, Int32>> OutSeriesDT
    {
        get
        {
            return _outSeriesDT;

        }
        set { _outSeriesDT = value; }
    }
    public List<KeyValuePair<string, Int32>> InsideSeries
    {
        get
        {
            return _insideSeries;

        }
        set { _insideSeries = value; }
    }
    public List<KeyValuePair<DateTime, Int32>> InsideSeriesDT
    {
        get
        {
            return _insideSeriesDT;

        }
        set { _insideSeriesDT = value; }
    }
    #endregion
    #region ctor
    /// <summary>
    /// Конструктор
    /// </summary>
    public PeopleCountingSeries()
    {
        // All lists start empty, so a fresh object never returns null; only a setter given null
        // can make one.
        Timestamps = new List<DateTime>();
        InSeries = new List<KeyValuePair<string, Int32>>();
        InSeriesDT = new List<KeyValuePair<DateTime, Int32>>();
        OutSeries = new List<KeyValuePair<string, Int32>>();
        OutSeriesDT = new List<KeyValuePair<DateTime, Int32>>();
        InsideSeries = new List<KeyValuePair<string, Int32>>();
        InsideSeriesDT = new List<KeyValuePair<DateTime, Int32>>();
    }
    #endregion
}
