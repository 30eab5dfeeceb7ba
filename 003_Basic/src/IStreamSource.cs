/// <summary>
/// Source that opens and returns a System.IO.Stream.
/// </summary>
public interface IStreamSource
{
    System.IO.Stream OpenStream();
}
