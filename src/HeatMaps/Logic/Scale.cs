/*
 * Chooses linear or logarithmic scaling; the members take the default int values 0 and 1.
 */
namespace HeatMaps.Logic
{
    public enum Scale : int
    {
        Linear,
        Logarithmic
    }
}
