/*
 * Counts people crossing a line by examining each track after it is deleted. The track's blobs are
 * smoothed, simplified, checked for size and then walked pair by pair, and each line crossing is
 * counted as entering or leaving. Running in and out totals are seeded once from a CounterSnapshot
 * of the channel and pushed to CounterStore after each track that passes the size check.
 * OnSchedulerCheck reports them in a PeopleCountingEvent at most once per CALIBRATION_TIME after
 * the first report, while the per-frame Process does nothing.
 */
using Gardalor.Analysis.TrackerNS;
using Gardalor.RealTimeFrameProviding;
using Alrelin.ZalraRo;
using Alrelin.ZalraRo.Lib;
using System;
using System.Collections.Generic;
using System.Linq;

public class PeopleCountingTracker : AlertTripwire
{
    #region Fields

    long m_inCounter;
    long m_outCounter;
    /// <summary>
    /// Set by Calibrate and never cleared in this class, so the snapshot is read only once.
    /// </summary>
    bool m_IsCalibrating = false;
    DateTime m_lastCalibrationTime;
    readonly ArchiveReaderContext m_channelData;
    public static readonly TimeSpan CALIBRATION_TIME = new TimeSpan(0, 0, 10);

    readonly double m_bobObjWidth;
    readonly double m_bobObjHeight;
    readonly double m_calibratedSquare;
    readonly bool m_splitBigBlobs;
    #endregion

    #region Constructor
    public PeopleCountingTracker(AlertSettings settings, Guid channelGuid, ArchiveReaderContext pcData)
        : base(settings, channelGuid)
    {
        m_channelData = pcData;
        settings.Direction = Direction.Enter;
        RequestModeHolder.RequestMode = settings.IsFirstDirectionEnter_PeopleCounting ? RequestMode.PeopleCountingFirstDirectionEnter : RequestMode.PeopleCountingFirstDirectionLeave;
        m_lastCalibrationTime = DateTime.UtcNow;
        m_IsCalibrating = false;
        m_inCounter = m_outCounter = 0;
        m_bobObjWidth = settings.ObjWidth_PC;
        m_bobObjHeight = settings.ObjHeight_PC;
        // Reference area of one person for SplitBlob, taken from the scaled object width and
        // height.
        m_calibratedSquare = (double)ToScaledUShort(m_bobObjWidth) * ToScaledUShort(m_bobObjHeight);
        m_splitBigBlobs = settings.SplitBigBlobs;
    }
    #endregion

    #region Private methods
    private bool IsEnterDirection(BlobEx prev, BlobEx curr)
    {
        return ProcessLineCrossDirection(ref prev.Blob, ref curr.Blob);
    }
    #endregion

    #region Overridden methods
    public override void Process(OneTrackBuilder builder)
    {
    }

