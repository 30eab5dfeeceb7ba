using Gardalor;

/// <summary>
/// A decoded video frame whose pixel bytes can be read out for conversion, copying or storing.
/// </summary>
public interface BufferKey : IReferencedData
{
    /// <summary>
    /// The frame's pixel bytes, as converters copy or convert them.
    /// </summary>
    byte[] ToBytes();

    /// <summary>
    /// The frame's decoded pixel bytes, read row by row at the frame's stride; null when the frame holds none.
    /// </summary>
    byte[] GetDecodedData();

    int GetWidth();

    int GetHeight();

    /// <summary>
    /// The length in bytes of one row of the decoded pixel bytes.
    /// </summary>
    int GetStride();
}
