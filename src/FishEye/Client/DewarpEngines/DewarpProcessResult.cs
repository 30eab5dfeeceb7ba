/*
 * Outcome of ProcessImages; Fail is 0, so it is also the default value.
 */
namespace FishEye.Client.DewarpEngines
{
    public enum DewarpProcessResult
    {
        Fail = 0,
        Success = 1
    }
}
