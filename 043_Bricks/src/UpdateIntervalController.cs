/*
 * Keeps a sliding time window of samples and decides completion from how much of that window was
 * low quality. Each AddSample appends the sample, then Trim sets State and drops old head samples,
 * then Recalculate rebuilds the derived totals, in that order. Each sample's Timestamp is treated
 * as a duration and summed. QualityWeightedTask counts the durations of samples whose Amount is
 * below a threshold as low quality, and IsComplete compares that total with the window.
 */
using System;
using System.Collections.Generic;
using Analysis.Bricks;


public abstract class UpdateTask
{        
    #region protected members
    protected UpdateTask(double k)
    {
        id = Guid.Empty;
        tolerance = k;
        // A new task has an empty Id and stays Preparing until the first sample arrives.
        state = UpdateState.Preparing;
    }
    #endregion

    #region publlic menbers
    public Guid Id
    {
        get { return this.id; }
        set { this.id = value; }
    }
    public UpdateState State
    {
        get { return this.state; }
        protected set { this.state = value; }
    }
    public double Tolerance
    {
        get { return this.tolerance; }
    }
    public abstract bool IsComplete();
    public void AddSample(TimedDouble cdata)
    {
        this.Samples.Add(cdata);

        this.Trim();
        this.Recalculate();
    }
    #endregion

    #region private members
    protected abstract void Trim();
    protected abstract void Recalculate();
    #endregion

    #region fields
    List<TimedDouble> samples;
    /// <summary>
    /// Created on first access, so subclasses never see it null.
    /// </summary>
    protected List<TimedDouble> Samples
    {
        get
        {
            if (this.samples == null)
            {
                this.samples = new List<TimedDouble>();
            }

            return this.samples;
        }
    }
    #endregion
    Guid id;
    UpdateState state;
    readonly double tolerance;
}


public abstract class TimeWindowTask : UpdateTask
{
    #region private members
    TimeSpan windowDuration;
    TimeSpan lowQualityElapsed;
    protected TimeWindowTask(double k, TimeSpan duration)
        :base(k)
    {
        this.windowDuration = duration;
    }
    public override bool IsComplete()
    {
        // Complete when low-quality time fills the window, or when the remaining fraction is at
        // most Tolerance: a 10 s window with 8 s of low quality gives p = 0.2, which is complete
        // for a Tolerance of 0.25.
        if(this.lowQualityElapsed >= this.windowDuration)
        {
            return true;
        }

        Double ms = this.windowDuration.TotalSeconds;
        Double wf = this.lowQualityElapsed.TotalSeconds;
        Double p = (ms - wf) / ms;
        return p <= this.Tolerance;
    }
    #endregion

    #region protected menbers
    protected TimeSpan LowQualityElapsed
    {
        get { return this.lowQualityElapsed; }
        set { this.lowQualityElapsed = value; }
    }
    protected override void Trim()
    {
        TimeSpan ts = this.SumSampleDurations();
        // State reflects the total before trimming.
        if (ts >= this.windowDuration)
        {
            this.State = UpdateState.Ready;
        }
        else
        {
            this.State = UpdateState.Updating;
        }

        if (ts > this.windowDuration && this.Samples.Count > 1)
        {
            // At most Count - 1 head samples go, so one always remains, and a head is removed only
            // if the rest still cover the window. For durations 1, 4, 4, 4 against 10 s, dropping
            // the 1 leaves 12, so it is removed; dropping a 4 would leave 8, so the loop stops.
            int count = this.Samples.Count - 1;

            int i = 0;
            while (i < count)
            {
                TimeSpan sub = this.Samples[0].Timestamp;
                ts -= sub;

                if (ts < this.windowDuration)
                {
                    break;
                }

                // update window succeed, remove head data
                this.Samples.RemoveAt(0);
                ++i;
            }
        }
    }
    protected TimeSpan SumSampleDurations()
    {
        TimeSpan ts = TimeSpan.Zero;
        for (int i = 0, count = this.Samples.Count; i < count; ++i)
        {
            ts += this.Samples[i].Timestamp;
        }
        return ts;
    }
    #endregion
}


public class QualityWeightedTask : TimeWindowTask
{
    #region publlic members
    public QualityWeightedTask(double k, TimeSpan duration, double threshold)
        : base(k, duration)
    {
        this.qualityThreshold = threshold;
    }
    #endregion

    #region private members
    protected override void Recalculate()
    {
        // Rebuilt from zero over the trimmed samples, so removed samples stop counting.
        this.LowQualityElapsed = TimeSpan.Zero;

        for (int i = 0, count = this.Samples.Count; i < count; ++i)
        {
            if (this.Samples[i].Amount < this.qualityThreshold)
            {
                this.LowQualityElapsed += this.Samples[i].Timestamp;
            }
        }
    }
    readonly double qualityThreshold;
    #endregion
}