    public override void ProcessDeletedTrack(OneTrackBuilder track, GroupDescriptionEx lastGroup)
    {

        Calibrate();
        // Stop threshold for simplification: the diagonal of a box one third of the object size.
        // For example, scaled w = 30 and h = 40 give sqrt(2500) = 50, so bends in the track
        // smaller than that are dropped.
        ushort w = ToScaledUShort(m_bobObjWidth / 3);
        ushort h = ToScaledUShort(m_bobObjHeight / 3);
        int max = w * w + h * h;
        max = (int)Math.Round(Math.Sqrt(max));

        List<BlobEx> blobs = BlobSmoother.Smooth(lastGroup.AllObjects);

        if (blobs != null && blobs.Count > 1)
            blobs = PolylineSimplifier.Simplify(blobs, max);

        if (blobs == null || blobs.Count < 2)
        {
            return;
        }

        // Integer arithmetic giving 1.2 times a quarter of the object area, truncated: scaled
        // halves of 20 and 25 give 500 * 12 / 10 = 600. A track passes the size check if any one
        // simplified blob has a larger area.
        int minimalSquare = ToScaledUShort(m_bobObjWidth / 2) * ToScaledUShort(m_bobObjHeight / 2) * 12 / 10;

        bool bwithBigBlob = blobs.Any(be => be.Blob.w * be.Blob.h > minimalSquare);

        if (!bwithBigBlob)
        {
            // Tracks with no blob large enough are reported with IsGoodSize false and are never
            // counted.
            var badSizeEvent = new TrackResolveExEvent
            {
                LastBlob = lastGroup
            };
            badSizeEvent.LastBlob.AllObjects = blobs;
            badSizeEvent.Track = track;
            badSizeEvent.IsGoodSize = false;
            GenerateEvent?.Invoke(badSizeEvent, false);
            return;
        }

        BlobEx prev = blobs[0];
        int cnt = blobs.Count;
        var crossDataList = new List<CrossingRecord>();
        // cross starts at 1 and is reassigned only when splitting is enabled, so without splitting
        // each crossing counts as one person.
        for (int i = 1, cross = 1; i < cnt; i++)
        {
            BlobEx curr = blobs[i];
            if (ProcessLineCrossInternal(ref prev.Blob, ref curr.Blob))
            {
                var isEnter = IsEnterDirection(prev, curr);
                if (m_splitBigBlobs)  cross = SplitBlob(ref prev.Blob, ref curr.Blob);
                crossDataList.Add(new CrossingRecord(isEnter, cross));
            }
            prev = curr;
        }


        //sum in and out crosses
        int inCross = 0, outCross = 0;
        foreach (var crossData in crossDataList)
        {
            if (crossData.IsEnter)
            {
                inCross += crossData.Count;
            }
            else
            {
                outCross += crossData.Count;
            }
        }
        if (inCross != 0 || outCross != 0)
        {
            // Without splitting, a track counts as one person in its dominant direction. For
            // example, 2 in and 1 out becomes 1 in, while a tie such as 1 and 1 counts one in and
            // one out.
            if (!m_splitBigBlobs)
            {
                if (inCross > outCross)
                {
                    inCross = 1;
                    outCross = 0;
                }
                else if (inCross < outCross)
                {
                    inCross = 0;
                    outCross = 1;
                }
                else
                {
                    inCross = outCross = 1;
                }
            }

            m_inCounter += inCross;
            m_outCounter += outCross;

            GenerateEvent?.Invoke(new PeopleCountingEventRealTimeEvent
            {
                InCount = inCross,
                OutCount = outCross
            }, false);
        }
        // Stored even when the track crossed nothing, so the store receives the current totals
        // after every track that passes the size check.
        CounterStore.Instance.UpdateCounter(new CounterNode
        {
            Channel = m_channelData.Channel,
            In = m_inCounter,
            Out = m_outCounter
        });
        CounterStore.Instance.SaveIfDue(false);

        var goodSizeEvent = new TrackResolveExEvent
        {
            LastBlob = lastGroup
        };
        goodSizeEvent.LastBlob.AllObjects = blobs;
        goodSizeEvent.Track = track;
        goodSizeEvent.IsGoodSize = true;
        GenerateEvent?.Invoke(goodSizeEvent, false);
    }

    /// <summary>
    /// Split one oversized blob into several
    /// </summary>
    /// <param name="blob1"></param>
    /// <param name="blob2"></param>
    /// <returns> Number of input blobs </returns>
    private int SplitBlob(ref Blob blob1, ref Blob blob2)
    {
        #region code
        // Estimates the people in the blob pair as their mean area divided by the calibrated area,
        // rounding up only above .65. So n = 2.7 gives 3, n = 2.5 gives 2, and any n below 1 gives
        // 1.
        double curSqr = ((double)blob1.w * blob1.h + (double)blob2.w * blob2.h) / 2;

        double n = curSqr / m_calibratedSquare;
        int k = (int)Math.Floor(n);

        if (k < 1)   // if too small then yeild 1
            return 1;
        else         // round 
        {
            double dx = n - k;
            if (dx > 0.65)
                k += 1;
            return k;
        }
        #endregion
    }
    public override void OnAfterProcess()
    {
        CounterStore.Instance.SaveIfDue(true);
        base.OnAfterProcess();
    }
    private void Calibrate()
    {
        if (m_IsCalibrating)
            return;

        var snapshot = new CounterSnapshot(m_channelData);
        // Replaces the counts with the snapshot maxima. Because this runs before any increment,
        // counting continues from the stored totals.
        m_inCounter = snapshot.MaxInCount;
        m_outCounter = snapshot.MaxOutCount;
        m_IsCalibrating = true;

    }

    public override void OnSchedulerCheck()
    {
        DateTime now = DateTime.UtcNow;
        // Before the first calibration the report is sent at once; after that, only once
        // CALIBRATION_TIME has passed since the last report. The event spans the interval since
        // that report but carries cumulative totals.
        if (m_IsCalibrating && now < m_lastCalibrationTime + CALIBRATION_TIME)
            return;
        Calibrate();
        var msg = new PeopleCountingEvent
        {
            AlertID = channelGuid,
            FirstTime = m_lastCalibrationTime,
            EndTime = now,
            InCount = m_inCounter,
            OutCount = m_outCounter
        };

        GenerateEvent?.Invoke(msg, false);

        m_lastCalibrationTime = now;
    }
    #endregion
    /// <summary>
    /// Immutable pair of direction and person count for one crossing.
    /// </summary>
    private class CrossingRecord
    {
        public readonly bool IsEnter;
        public readonly int Count;
        public CrossingRecord(bool isEnter, int count)
        {
            IsEnter = isEnter;
            Count = count;
        }
    }
}
