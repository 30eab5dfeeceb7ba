/*
 * Builds an McFlvWriter around a new FlvTimestampCalculator. The calculator's constructor receives
 * the average frame interval that FrameIntervalsHelper computes from the given parameters, passed
 * through GetFps unchanged.
 */
using SymeZo.Flv.Timestamps;
using SymeZo.Utils;

namespace SymeZo.Flv
{
    class FlvWriterFactory
    {
        public static McFlvWriter CreateMcFlvWriter(GetFrameIntervalParameters frameIntervalParams)
        {
            var calculator = new FlvTimestampCalculator(GetFps(frameIntervalParams));
            return new McFlvWriter(calculator);
        }

        private static double GetFps(GetFrameIntervalParameters frameIntervalParams)
        {
            return SymeZo.Utils.FrameIntervalsHelper.GetAvgFrameInterval(frameIntervalParams);
        }
    }
}
