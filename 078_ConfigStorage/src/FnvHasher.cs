/// <summary>
/// Hashes a string FNV-1a style, xor then multiply for each UTF-16 char; null yields 0.
/// </summary>
internal sealed class FnvHasher
{
    internal static uint ComputeFnvHash(string text)
    {
        uint hash = 0;
        if (text != null)
        {
            hash = 2166136261;
            for (int i = 0; i < text.Length; i++)
            {
                hash = (text[i] ^ hash) * 16777619;
            }
        }
        return hash;
    }
}
