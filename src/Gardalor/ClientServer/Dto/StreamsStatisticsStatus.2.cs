/*
 * Statistics readiness states; numbering starts at 1, so the default zero is neither.
 */
namespace Gardalor.ClientServer.Dto
{
    public enum StreamsStatisticsStatus
    {
        Waiting = 1,
        Ready = 2
    }
}
