/*
 * Two report interval kinds: Standard is 0 and OnlyEnd is 1.
 */
namespace FaceRecognition.Client.Report
{
    internal enum IntervalType {
        Standard = 0,
        OnlyEnd
    }
}
