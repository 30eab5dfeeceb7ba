/*
 * Discovery priority values 0 and 1 for two series groups.
 */
namespace MideDor.DevCon.Axis.Discovery
{
    internal enum AxisPriority
    {
        PQ_Series_0 = 0,
        MPQ_Series_1 = 1,
    }
}
