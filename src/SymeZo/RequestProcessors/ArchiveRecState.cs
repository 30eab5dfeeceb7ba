/*
 * Archive recording switch; On is 0, so it is the default value.
 */
namespace SymeZo.RequestProcessors
{
    public enum ArchiveRecState
    {
        On = 0,
        Off = 1
    }
}
