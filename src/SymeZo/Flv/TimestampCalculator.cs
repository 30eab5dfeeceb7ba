/*
 * Base for per-frame millisecond timestamp and composition-time sources; Create returns
 * CorrectedTimestampCalculator whatever useSimpleTimestamps is.
 */
using System;

namespace SymeZo.Flv
{
    public abstract class TimestampCalculator
    {
        public abstract int CalcTimestamp(DateTime frameTimestamp);
        public abstract int CalcCompositionTime();

   
        public static TimestampCalculator Create(bool useSimpleTimestamps, double fps)
        {
            return new CorrectedTimestampCalculator(fps);
        }


    }
}
