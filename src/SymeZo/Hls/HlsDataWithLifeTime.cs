/*
 * Base class for HLS data served to clients: a byte payload plus a lifetime in seconds.
 */
namespace SymeZo.Hls
{
    abstract class HlsDataWithLifeTime
    {
        private int? _startTicks = null;

        public double LifeTimeSeconds { get; protected set; }

        public byte[] Bytes { get; protected set; }

        public bool CanBeRemoved
        {
            get
            {
                // Without a recorded start tick the item never becomes removable. The lifetime is
                // converted from seconds to milliseconds for the elapsed check.
                return _startTicks.HasValue && Gardalor.Util.TimeHelper.IsElapsed(_startTicks.Value, LifeTimeSeconds * 1000);
            }
        }

        /// <summary>
        /// Only the first call records the start; later calls are ignored.
        /// </summary>
        public void SetStartTicks(int startTicks)
        {
            if (!_startTicks.HasValue)
            {
                _startTicks = startTicks;
            }
        }
    }
}
