/*
 * Maps each frame's time to the pts given to the muxer and back to UTC for finished segments.
 * HlsTimeStampStorage.BackupFrameUtc corrects a frame time, converts it to pts with
 * PtsTicksConverter and records the pair in a list capped at 1000 entries. When the native side
 * reports a segment's start and end pts, RestoreInfo finds the matching entries, returns their
 * original times and prunes the entries before the start. So a frame must be backed up before its
 * pts can be restored. HlsTimeFlow separately advances a UTC cursor by frame durations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.OnvifClient;
using Gardalor.Util;
using SymeZo.External;
using SymeZo.Hls.FFmpeg;
using SymeZo.Hls.FFmpeg.Interop;

namespace SymeZo.Hls.Utils
{
    /// <summary>
    /// Класс, инкапсулирует способ хранения временных меток, при трансляции HLS.
    /// </summary>
    internal class HlsFramePtsUtcTimePair
    {
        /// <summary>
        /// The frame time as passed to BackupFrameUtc; RestoreInfo returns this value, not the
        /// corrected one.
        /// </summary>
        public readonly DateTime SourceUtc;
        public readonly DateTime CorrectedUtc;
        /// <summary>
        /// The key for lookup and pruning, obtained by converting the ticks of CorrectedUtc to pts.
        /// </summary>
        public readonly long CorrectedPts;
        public readonly bool IsKey;

        public HlsFramePtsUtcTimePair(DateTime sourceUtc, DateTime correctedUtc, long correctedPts,bool isKey)
        {
            SourceUtc = sourceUtc;
            CorrectedUtc = correctedUtc;
            CorrectedPts = correctedPts;
            IsKey = isKey;
        }
    }

    /// <summary>
    /// Утилита вычисляет следующее время сегмента 
    /// на основе seek timestamp для кадра, указанный в запросе.
    /// </summary>
    internal class HlsTimeFlow
    {
        /// <summary>
        /// Advances with each call and is never reset.
        /// </summary>
        private DateTime _streamUtc;

        public HlsTimeFlow(DateTime startUtc)
        {
            _streamUtc = startUtc;
        }
        /// <summary>
        /// Adds first and then returns, so the first call already yields the start time plus one
        /// duration, for example start plus 40 ms.
        /// </summary>
        public DateTime GetNextUtc(double frameDurationMs)
        {
            _streamUtc += TimeSpan.FromMilliseconds(frameDurationMs);
            return _streamUtc;
        }
    }

    /// <summary>
    /// Converts DateTime ticks (10,000,000 per second, the constant below) to muxer pts and back by
    /// scaling with the average frame interval.
    /// </summary>
    internal class PtsTicksConverter
    {
        /// <summary>
        /// Специальный коэффициент,полученый как результат эмпирического анализа временного потока, пришедшего из muxesegmenter(ffmpeg).
        /// </summary>
        private const double HlsMuxerTiksInSeconds = 10000000;

        /// <summary>
        /// Приближённое значение интервала между дискретами муксера.
        /// Используем для вычисления временных меток PTS.
        /// </summary>
        private readonly double _avgMuxerFrameInterval;

        /// <summary>
        /// A zero interval makes TicksToPts return 0 for every input.
        /// </summary>
        public PtsTicksConverter(double avgMuxerFrameInterval)
        {
            _avgMuxerFrameInterval = avgMuxerFrameInterval;
        }


        /// <summary>
        /// The inverse of TicksToPts: interval 40 and pts 40 give 40 * (10,000,000 / 40) =
        /// 10,000,000 ticks.
        /// </summary>
        public long PtsToTicks(long pts)
        {
            return (long)Math.Round(pts * (HlsMuxerTiksInSeconds / _avgMuxerFrameInterval));
        }

        /// <summary>
        /// Interval 40 and 10,000,000 ticks (one second) give 40. Because of rounding, nearby tick
        /// values can map to the same pts, and a round trip may not return the original ticks.
        /// </summary>
        public long TicksToPts(long ticks)
        {
            return (long)Math.Round(ticks * (_avgMuxerFrameInterval / HlsMuxerTiksInSeconds));
        }

    }

    /// <summary>
    /// Утилита преобразует временные метки muxsegmenter facilty в 
    /// временные метки UTC для сегментов TranportStreamSegment.
    /// </summary>
    internal class HlsTimeStampStorage
    {
        /// <summary>
        /// Corrects incoming frame times before conversion and is built from the same interval as
        /// the converter.
        /// </summary>
        private readonly FlowTimeCorrector _flowTimeCorrector;
        private readonly PtsTicksConverter _ptsTicksConverter;

        /// <summary>
        /// Only RestoreInfo removes entries, so 1000 frames with no restored segment make the next
        /// BackupFrameUtc call throw.
        /// </summary>
        private const int MaxElementsInMap = 1000;
        /// <summary>
        /// Kept in insertion order, and lookups scan it in order and take the first match.
        /// </summary>
        private readonly List<HlsFramePtsUtcTimePair> _timeMap;

        public HlsTimeStampStorage(double avgFrameInterval)
        {
            _timeMap = new List<HlsFramePtsUtcTimePair>();
            _flowTimeCorrector = new FlowTimeCorrector(avgFrameInterval);
            _ptsTicksConverter = new PtsTicksConverter(avgFrameInterval);
        }

        /// <summary>
        /// Сохраняет информацию о микросегментах в карте.
        /// </summary>
        internal long BackupFrameUtc(DateTime timeStamp, bool isIndependent)
        {
            DateTime correctedTimeStart = _flowTimeCorrector.CorrecTime(timeStamp);
            // CustomMuxer stamps this pts on the packet, so the native side reports these same
            // values back as segment bounds.
            long correctedFramePts = _ptsTicksConverter.TicksToPts(correctedTimeStart.Ticks);

            var micsegment = new HlsFramePtsUtcTimePair(timeStamp,correctedTimeStart,correctedFramePts,isIndependent);
            // The check runs after correction, so the corrector has already been called for this
            // time when the overflow exception is thrown.
            if (_timeMap.Count >= MaxElementsInMap)
            {
                throw new HlsException("time map overflow");
            }

            _timeMap.Add(micsegment);
            return correctedFramePts;
        }

        internal void RestoreInfo(long segmentStartUtcPts,long segmentEndUtcPts, out DateTime segmentStartUtc, out DateTime segmentEndUtc)
        {
            // Needs an exact pts match; if two frames rounded to the same pts, the earlier one is
            // found.
            var end = _timeMap.Find(x => x.CorrectedPts == segmentEndUtcPts);
            if (end == null)
            {
                throw new HlsException(string.Format("invalid timestamp {0} ", segmentEndUtcPts));
            }
            var start = _timeMap.Find(x => x.CorrectedPts == segmentStartUtcPts);
            if (start == null)
            {
                throw new HlsException(string.Format("invalid timestamp {0} ", segmentStartUtcPts));
            }

            // Pruning happens only after both lookups succeed; it drops entries whose pts is below
            // the segment start and keeps the start entry itself.
            SegmentFinishedAt(segmentStartUtcPts);

            // Returns the source times, not the corrected times the pts were computed from.
            segmentStartUtc = start.SourceUtc;
            segmentEndUtc = end.SourceUtc;
        }

        private void SegmentFinishedAt(long correctedFramePts)
        {
            // The matches are collected with ToList first, because removing from the list while
            // the Where query enumerates it would throw.
            var removeItem = _timeMap.Where(time => time.CorrectedPts < correctedFramePts).ToList();
            foreach (HlsFramePtsUtcTimePair item in removeItem)
            {
                _timeMap.Remove(item);
            }
        }
    }
}
