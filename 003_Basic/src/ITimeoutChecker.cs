public interface ITimeoutChecker
{
    /// <summary>
    /// Takes an area id and its sensitivity; the threshold rule belongs to implementations.
    /// </summary>
    bool IsAboveThreshold(int id, double sensitivity);
}
