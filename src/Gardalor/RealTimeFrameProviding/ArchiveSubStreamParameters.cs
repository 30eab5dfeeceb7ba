using System;

namespace Gardalor.RealTimeFrameProviding
{
    /// <summary>
    /// Where and how archive playback runs: the time to start from, how a fragment is looked for there, the
    /// direction (null: not given) and the speed.
    /// </summary>
    public class ArchiveSubStreamParameters
    {
        public ArchiveSubStreamParameters(DateTime startTime)
            : this(startTime, DvrSearchMode.Exact, null, 1.0)
        {
        }

        public ArchiveSubStreamParameters(DateTime startTime, DvrSearchMode dvrSearchMode, bool? forward, double speed)
        {
            StartTime = startTime;
            DvrSearchMode = dvrSearchMode;
            Forward = forward;
            Speed = speed;
        }

        public DateTime StartTime { get; set; }

        public DvrSearchMode DvrSearchMode { get; set; }

        public bool? Forward { get; set; }

        public double Speed { get; set; }
    }

    /// <summary>How the archive fragment to play is looked for from the start time.</summary>
    public enum DvrSearchMode
    {
        Exact,
        GreaterOrEqual,
        Forward,
        NextDelta,
    }
}
