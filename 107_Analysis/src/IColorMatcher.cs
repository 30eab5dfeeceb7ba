// ReSharper disable once CheckNamespace
public interface IColorMatcher
{
    /// <summary>
    /// Sets the reference colour that later IsColorMatch calls compare against.
    /// </summary>
    void SetColor(byte red, byte green, byte blue);
    bool IsColorMatch(byte red, byte green, byte blue);
}
