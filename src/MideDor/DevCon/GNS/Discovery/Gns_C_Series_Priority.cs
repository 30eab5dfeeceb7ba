namespace MideDor.DevCon.GNS.Discovery
{
    /// <summary>
    /// The order in which the GNS C-series kits' keyed verificators claim a reply (lower first, as EnumPriorityComparer
    /// sorts): the C1201L before the C3203LE; the values are the ones the names carry.
    /// </summary>
    public enum Gns_C_Series_Priority
    {
        C1201L_0 = 0,
        C3203LE_1 = 1,
    }
}
