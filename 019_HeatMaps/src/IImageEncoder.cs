/// <summary>
/// Contract that turns a byte array and a double into a single byte.
/// </summary>
public interface IImageEncoder
{
    byte Encode( byte[] data, double value );
}
