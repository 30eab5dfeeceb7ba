/// <summary>
/// Computes a 32-bit FNV-1a hash over the string's UTF-16 chars with wrapping multiplication; null
/// gives 0.
/// </summary>
internal sealed class FnvHasher
{
    internal static uint ComputeFnv1aHash(string text)
    {
        uint hash = 0;

        if (text != null)
        {
            hash = 2166136261;
            for (var i = 0; i < text.Length; i++)
            {
                hash = (text[i] ^ hash) * 16777619;
            }
        }

        return hash;
    }
}
