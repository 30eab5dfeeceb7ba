/*
 * Status enum for stream statistics, Waiting or Ready.
 */
namespace Gardalor.ClientServer.Dto
{
    public enum StreamsStatisticsStatus
    {
        /// <summary>
        /// Numbering starts at 1, so Ready is 2 and zero matches no member.
        /// </summary>
        Waiting = 1,
        Ready
    }
}
