/// <summary>
/// Runs frame reading against the frame source it is given.
/// </summary>
public interface IFrameReader
{
    void Run(IFrameSource frameSource);
}
