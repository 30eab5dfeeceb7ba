/*
 * Data sources that PlotType members are tagged with through ContainerType.
 */
namespace LogPackUtil.Logalizer.Common.Enums
{
    public enum LogContainer
    {
        Performance,
        ArchiveBinary,
        Channel
    }
}
