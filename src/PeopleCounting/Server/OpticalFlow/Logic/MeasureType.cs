/*
 * Lists five measure kinds, numbered zero to four, with Default as zero.
 */
namespace PeopleCounting.Server.OpticalFlow.Logic
{
    public enum MeasureType
    {
        Default = 0,
        Min = 1,
        Max = 2,
        Average = 3,
        Euclid = 4,
    }
}
