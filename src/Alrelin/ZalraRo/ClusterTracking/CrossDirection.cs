/*
 * Members run from 0 to 3; DirectionArrayLength equals the three preceding members.
 */
namespace Alrelin.ZalraRo.ClusterTracking
{
    enum CrossDirection : short
    {
        NoCross = 0,
        FirstDirection,
        SecondDirection,
        DirectionArrayLength
    }
}
