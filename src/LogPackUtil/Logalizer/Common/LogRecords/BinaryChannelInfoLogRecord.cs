/*
 * Log record holding per-channel frame counters for one channel at one moment. It is always tagged
 * BinaryChannelInfo, which IdFilter relies on when casting. TryGetValue exposes every counter as a
 * double for plotting, keyed by the channel-tagged PlotType members.
 */
using System;
using LogPackUtil.Logalizer.Common.Enums;

namespace LogPackUtil.Logalizer.Common.LogRecords
{
    public class BinaryChannelInfoLogRecord : LogRecord
    {
        /// <summary>
        /// Compared by IdFilter against its id to keep only one channel's records.
        /// </summary>
        public string ChannelId { get; }
        public int MainReceiveFr { get; }
        public int MainNoFr { get; }
        public int AltReceiveFr { get; }
        public int AltNoFr { get; }
        public int MotionDetector { get; }
        public int Saved { get; }
        public int SecondAltReceiveFrames { get; }
        /// <summary>
        /// Filled from the constructor's secondAltNoFrames argument and read for
        /// PlotType.SecondAltNoFr.
        /// </summary>
        public int SecondNoFrames { get; }
        public int ThirdAltReceiveFrames { get; }
        /// <summary>
        /// Filled from thirdAltNoFrames and read for PlotType.ThirdAltNoFr.
        /// </summary>
        public int ThirdNoFrames { get; }

        /// <summary>
        /// Produces an empty record: an empty ChannelId, every counter at zero, and the base
        /// class's default time.
        /// </summary>
        public BinaryChannelInfoLogRecord() : base(LogType.BinaryChannelInfo)
        {
            ChannelId = string.Empty;
            MainReceiveFr = 0;
            MainNoFr = 0;
            AltReceiveFr = 0;
            AltNoFr = 0;
            SecondAltReceiveFrames = 0;
            SecondNoFrames = 0;
            ThirdAltReceiveFrames = 0;
            ThirdNoFrames = 0;
            MotionDetector = 0;
            Saved = 0;
        }

        /// <summary>
        /// The argument order differs from the property order. The second and third alternate
        /// counts come before motionDetector and saved, so callers must pass the values
        /// positionally in this order.
        /// </summary>
        public BinaryChannelInfoLogRecord(DateTime dateTimeLocal, string channelId, int mainReceiveFrames, int mainNoFrames, int altReceiveFrames, int altNoFrames, int secondAltReceiveFrames, int secondAltNoFrames, int thirdAltReceiveFrames, int thirdAltNoFrames, int motionDetector, int saved)
            : base(LogType.BinaryChannelInfo, dateTimeLocal)
        {
            ChannelId = channelId;
            MainReceiveFr = mainReceiveFrames;
            MainNoFr = mainNoFrames;
            AltReceiveFr = altReceiveFrames;
            AltNoFr = altNoFrames;
            SecondAltReceiveFrames = secondAltReceiveFrames;
            SecondNoFrames = secondAltNoFrames;
            ThirdAltReceiveFrames = thirdAltReceiveFrames;
            ThirdNoFrames = thirdAltNoFrames;
            MotionDetector = motionDetector;
            Saved = saved;
        }

        /// <summary>
        /// Maps each of the ten channel PlotType members to its integer counter, widened to double.
        /// For example, MainNoFr = 3 gives value 3.0 and true. Any other type, such as
        /// TotalProcUsed, gives 0 and false.
        /// </summary>
        public override bool TryGetValue(PlotType type, out double value)
        {
            switch (type)
            {
                case PlotType.MainReceiveFr:
                    value = MainReceiveFr;
                    return true;
                case PlotType.MainNoFr:
                    value = MainNoFr;
                    return true;
                case PlotType.AltReceiveFr:
                    value = AltReceiveFr;
                    return true;
                case PlotType.AltNoFr:
                    value = AltNoFr;
                    return true;
                case PlotType.SecondAltReceiveFr:
                    value = SecondAltReceiveFrames;
                    return true;
                case PlotType.SecondAltNoFr:
                    value = SecondNoFrames;
                    return true;
                case PlotType.ThirdAltReceiveFr:
                    value = ThirdAltReceiveFrames;
                    return true;
                case PlotType.ThirdAltNoFr:
                    value = ThirdNoFrames;
                    return true;
                case PlotType.Saved:
                    value = Saved;
                    return true;
                case PlotType.MotionDetector:
                    value = MotionDetector;
                    return true;
                default:
                    value = default(double);
                    return false;
            }
        }
    }
}
