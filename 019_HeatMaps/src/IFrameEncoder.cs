/// <summary>
/// Declares a contract that reduces an array of byte values to one byte, given a double sigma.
/// </summary>
public interface IFrameEncoder
{
    byte Encode(byte[] pValues, double pSigma);
}
