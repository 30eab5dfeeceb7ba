/*
 * Outcome of DewarpEngine.Process; Fail only when native processing raised an SEHException.
 */
namespace FishEye.DewarpEngines
{
    public enum DewarpProcessResult
    {
        Fail,
        Success
    }
}
