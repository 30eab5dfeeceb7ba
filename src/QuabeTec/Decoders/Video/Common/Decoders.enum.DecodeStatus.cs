/*
 * Outcome of a decode: Success, Fail, or WaitingForDependencies.
 */
namespace QuabeTec.Decoders.Video.Common
{
    public enum DecodeStatus
    {
        Success,
        WaitingForDependencies,
        Fail
    }
}
