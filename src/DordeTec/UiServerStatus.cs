/*
 * Lists four server status values, one of them Undefined, for the UI.
 */
namespace DordeTec
{
    internal enum UiServerStatus
    {
        RunningAndCorrect,
        Corrupted,
        RunningAndHasIssue,
        Undefined
    }
}
